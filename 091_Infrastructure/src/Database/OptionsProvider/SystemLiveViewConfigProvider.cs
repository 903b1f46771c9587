/*
 * Reads sysLVCfg records into two keys that lack the sysLVCfg prefix: "lv:attr", a JSON object of
 * name/value pairs from the first record's attr arrays, and "lv:system", the first element of the
 * first non-empty record.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Domain.Entities;

namespace Infrastructure.Database.OptionsProvider;

public sealed class SystemLiveViewConfigProvider : BaseConfigProvider
{
    public SystemLiveViewConfigProvider() : base("sysLVCfg") { }

    private static readonly Lazy<SystemLiveViewConfigProvider> LazyInst =
        new(() => new SystemLiveViewConfigProvider());

    public static SystemLiveViewConfigProvider Instance => LazyInst.Value;

    protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
    {
        var strFlag = true;

        if (entities.Count == 0) return new Dictionary<string, string>();

        var data = new Dictionary<string, string>();

        // Only the first record is scanned for attr. Each element that has one rewrites "lv:attr",
        // so the last such element wins.
        foreach (var element in JsonSerializer.Deserialize<JsonElement[]>(entities[0].Payload) ?? [])
        {
            if (strFlag & element.TryGetProperty("attr", out var attr))
            {
                // attr is expected to be a JSON array of objects, and other JSON kinds make this
                // deserialization throw. Within it, a repeated name keeps its last value.
                var attributes = JsonSerializer.Deserialize<JsonElement[]>(attr) ?? [];
                var attrDictionary = new Dictionary<string, JsonElement>();

                foreach (var attribute in attributes)
                {
                    if (attribute.TryGetProperty("name", out var name) && attribute.TryGetProperty("value", out var attrValue))
                    {
                        attrDictionary[$"{name}"] = attrValue;
                    }
                }

                data[$"lv:attr"] = JsonSerializer.Serialize(attrDictionary);
            }

        }

        // Every non-empty record adds its first element here, but only payload[0] is used. So
        // "lv:system" comes from the first non-empty record and is absent when all records are
        // empty.
        var payload = new JsonArray();

        foreach (var item in entities
                     .Select(x => JsonSerializer.Deserialize<JsonElement[]>(x.Payload) ?? [])
                     .Where(x => x.Length != 0))
        {
            payload.Add(item[0]);
        }

        if (payload.Count != 0) data["lv:system"] = payload[0]?.ToString();
        return data;
    }
}
