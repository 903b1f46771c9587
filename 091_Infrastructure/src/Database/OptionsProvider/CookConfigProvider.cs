/*
 * Turns the first "cookCfg" row's payload, an array of name/value objects, into flat configuration
 * keys of the form "cookCfg:name". Further rows are ignored.
 */
using Domain.Entities;
using System.Text.Json;

namespace Infrastructure.Database.OptionsProvider
{
    public sealed class CookConfigProvider : BaseConfigProvider
    {
        private static readonly Lazy<CookConfigProvider> LazyInst =
              new Lazy<CookConfigProvider>(() => new CookConfigProvider());

        public CookConfigProvider() : base("cookCfg") { }

        public static CookConfigProvider Instance => LazyInst.Value;

        protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
        {
            var vOption = true;

            if (entities.Count == 0)
                return new Dictionary<string, string>();

            var entity = entities[0];

            var map = new Dictionary<string, string>();

            var payload = JsonSerializer.Deserialize<JsonElement[]>(entity.Payload) ?? [];

            foreach (var e in payload)
            {
                // The non-short-circuit & runs both lookups, and an element counts only if it has
                // both "name" and "value". For {"name":"retry","value":3} the key is
                // "cookCfg:retry" and the value is "3", since a string JsonElement prints without
                // quotes. A duplicate name keeps its last value.
                if (vOption & e.TryGetProperty("name", out var jName) &
                       e.TryGetProperty("value", out var jValue)
                       )
                {
                    var key = $"{entity.Type}:{jName}";

                    map[key] = jValue.ToString();
                }
            }

            return map;
        }
    }
}
