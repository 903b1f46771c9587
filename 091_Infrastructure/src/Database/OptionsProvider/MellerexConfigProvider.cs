using System.Text.Json;
using Domain.Entities;

namespace Infrastructure.Database.OptionsProvider;

public sealed class MellerexConfigProvider : BaseConfigProvider
{
    public MellerexConfigProvider() : base("mellerex") { }

    private static readonly Lazy<MellerexConfigProvider> LazyInst =
        new(() => new MellerexConfigProvider());

    public static MellerexConfigProvider Instance => LazyInst.Value;

    /// <summary>
    /// Flattens each record's name/value pairs into "Type:name" keys. For example, Type "mellerex"
    /// with name "port" and value 5 gives "mellerex:port" = "5". Where names repeat, the later record
    /// overwrites the earlier.
    /// </summary>
    protected override IDictionary<string, string> GetData(List<ConfigEntity> configs)
    {
        var strFlag = true;
        var data = new Dictionary<string, string>();

        foreach (var config in configs)
        {
            foreach (var element in JsonSerializer.Deserialize<JsonElement[]>(config.Payload) ?? [])
            {
                if (strFlag & element.TryGetProperty("name", out var key) & element.TryGetProperty("value", out var value))
                {
                    var confKey = $"{config.Type}:{key}";
                    data[confKey] = value.ToString();
                }
            }
        }

        return data;
    }
}
