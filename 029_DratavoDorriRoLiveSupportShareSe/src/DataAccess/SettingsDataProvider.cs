using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess
{
    /// <remarks/>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public sealed class SettingsDataProvider : IAdoSettingsDataProvider
    {
        /// <remarks/>
        private readonly string _connectionString;

        /// <remarks/>
        public SettingsDataProvider(string connectionString)
        {
            if (connectionString == null) throw new ArgumentNullException(nameof(connectionString));

            _connectionString = connectionString;
        }

        /// <inheritdoc />
        public async Task<int> UpdateAsync(SettingsData value, SettingsDataColumns ignoreColumns, CancellationToken cancellationToken)
        {
            int result = 1;

            if (value == null) throw new ArgumentNullException(nameof(value));

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_Settings_Update";

                    command.Parameters.Add(new SqlParameter("@Name", value.Name ?? (object)DBNull.Value));
                    command.Parameters.Add(new SqlParameter("@Value", value.Value ?? (object)DBNull.Value));
                    command.Parameters.Add(new SqlParameter("@ValueHasValue", (ignoreColumns & SettingsDataColumns.Value) != SettingsDataColumns.Value ? 1 : 0));

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }
        
        internal class OrdinalColumnMapping
        {
            public int Name;
            public int Value;
        }

        /// <inheritdoc />
        public async Task<int> UpsertBulkAsync(IEnumerable<SettingsData> values, CancellationToken cancellationToken)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));

            DataTable valuesDataTable = new DataTable("SettingsDataTable");
            valuesDataTable.Columns.Add(new DataColumn("Name", typeof(string)) { AllowDBNull = false });
            valuesDataTable.Columns.Add(new DataColumn("Value", typeof(string)) { AllowDBNull = false });

            foreach (SettingsData settingsData in values)
            {
                DataRow row = valuesDataTable.NewRow();
                row["Name"] = settingsData.Name ?? (object)DBNull.Value;
                row["Value"] = settingsData.Value ?? (object)DBNull.Value;

                valuesDataTable.Rows.Add(row);
            }

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Settings_Upsert_Bulk";

                    command.Parameters.Add(new SqlParameter("@SettingsData", valuesDataTable) { SqlDbType = SqlDbType.Structured });

                    return await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        /// <inheritdoc />
        public async Task<int> InsertAsync(SettingsData value, CancellationToken cancellationToken)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            int result = 1;
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_Settings_Insert";

                    command.Parameters.Add(new SqlParameter("@Name", value.Name ?? (object)DBNull.Value));
                    command.Parameters.Add(new SqlParameter("@Value", value.Value ?? (object)DBNull.Value));

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
            return result;
        }

        private SettingsData ReadSingleRow_GEN_Settings_Get(SqlDataReader reader, OrdinalColumnMapping map)
        {
            return new SettingsData
            {
                Name = (string)reader.GetValue(map.Name),
                Value = (string)reader.GetValue(map.Value)
            };
        }

        /// <inheritdoc />
        public async Task<IEnumerable<SettingsData>> GetByNameAsync(string name, CancellationToken cancellationToken)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_Settings_Get";

                    command.Parameters.Add(new SqlParameter("@Name", name ?? (object)DBNull.Value));

                    List<SettingsData> result = new List<SettingsData>();

                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(ReadSingleRow_GEN_Settings_Get(reader, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        /// <inheritdoc />
        public async Task<IEnumerable<SettingsData>> GetByNamesAsync(IEnumerable<string> names, CancellationToken cancellationToken)
        {
            if (names == null) throw new ArgumentNullException(nameof(names));

            DataTable nameDataTable = FillNameDataTable(names);

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Settings_GetByNames";

                    command.Parameters.Add(new SqlParameter("@Filter", nameDataTable) { SqlDbType = SqlDbType.Structured });

                    List<SettingsData> result = new List<SettingsData>();

                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(ReadSingleRow_GEN_Settings_Get(reader, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        public async Task UpdateLandanixDeviceConfigAsync(string name, string value, CancellationToken cancellationToken)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.LandanixSettings_SetByName";

                    command.Parameters.AddWithValue("@MetricName", name);
                    command.Parameters.AddWithValue("@StringValue", value);
                    
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        private DataTable FillNameDataTable(IEnumerable<string> values)
        {
            DataTable result = new DataTable();
            result.Columns.Add(new DataColumn("Name", typeof(string)) { AllowDBNull = false });

            foreach (string name in values)
            {
                DataRow row = result.NewRow();
                row["Name"] = name ?? (object)DBNull.Value;

                result.Rows.Add(row);
            }
            return result;
        }

        private static object ReconcileDbNull(object value)
        {
            if (value is DateTime d && d == DateTime.MinValue)
            {
                return DBNull.Value;
            }
            
            if (value == null)
            {
                return DBNull.Value;
            }
            
            if (value == DBNull.Value)
            {
                return null;
            }
            
            return value;
        }

        private static OrdinalColumnMapping GetOrdinalColumnMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                Name = reader.GetOrdinal(nameof(SettingsData.Name)),
                Value = reader.GetOrdinal(nameof(SettingsData.Value))
            };
        }
        
        public async Task<IEnumerable<SettingsData>> SearchByNameAsync(string searchName, CancellationToken cancellationToken)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Settings_SearchByName";

                    command.Parameters.Add(new SqlParameter("@Name", searchName ?? (object)DBNull.Value));

                    List<SettingsData> result = new List<SettingsData>();

                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(ReadSingleRow_GEN_Settings_Get(reader, mapping));
                        }
                    }

                    return result;
                }
            }
        }
    }
}
