namespace Dratavo.DorriRo.Service.SystemManagement.Database.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Reads and writes the hosts of the system database through the im_*Host stored procedures.
    /// </summary>
    public sealed class HostDataProvider : IHostDataProviderEx
    {
        private readonly string ___connectionString;

        public HostDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new System.ArgumentNullException("connectionString");
            }
            this.___connectionString = connectionString;
        }

        /// <summary>Holds the column ordinals of a result set.</summary>
        internal class OrdinalColumnMapping
        {
            public int Id;
            public int Host;
            public int Port;
            public int CommPort;
            public int Path;
            public int Transport;
            public int LastStartupDate;
            public int LastPingDate;
            public int HostPublicId;
            public int OverrideValraNixUrl;
            public int Status;
        }

        /// <summary>
        /// Inserts the provided record and sets its Id.
        /// </summary>
        public void Insert(HostData value)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }

            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_AddHost";
                    ___AddColumnParameters(command, value, HostDataColumns.None);
                    SqlParameter IdOutput = new SqlParameter("@id", SqlDbType.Int) { Direction = ParameterDirection.Output };
                    command.Parameters.Add(IdOutput);
                    command.ExecuteNonQuery();
                    value.Id = (int)IdOutput.Value;
                }
            }
        }

        /// <summary>
        /// Updates the columns of the record that ignoreColumns does not name.
        /// </summary>
        public void Update(HostData value, HostDataColumns ignoreColumns)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }

            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                connection.Open();

                using (SqlCommand command = ___CreateUpdateCommand(connection, value, ignoreColumns))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updates the columns of the record that ignoreColumns does not name, asynchronously.
        /// </summary>
        public async Task<int> UpdateAsync(HostData value, HostDataColumns ignoreColumns, CancellationToken cancellationToken)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }

            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = ___CreateUpdateCommand(connection, value, ignoreColumns))
                {
                    return await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Selects all rows.
        /// </summary>
        public ICollection<HostData> GetAll()
        {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetHost";
                    List<HostData> collection = new List<HostData>();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        while (reader.Read())
                        {
                            collection.Add(___ConvertToValue(reader, ordinalMapping));
                        }
                    }

                    return collection;
                }
            }
        }

        /// <summary>
        /// Retrieves the row with the given public id, or null.
        /// </summary>
        public async Task<HostData> GetByHostPublicIdAsync(Guid hostPublicId, CancellationToken cancellationToken)
        {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetHost";
                    command.Parameters.Add(new SqlParameter("@hostPublicId", hostPublicId) { SqlDbType = SqlDbType.UniqueIdentifier });

                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        if (await reader.ReadAsync(cancellationToken))
                        {
                            return ___ConvertToValue(reader, ordinalMapping);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The row id of the host with the given public id.
        /// </summary>
        public int ResolveInternalId(Guid publicId)
        {
            var host = GetByHostPublicIdAsync(publicId, CancellationToken.None).GetAwaiter().GetResult();
            if (host == null)
            {
                throw new Dratavo.DorriRo.Framework.Core.NotFoundException();
            }

            return host.Id;
        }

        /// <summary>
        /// The row ids of the hosts with the given public ids; unknown ids are left out.
        /// </summary>
        public IDictionary<Guid, int> ResolveInternalIds(IEnumerable<Guid> publicIds)
        {
            var ids = new HashSet<Guid>(publicIds);
            return GetAll().Where(host => ids.Contains(host.HostPublicId)).ToDictionary(host => host.HostPublicId, host => host.Id);
        }

        private SqlCommand ___CreateUpdateCommand(SqlConnection connection, HostData value, HostDataColumns ignoreColumns)
        {
            SqlCommand command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "im_UpdateHost";
            command.Parameters.Add(new SqlParameter("@id", value.Id) { SqlDbType = SqlDbType.Int });
            ___AddColumnParameters(command, value, ignoreColumns);
            return command;
        }

        /// <summary>
        /// Adds a parameter for each column that ignoreColumns does not name.
        /// </summary>
        private static void ___AddColumnParameters(SqlCommand command, HostData value, HostDataColumns ignoreColumns)
        {
            void Add(HostDataColumns column, string name, object columnValue, SqlDbType type)
            {
                if ((ignoreColumns & column) != column)
                {
                    command.Parameters.Add(new SqlParameter(name, columnValue ?? DBNull.Value) { SqlDbType = type });
                }
            }

            Add(HostDataColumns.Host, "@host", value.Host, SqlDbType.NVarChar);
            Add(HostDataColumns.Port, "@port", value.Port, SqlDbType.Int);
            Add(HostDataColumns.CommPort, "@commPort", value.CommPort, SqlDbType.Int);
            Add(HostDataColumns.Path, "@path", value.Path, SqlDbType.NVarChar);
            Add(HostDataColumns.Transport, "@transport", value.Transport, SqlDbType.NVarChar);
            Add(HostDataColumns.LastStartupDate, "@lastStartupDate", value.LastStartupDate, SqlDbType.DateTime2);
            Add(HostDataColumns.LastPingDate, "@lastPingDate", value.LastPingDate, SqlDbType.DateTime2);
            Add(HostDataColumns.HostPublicId, "@hostPublicId", value.HostPublicId, SqlDbType.UniqueIdentifier);
            Add(HostDataColumns.OverrideValraNixUrl, "@overrideValraNixUrl", value.OverrideValraNixUrl, SqlDbType.Bit);
            Add(HostDataColumns.Status, "@status", value.Status, SqlDbType.Int);
        }

        /// <summary>
        /// Converts the current database context to a value.
        /// </summary>
        private static HostData ___ConvertToValue(SqlDataReader reader, OrdinalColumnMapping columnMapping)
        {
            HostData result = new HostData();
            result.Id = (int)reader.GetValue(columnMapping.Id);
            result.Host = (string)reader.GetValue(columnMapping.Host);
            result.Port = (int)reader.GetValue(columnMapping.Port);
            result.CommPort = (int)reader.GetValue(columnMapping.CommPort);
            result.Path = (string)reader.GetValue(columnMapping.Path);
            result.Transport = (string)reader.GetValue(columnMapping.Transport);
            result.LastStartupDate = reader.GetValue(columnMapping.LastStartupDate) as DateTime?;
            result.LastPingDate = reader.GetValue(columnMapping.LastPingDate) as DateTime?;
            result.HostPublicId = (Guid)reader.GetValue(columnMapping.HostPublicId);
            result.OverrideValraNixUrl = (bool)reader.GetValue(columnMapping.OverrideValraNixUrl);
            result.Status = (int)reader.GetValue(columnMapping.Status);
            return result;
        }

        /// <summary>
        /// Gets the ordinal mapping to prevent multiple calls to GetOrdinal in a single calling context.
        /// </summary>
        private static OrdinalColumnMapping ___GetOrdinalMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                Id = reader.GetOrdinal("Id"),
                Host = reader.GetOrdinal("Host"),
                Port = reader.GetOrdinal("Port"),
                CommPort = reader.GetOrdinal("CommPort"),
                Path = reader.GetOrdinal("Path"),
                Transport = reader.GetOrdinal("Transport"),
                LastStartupDate = reader.GetOrdinal("LastStartupDate"),
                LastPingDate = reader.GetOrdinal("LastPingDate"),
                HostPublicId = reader.GetOrdinal("HostPublicId"),
                OverrideValraNixUrl = reader.GetOrdinal("OverrideValraNixUrl"),
                Status = reader.GetOrdinal("Status"),
            };
        }
    }
}
