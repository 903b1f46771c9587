using Domain.Entities;
using Domain.Enums;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using System.Runtime.CompilerServices;

namespace Infrastructure.Database.OptionsProvider
{
    /// <summary>
    /// Base for providers that load one config Type from SQLite, turn it into key/value data, and
    /// reload only when that data changes.
    /// </summary>
    public abstract class BaseConfigProvider : ConfigurationProvider
    {
        private string _configType;

        /// <summary>
        /// The agent's database as its configuration names it (command line and settings over the
        /// per-OS defaults), the one its repositories write; set as the sources are added.
        /// </summary>
        internal static string ConnectionString { get; set; }

        protected abstract IDictionary<string, string> GetData(List<ConfigEntity> entities);

        protected BaseConfigProvider(string name)
        {
            _configType = name;
        }

        private async Task<List<ConfigEntity>> GetPayloads()
        {
            var connectionStrings = ConnectionString;

            var connBuilder = new SqliteConnectionStringBuilder(connectionStrings);

            // A missing database file yields no entities, so GetData runs with an empty list.
            if (!File.Exists(connBuilder.DataSource))
            {
                return new();
            }

            try
            {
                using var conn = new SqliteConnection(connectionStrings);
                conn.Open();

                using var command = new SqliteCommand(
                    "SELECT ConfigId, Type, Payload FROM ConfigEntities WHERE Type = @Name", conn);

                command.Parameters.AddWithValue("@Name", _configType);

                await command.PrepareAsync();

                using var reader = await command.ExecuteReaderAsync();
                var configs = new List<ConfigEntity>();

                if (reader.HasRows)
                {
                    // Read the result.

                    while (reader.Read())
                    {
                        configs.Add(new ConfigEntity()
                        {
                            ConfigId = reader.GetGuid(0),
                            Type = reader.GetString(1),
                            Payload = DorriRoProtector.Unprotect(reader.GetString(2))
                        });
                    }

                    await conn.CloseAsync();
                }

                return configs;
            }
            catch
            {
                // Any open, query or unprotect failure gives null, so previously loaded data
                // is kept.
                return null!;
            }
        }

        private static bool MapsEqual(
            IDictionary<string, string> dict1,
            IDictionary<string, string> dict2)
        {
            // Compares by key and exact value; the equal counts make this a two-way match.
            return dict1.Count == dict2.Count &&
                   dict1.All(kvp =>
                       dict2.TryGetValue(kvp.Key, out var value) && value == kvp.Value);
        }

        void CompareAndLoad(IDictionary<string, string> map)
        {
            var current = Data;

            // Check if they are exactly the same
            if (MapsEqual(current, map))
            {
                return;
            }

            // Data is cleared and then replaced by a case-insensitive copy of the new map; of keys
            // that differ only in case, the last one wins.
            Data.Clear();

            var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in map)
            {
                data[kvp.Key] = kvp.Value;
            }

            Data = data;
            // OnReload fires only on a real change, so change-token listeners are not woken on
            // every poll.
            OnReload();
        }

        /// <summary>
        /// Load waits for the data to be read, and exceptions from GetData are returned to the
        /// caller.
        /// </summary>
        public override void Load()
        {
            var entities = GetPayloads().GetAwaiter().GetResult();
            if (entities == null)
            {
                return;
            }
            var map = GetData(entities);

            CompareAndLoad(map);
        }
    }
}
