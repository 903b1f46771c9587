/*
 * Builds "lv:user" as a JSON array of the first element of each non-empty usrLVCfg record, written
 * without the usrLVCfg prefix.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Domain.Entities;

namespace Infrastructure.Database.OptionsProvider;

public sealed class UserLiveViewConfigProvider : BaseConfigProvider
{
    public UserLiveViewConfigProvider() : base("usrLVCfg") { }

    private static readonly Lazy<UserLiveViewConfigProvider> LazyInst =
        new(() => new UserLiveViewConfigProvider());

    public static UserLiveViewConfigProvider Instance => LazyInst.Value;

    protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
    {
        // With no records the key is left out, and with only empty records it is "[]".
        if (entities.Count == 0) return new Dictionary<string, string>();

        var data = new Dictionary<string, string>();
        var payload = new JsonArray();

        foreach (var item in entities
                     .Select(x => JsonSerializer.Deserialize<JsonElement[]>(x.Payload) ?? [])
                     .Where(x => x.Length != 0))
        {
            payload.Add(item[0]);
        }

        // JsonArray.ToString produces indented JSON text.
        data["lv:user"] = payload.ToString();
        return data;
    }
}
