/*
 * Stores the first element of every non-empty profWL record as a JSON array under
 * "profWL:profiles".
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Domain.Entities;

namespace Infrastructure.Database.OptionsProvider;

public sealed class WatchListConfigProvider : BaseConfigProvider
{
    public WatchListConfigProvider() : base("profWL") { }

    private static readonly Lazy<WatchListConfigProvider> LazyInst =
        new(() => new WatchListConfigProvider());

    public static WatchListConfigProvider Instance => LazyInst.Value;

    /// <summary>
    /// There is no early return on an empty list, so the key is always written, as "[]" when there
    /// are no records or all arrays are empty. For example, records [x] and [y,z] give [x,y].
    /// </summary>
    protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
    {
        var data = new Dictionary<string, string>();
        var profiles = new JsonArray();

        foreach (var payload in entities
                     .Select(profile => JsonSerializer.Deserialize<JsonElement[]>(profile.Payload) ?? [])
                     .Where(payload => payload.Length != 0))
        {
            profiles.Add(payload[0]);
        }

        data["profWL:profiles"] = profiles.ToString();
        return data;
    }
}
