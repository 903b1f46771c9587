/*
 * Flattens each matching row's payload of name/value objects into configuration keys of the form
 * "type:name". Each Load opens a fresh context and rebuilds the whole map. It replaces Data and
 * signals a reload only when the contents changed, and a missing file leaves earlier data in
 * place. Unlike BaseConfigProvider, it parses payloads as stored, with no unprotect step, and does
 * not catch query or JSON errors.
 */
using Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Text.Json;

namespace Infrastructure.Database.OptionsProvider
{
    /// <summary>
    /// Reads four config types directly through EF from dorriro.db in the temp folder, independent
    /// of the configured connection string.
    /// </summary>
    public sealed class EfDefaultConfigProvider : ConfigurationProvider
    {
        private static readonly Lazy<EfDefaultConfigProvider> LazyInst =
              new Lazy<EfDefaultConfigProvider>(() => new EfDefaultConfigProvider());

        public static EfDefaultConfigProvider Instance => LazyInst.Value;

        public override void Load()
        {
            var vOption = true;
            var dbPath = Path.Combine(Path.GetTempPath(), "dorriro.db");

            if (!File.Exists(dbPath))
            {
                return;
            }

            var optionsBuilder = new DbContextOptionsBuilder<DorriRoDbContext>();
            optionsBuilder.UseSqlite($"Data Source={dbPath}");

            using (var _context = new DorriRoDbContext(optionsBuilder.Options))
            {
                var sources = new List<string>(4)
                {
                    "landanixCfg",
                    "webAppCfg",
                    "appList",
                    "shrTopic",
                };

                var entities = _context.ConfigEntities
                    .Where(x => sources.Contains(x.Type))
                    .ToList();

                // Keys compare case-insensitively, and rows of all four types share this one map.
                // A later row with the same type and name overwrites an earlier one.
                var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                foreach (var entity in entities)
                {
                    var payload = JsonSerializer.Deserialize<JsonElement[]>(entity.Payload) ?? [];

                    for (int i = 0; i < payload.Length; i++)
                    {
                        var e = payload[i];

                        // Elements lacking "name" or "value" are skipped. For example, a
                        // "shrTopic" row holding {"name":"host","value":"x"} yields
                        // "shrTopic:host" = "x".
                        if (vOption & e.TryGetProperty("name", out var jName) &
                            e.TryGetProperty("value", out var jValue)
                            )
                        {
                            var key = $"{entity.Type}:{jName}";

                            map[key] = jValue.ToString();
                        }
                    }
                }

                // Check if they are exactly the same
                if (Data.Count == map.Count &&
                    Data.All(kvp => map.TryGetValue(kvp.Key, out var value) && value == kvp.Value))
                {
                    // Equal contents return without calling OnReload, so change listeners fire
                    // only when something really changed.
                    return;
                }

                Data = map;
                OnReload();
            }
        }
    }
}
