/*
 * Turns the first "fdCfg" row's payload of name/value objects into keys of the form "fdCfg:name".
 * Any later rows are ignored.
 */
using Domain.Entities;
using System.Text.Json;

namespace Infrastructure.Database.OptionsProvider
{
    public sealed class FindConfigProvider : BaseConfigProvider
    {
        private static readonly Lazy<FindConfigProvider> LazyInst =
              new Lazy<FindConfigProvider>(() => new FindConfigProvider());

        public FindConfigProvider() : base("fdCfg") { }

        public static FindConfigProvider Instance => LazyInst.Value;

        protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
        {
            var map = new Dictionary<string, string>();

            if (entities.Count == 0)
                return map;

            var profile = entities.First();

            JsonElement[] payload = JsonSerializer.Deserialize<JsonElement[]>(profile.Payload) ?? [];

            foreach (var p in payload)
            {
                try
                {
                    // GetProperty throws when a property is missing, and the catch below drops
                    // only that element, so one malformed entry does not stop the rest. A
                    // duplicate name keeps its last value.
                    var jName = p.GetProperty("name");
                    var jValue = p.GetProperty("value");

                    var key = $"{profile.Type}:{jName}";

                    map[key] = jValue.ToString();
                }
                catch (Exception ea) { }
            }

            return map;
        }
    }
}
