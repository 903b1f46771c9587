/*
 * Publishes the payload of the first "appList" row as text under the single key "appList:arr". Any
 * further rows are ignored.
 */
using Domain.Entities;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Infrastructure.Database.OptionsProvider
{
    public sealed class AppWhitelistConfigProvider : BaseConfigProvider
    {
        private static readonly Lazy<AppWhitelistConfigProvider> LazyInst =
              new Lazy<AppWhitelistConfigProvider>(() => new AppWhitelistConfigProvider());

        public AppWhitelistConfigProvider() : base("appList") { }

        public static AppWhitelistConfigProvider Instance => LazyInst.Value;

        protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
        {
            // No rows gives an empty map, so the base class clears any list loaded earlier.
            if (entities.Count == 0)
                return new Dictionary<string, string>();

            var entity = entities[0];

            var map = new Dictionary<string, string>();

            // A JSON null payload falls back to an empty array, stored as "[]".
            var arr = JsonSerializer.Deserialize<JsonArray>(entity.Payload) ?? new JsonArray();

            map["appList:arr"] = arr.ToString();

            return map;
        }
    }
}
