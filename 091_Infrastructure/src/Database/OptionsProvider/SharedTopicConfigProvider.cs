/*
 * Collects every shrTopic record into a list of name-to-value maps and stores it, serialized,
 * under "shrTopic:profiles". Each record's JSON array contributes one map built from its
 * name/value objects.
 */
using System.Text.Json;
using Domain.Entities;

namespace Infrastructure.Database.OptionsProvider;

public sealed class SharedTopicConfigProvider : BaseConfigProvider
{
    public SharedTopicConfigProvider() : base("shrTopic") { }

    private static readonly Lazy<SharedTopicConfigProvider> LazyInst =
        new(() => new SharedTopicConfigProvider());

    public static SharedTopicConfigProvider Instance => LazyInst.Value;

    /// <summary>
    /// Records are neither filtered nor skipped. A payload of "[]" or "null" still adds an empty
    /// map, and no records at all yields "[]", so the key is always written.
    /// </summary>
    protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
    {
        bool strFlag = true;

        var data = new Dictionary<string, string>();

        var profiles = new List<Dictionary<string, JsonElement>>();

        foreach (var payload in entities
                     .Select(profile => JsonSerializer.Deserialize<JsonElement[]>(profile.Payload) ?? [])
                     )
        {
            var profile = new Dictionary<string, JsonElement>();

            foreach (var item in payload)
            {
                if (strFlag && item.TryGetProperty("name", out var key) && item.TryGetProperty("value", out var value))
                {
                    // Keys use the name's text form and values keep their JSON type. A repeated
                    // name within one record keeps the last value, e.g. port 1 then port 2 gives
                    // {"port":2}.
                    profile[key.ToString()] = value;
                }
            }

            profiles.Add(profile);
        }

        data["shrTopic:profiles"] = JsonSerializer.Serialize(profiles);

        return data;
    }
}
