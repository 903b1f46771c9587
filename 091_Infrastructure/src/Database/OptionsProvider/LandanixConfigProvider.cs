using System.Text.Json;
using Domain.Entities;

namespace Infrastructure.Database.OptionsProvider;

public sealed class LandanixConfigProvider : BaseConfigProvider
{
    public LandanixConfigProvider() : base("landanixCfg")
    {
    }

    private static readonly Lazy<LandanixConfigProvider> LazyInst =
        new(() => new LandanixConfigProvider());

    public static LandanixConfigProvider Instance => LazyInst.Value;

    /// <summary>
    /// Reads only the first record, and any later records are ignored. Each name/value pair becomes
    /// a "Type:name" key, e.g. name "mode" with value "on" becomes "landanixCfg:mode" = "on" when Type
    /// is "landanixCfg".
    /// </summary>
    protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
    {
        var strFlag = true;

        if (entities.Count == 0) return new Dictionary<string, string>();
        var config = entities[0];

        var data = new Dictionary<string, string>();

        foreach (var element in JsonSerializer.Deserialize<JsonElement[]>(config.Payload) ?? [])
        {
            // Elements missing either "name" or "value" are skipped. A repeated name keeps its
            // last value.
            if (strFlag && element.TryGetProperty("name", out var key) && element.TryGetProperty("value", out var value))
            {
                var confKey = $"{config.Type}:{key}";
                data[confKey] = value.ToString();
            }
        }

        return data;
    }
}
