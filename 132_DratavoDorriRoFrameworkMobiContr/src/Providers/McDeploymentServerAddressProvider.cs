using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;

using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.DorriRo.Framework.MobiControl.Providers
{
    /// <summary>
    /// This provider reads data stored in the sqldatabase of mobicontrol.
    /// </summary>
    public class McDeploymentServerAddressProvider : IMcDeploymentServerAddressProvider
    {
        /// <summary>
        /// Held for the provider's lifetime; each call to GetAllAsync opens its own connection with
        /// it.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="McDeploymentServerAddressProvider"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string of the Sql database</param>
        /// <exception cref="System.ArgumentNullException">connectionString</exception>
        public McDeploymentServerAddressProvider(string connectionString)
        {
            // Only null is rejected here; an empty or malformed string surfaces later when the
            // connection opens.
            if (connectionString == null)
            {
                throw new System.ArgumentNullException(nameof(connectionString));
            }

            this._connectionString = connectionString;
        }

        /// <summary>
        /// Creates a <see cref="McDeploymentServerAddressModel" /> from a DataReader. The Ordinal column mapping tells us
        /// where the columns are placed in the data to get properly typed data.
        /// </summary>
        /// <param name="reader">The data reader (database response)</param>
        /// <param name="mapping">The stored ordinals for the data columns</param>
        /// <returns>The formed MC DeploymentServerAddress object.</returns>
        private McDeploymentServerAddressModel DeploymentServerAddressFromDataReader(
            SqlDataReader reader,
            OrdinalColumnMapping mapping)
        {
            // Fields whose column is unmapped or NULL keep the model's defaults.
            McDeploymentServerAddressModel mc = new McDeploymentServerAddressModel();
            object value;
            // Only columns that have an ordinal in the mapping are read, so a mapping with fewer
            // entries still yields a model.
            if (mapping.McConnectionId.HasValue)
            {
                value = reader.GetValue(mapping.McConnectionId.Value);
                if (value != System.DBNull.Value)
                {
                    // The cast unboxes, so the column must come back as a SQL int; a bigint or
                    // smallint column throws InvalidCastException.
                    mc.McConnectionId = (int)value;
                }
            }

            if (mapping.ServerName.HasValue)
            {
                value = reader.GetValue(mapping.ServerName.Value);
                if (value != System.DBNull.Value)
                {
                    // String columns are cast directly, so a non-character column type throws
                    // instead of converting.
                    mc.ServerName = (string)value;
                }
            }

            if (mapping.HttpsPort.HasValue)
            {
                value = reader.GetValue(mapping.HttpsPort.Value);
                if (value != System.DBNull.Value)
                {
                    // Port columns follow the same rule as McConnectionId: they must be SQL int.
                    mc.HttpsPort = (int)value;
                }
            }

            if (mapping.SecondaryHttpsPort.HasValue)
            {
                value = reader.GetValue(mapping.SecondaryHttpsPort.Value);
                if (value != System.DBNull.Value)
                {
                    mc.SecondaryHttpsPort = (int)value;
                }
            }

            if (mapping.M.HasValue)
            {
                value = reader.GetValue(mapping.M.Value);
                if (value != System.DBNull.Value)
                {
                    mc.M = (string)value;
                }
            }

            if (mapping.A.HasValue)
            {
                value = reader.GetValue(mapping.A.Value);
                if (value != System.DBNull.Value)
                {
                    mc.A = (string)value;
                }
            }

            return mc;
        }

        /// <inheritdoc cref="IMcDeploymentServerAddressProvider"/>
        public async Task<IEnumerable<McDeploymentServerAddressModel>> GetAllAsync()
        {
            // The connection and reader are disposed when this block exits, so the returned list
            // is fully materialized first.
            using (SqlConnection connection = new SqlConnection(this._connectionString))
            {
                await connection.OpenAsync();
                using (SqlCommand command = connection.CreateCommand())
                {
                    // The procedure is called by name with no parameters, so it returns every row.
                    command.CommandType = CommandType.StoredProcedure;
                    // The result set must expose the columns named in CreateOrdinalColumnMapping.
                    command.CommandText = "xds_GetDsInfo";

                    // An empty result set gives an empty list, never null.
                    List<McDeploymentServerAddressModel> result = new List<McDeploymentServerAddressModel>();
                    using (SqlDataReader reader = await command.ExecuteReaderAsync())
                    {
                        // Ordinals are resolved once per result set and reused for every row.
                        OrdinalColumnMapping mapping = CreateOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync())
                        {
                            result.Add(this.DeploymentServerAddressFromDataReader(reader, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// We use the ordinals (or column number) of a row to get an object out of the DataReader object.
        /// The ordinal is cached here to speed up the property parse process vs fetching the ordinal key by name.
        /// </summary>
        /// <param name="reader">The SqlDataReader used to read the columns from the data stream.</param>
        /// <returns>A data structure of all the ordinals as number.</returns>
        private static OrdinalColumnMapping CreateOrdinalColumnMapping(SqlDataReader reader)
        {
            // GetOrdinal throws IndexOutOfRangeException if a column is missing, so every mapped
            // entry here is set and a missing column fails the whole call.
            OrdinalColumnMapping mapping = new OrdinalColumnMapping
            {
                McConnectionId = reader.GetOrdinal("McConnectionId"),
                ServerName = reader.GetOrdinal("ServerName"),
                HttpsPort = reader.GetOrdinal("HttpsPort"),
                SecondaryHttpsPort = reader.GetOrdinal("SecondaryHttpsPort"),
                M = reader.GetOrdinal("M"),
                A = reader.GetOrdinal("A"),
            };
            return mapping;
        }

        /// <summary>
        /// Class used to store column positions within the SqlDataReader stream object.
        /// </summary>
        internal class OrdinalColumnMapping
        {
            /// <summary>
            /// Only six of these fields are filled by CreateOrdinalColumnMapping; the rest stay
            /// null and are never read.
            /// </summary>
            public int? McConnectionId;
            public int? ServerName;
            public int? Ip;
            public int? HttpsPort;
            public int? SecondaryHttpsPort;
            public int? M;
            public int? FM;
            public int? M1;
            public int? M2;
            public int? A;
            public int? FA;
            public int? MA;
        }
    }
}
