/*
 * Loads every "profAP" config row, writes each row's ConfigId into the "fdConf" object of its
 * profiles, and publishes them as one JSON array text under "profAP:profiles". Rows whose payload
 * array is empty add nothing. From each other row only the first element is kept, so two such rows
 * give a two-element array and no rows give "[]".
 */
using Domain.Entities;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Infrastructure.Database.OptionsProvider
{
    public class AgentLoginConfigProvider : BaseConfigProvider
    {
        private static readonly Lazy<AgentLoginConfigProvider> LazyInst =
              new Lazy<AgentLoginConfigProvider>(() => new AgentLoginConfigProvider());

        public AgentLoginConfigProvider() : base("profAP") { }

        public static AgentLoginConfigProvider Instance => LazyInst.Value;

        protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
        {
            var map = new Dictionary<string, string>();

            var arr = new JsonArray();

            JsonElement[] payload;
            foreach (var profile in entities.Select(profile =>
            {
                payload = JsonSerializer.Deserialize<JsonElement[]>(profile.Payload) ?? [];

                var configId = profile.ConfigId;

                return payload.Select(e =>
                {
                    // Each element must be a JSON object because AsObject is called on it.
                    // Re-parsing the raw text gives a mutable node, separate from the original
                    // element.
                    var node = JsonNode.Parse(e.GetRawText()).AsObject();

                    // Inject configId into fdConf
                    if (node["fdConf"] is JsonObject fdConf)
                    {
                        fdConf["ConfigId"] = configId; // Guid is JsonNode-compatible
                    }

                    // Safe clone
                    return JsonSerializer.Deserialize<JsonElement>(node.ToJsonString());
                }).ToArray();
            })
            .Where(payload => payload.Length > 0))
            {
                // IMPORTANT: take the first JsonElement
                arr.Add(profile.First());
            }

            map["profAP:profiles"] = arr.ToString();

            return map;
        }
    }
}
