/*
 * Gathers the first element of each profSB record's JSON array into one array, stored as JSON text
 * under "profSB:sbProfiles".
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Domain.Entities;

namespace Infrastructure.Database.OptionsProvider;

public sealed class SmartBatteryConfigProvider : BaseConfigProvider
{
    public SmartBatteryConfigProvider() : base("profSB") { }

    private static readonly Lazy<SmartBatteryConfigProvider> LazyInst =
        new(() => new SmartBatteryConfigProvider());

    public static SmartBatteryConfigProvider Instance => LazyInst.Value;

    protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
    {
        // With no records no key is written at all, whereas records whose arrays are all empty
        // write "[]".
        if (entities.Count == 0) return new Dictionary<string, string>();

        var data = new Dictionary<string, string>();
        var profiles = new JsonArray();

        foreach (var payload in entities
                     .Select(profile => JsonSerializer.Deserialize<JsonElement[]>(profile.Payload) ?? [])
                     .Where(payload => payload.Length != 0))
        {
            // Only element 0 is kept, and further elements of the same record are dropped.
            profiles.Add(payload[0]);
        }

        data["profSB:sbProfiles"] = profiles.ToString();
        return data;
    }
}
