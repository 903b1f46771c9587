/*
 * Reads and writes settings rows through four stored procedures obtained from the injected
 * IDatabase. Reads turn each result row into a SettingsData, using column ordinals resolved once
 * per reader. Writes pack the entities into a DataTable and send it as one structured parameter,
 * so a single call to the bulk procedure saves every entity. Setting names are limited to
 * NameMaxLength characters, and the same limit is checked again by SettingsProvider and
 * SettingNameBuilder before a name gets here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dratavo.Data.SqlClient;

namespace Dratavo.MobiControl.Settings.Implementation.Providers.Ado.DataProviders
{
    /// <summary>
    /// ADO data provider for settings
    /// </summary>
    internal sealed class SettingsDataProvider
    {
        /// <summary>
        /// Shared with SettingsProvider and SettingNameBuilder as well as the DataTable Name
        /// column, so changing it moves every length check at once.
        /// </summary>
        public const int NameMaxLength = 80;
        private readonly IDatabase _database;

        public SettingsDataProvider(IDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// Gets a setting by its name.
        /// </summary>
        public SettingsData GetByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(nameof(name));
            }

            // The command comes from the StoredProcedures lookup and its parameters are added
            // before it runs; GetByName reuses ReadCollection and keeps only the first row, so a
            // name with no row gives null.
            var command = _database.StoredProcedures["dbo.GEN_Settings_Get"];
            command.Parameters.Add("Name", name);

            return command
                .ExecuteReader(ReadCollection)
                .FirstOrDefault();
        }

        /// <summary>
        /// Deletes a setting using its name.
        /// </summary>
        public void Delete(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(nameof(name));
            }

            var command = _database.StoredProcedures["dbo.GEN_Settings_Delete"];
            command.Parameters.Add("Name", name);
            // The result of the delete is not inspected, so deleting a name that has no row
            // returns normally.
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Gets all settings
        /// </summary>
        public ICollection<SettingsData> GetAll()
        {
            // A procedure that returns no rows gives an empty list from ReadCollection, not null.
            return _database.StoredProcedures["dbo.GEN_Settings_GetAll"].ExecuteReader(ReadCollection);
        }

        /// <summary>
        /// Updates the setting. If setting by such name is not found a new one will be created instead.
        /// </summary>
        public void Update(IEnumerable<SettingsData> entities)
        {
            if (entities == null)
            {
                throw new ArgumentNullException(nameof(entities));
            }

            // The table is built before the command is fetched, so an over-long name throws before
            // any database call is made.
            var dataTable = SettingsDataListToDataTable(entities);

            var command = _database.StoredProcedures["dbo.GEN_Settings_BulkModify"];
            // SqlDbType.Structured passes the whole DataTable as a table-valued parameter; the
            // rows carry Name and Data by position, in the order the columns are added below.
            command.Parameters.Add("Records", dataTable, SqlDbType.Structured);
            command.ExecuteNonQuery();
        }

        private static DataTable SettingsDataListToDataTable(IEnumerable<SettingsData> entities)
        {
            var dataTable = new DataTable();
            // Name is non-null and capped at NameMaxLength, while Data allows DBNull so that a
            // setting can be saved with a null value.
            dataTable.Columns.Add(new DataColumn("Name", typeof(string)) { AllowDBNull = false, MaxLength = NameMaxLength });
            dataTable.Columns.Add(new DataColumn("Data", typeof(string)) { AllowDBNull = true });
            foreach (var group in entities)
            {
                // The check runs per entity while rows are added, so one 81-character name makes
                // the whole batch throw and nothing is sent.
                if (group.Name.Length > NameMaxLength)
                {
                    throw new ArgumentOutOfRangeException(nameof(group.Name));
                }

                dataTable.Rows.Add(group.Name, group.Data);
            }

            return dataTable;
        }

        /// <summary>
        /// Column ordinals are looked up once before the loop, so each row is read by index rather
        /// than by column name.
        /// </summary>
        private static ICollection<SettingsData> ReadCollection(IDataReader reader)
        {
            var collection = new List<SettingsData>();
            var mapping = GetColumnMapping(reader);

            while (reader.Read())
            {
                collection.Add(ParseEntity(reader, mapping));
            }

            return collection;
        }

        private static SettingsData ParseEntity(IDataReader reader, OrdinalColumnMapping mapping)
        {
            // A direct cast fails on DBNull, so a NULL Data column is read as null.
            return new SettingsData
            {
                Name = (string)reader.GetValue(mapping.Name),
                Data = reader.IsDBNull(mapping.Data) ? null : (string)reader.GetValue(mapping.Data),
            };
        }

        /// <summary>
        /// GetOrdinal fails if the result set lacks a Name or a Data column, so both procedures
        /// must return columns with these names.
        /// </summary>
        private static OrdinalColumnMapping GetColumnMapping(IDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                Name = reader.GetOrdinal("Name"),
                Data = reader.GetOrdinal("Data"),
            };
        }

        /// <summary>
        /// Holds the two ordinals that GetColumnMapping finds and ParseEntity reads.
        /// </summary>
        private class OrdinalColumnMapping
        {
            public int Name;
            public int Data;
        }
    }
}
