using Microsoft.Data.SqlClient;
using System.Data;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <summary>
    /// Live view data provider which is used to fetch configurations for the live view.
    /// </summary>
    public sealed partial class LiveViewDataProvider : ILiveViewDataProvider
    {
        /// <summary>
        /// Deletes the configuration associated to the given live view.
        /// </summary>
        /// <param name="bId">Live view id.</param>
        /// <param name="typeId">Configuration type (Insight live view or Device).</param>
        public async Task DeleteConfigurationByViewIdAsync(int? bId, int typeId)
        {
            using SqlConnection connection = new(m_connectionString);
            using SqlCommand command = connection.CreateCommand();

            await connection.OpenAsync();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "conf_DeleteBundleV2";
            command.Parameters.Add(new SqlParameter("@bundleId", bId)
            {
                SqlDbType = SqlDbType.Int
            });
            command.Parameters.Add(new SqlParameter("@bundleTypeId", typeId));

            await command.ExecuteReaderAsync();
        }

        /// <summary>
        /// Saves live view configuration(JSON string).
        /// </summary>
        /// <param name="shTopicConfig">live view configuration.</param>
        /// <param name="typeId">Configuration type (Insight live view or Device).</param>
        /// <returns>BundleId after live view is saved to table</returns>
        public async Task<int> SaveConfigurationAsync(object shTopicConfig, int typeId)
        {
            using SqlConnection connection = new(m_connectionString);
            using SqlCommand command = connection.CreateCommand();

            await connection.OpenAsync();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "conf_SetBundleV2";
            // A null configuration throws here, after the connection is already open. The using
            // declarations still close the connection.
            command.Parameters.Add(new SqlParameter("@config", shTopicConfig ?? throw new ArgumentNullException(nameof(shTopicConfig)))
            { SqlDbType = SqlDbType.NVarChar });
            // The value is sent as TinyInt, so typeId must be between 0 and 255.
            command.Parameters.Add(new SqlParameter("@bundleTypeId", typeId)
            { SqlDbType = SqlDbType.TinyInt });

            // Add OUTPUT parameter
            SqlParameter outputParams = new SqlParameter("@profileId", SqlDbType.Int)
            {
                Direction = ParameterDirection.Output
            };
            command.Parameters.Add(outputParams);

            // Execute the command
            await command.ExecuteNonQueryAsync();
            // Output parameter values are filled only after the command finishes, so this read
            // must follow ExecuteNonQueryAsync. If the procedure leaves the output NULL, Value is
            // DBNull and the cast throws InvalidCastException.
            return (int)outputParams.Value;
        }

        /// <summary>
        /// Get display text for a device from Smart hub UDF.
        /// </summary>
        /// <param name="userId">User id.</param>
        /// <param name="osId">Os id.</param>
        /// <param name="mcId">McId id.</param>
        /// <param name="filter">Filter from context</param>
        /// <param name="deviceInfo">Text returned when the procedure gives no row.</param>
        /// <returns>Baterry percentage and connectivity.</returns>
        public async Task<string?> GetLiveViewStatusFromSmartHubAsync(Guid userId, int osId, int? mcId, string filter, string deviceInfo)
        {
            using SqlConnection connection = new(m_connectionString);
            using SqlCommand command = connection.CreateCommand();

            await connection.OpenAsync();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_GetDevicesByFilter";
            command.Parameters.Add(new SqlParameter("@userId", userId)
            {
                SqlDbType = SqlDbType.UniqueIdentifier
            });
            // Sent as TinyInt, so osId must be between 0 and 255.
            command.Parameters.Add(new SqlParameter("@osId", osId)
            {
                SqlDbType = SqlDbType.TinyInt
            });
            command.Parameters.Add(new SqlParameter("@mcId", mcId)
            {
                SqlDbType = SqlDbType.Int
            });
            // A filter equal to the text "null" is sent as the empty JSON object "{}". The
            // comparison is ordinal and case-sensitive, so "NULL" or " null" passes through
            // unchanged.
            command.Parameters.Add(new SqlParameter("@filter", filter.Equals("null") ? "{}" : filter)
            {
                SqlDbType = SqlDbType.NVarChar
            });
            using SqlDataReader reader = await command.ExecuteReaderAsync();

            // Only the first column of the first row is read, and any further rows are ignored.
            // With no rows, the given text is returned unchanged.
            await reader.ReadAsync();
            if (reader.HasRows)
            {
                deviceInfo = reader[0] as string;
            }
            return deviceInfo;
        }

        /// <summary>
        /// Get hover text for a device from Smart hub UDF.
        /// </summary>
        /// <param name="deviceId">Mobicontrol device id.</param>
        /// <param name="hoverText">Device Maintanance time.</param>
        public async Task<string?> GetDeviceHoverTextFromSmartHubAsync(string deviceId, string hoverText)
        {
            // Stays null when the procedure returns no rows or a non-string first column.
            string? res = null;
            using SqlConnection connection = new(m_connectionString);
            using SqlCommand command = connection.CreateCommand();

            await connection.OpenAsync();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_GetHoverText";
            command.Parameters.Add(new SqlParameter("@mcDeviceId", deviceId)
            {
                SqlDbType = SqlDbType.VarChar
            });
            command.Parameters.Add(new SqlParameter("@expr", hoverText)
            {
                SqlDbType = SqlDbType.VarChar
            });
            using SqlDataReader reader = await command.ExecuteReaderAsync();

            await reader.ReadAsync();
            if (reader.HasRows)
            {
                // A NULL column comes back as DBNull, which "as string" turns into null.
                res = reader[0] as string;
            }
            return res;
        }

#if REPEAT_OF_MAIN_FILE // repeats LiveViewDataProvider.cs
        /// <summary>
        /// Get display text for offline tiles
        /// </summary>
        /// <param name="sessionId">Session ID</param>
        /// <returns>List of MC Device ID</returns>
        public IEnumerable<string> GetOfflineDeviceIds(int sessionId)
        {
            // An empty result gives an empty list, never null. All rows are copied into the list
            // before the reader and connection are disposed, so callers can enumerate it after
            // this method returns.
            IEnumerable<string> deviceIds = new List<string>();
            using var connection = new SqlConnection(m_connectionString);
            using var command = connection.CreateCommand();

            connection.Open();

            command.CommandType = CommandType.Text;
            command.CommandText = "SELECT McDeviceId FROM udf_GetOfflineDeviceIds(@sessionId) ";
            // ParameterSessionId must name "@sessionId", the placeholder in the query text.
            // Passing the id as a parameter keeps it out of the SQL string.
            command.Parameters.Add(new SqlParameter(ParameterSessionId, sessionId)
            {
                SqlDbType = SqlDbType.Int
            });
            using var reader = command.ExecuteReader();
            // A NULL McDeviceId is DBNull, whose ToString gives an empty string, so it appears in
            // the list as "" rather than null.
            while (reader.Read())
            {
                ((List<string>)deviceIds).Add(reader[0].ToString()!);
            }
            return deviceIds;
        }
#endif

        /// <summary>
        /// Saves live view.
        /// </summary>
        /// <param name="viewConfiguration">view configuration.</param>
        /// <param name="viewId">viewId.</param>
        /// <param name="viewVersion">view version.</param>
        /// <param name="isDynamic">is dynamic view.</param>
        public async Task<int> SaveViewAsync(string viewConfiguration, int? viewId, int? viewVersion, bool? isDynamic)
        {
            int vId = 0;
            using SqlConnection connection = new SqlConnection(m_connectionString);
            using SqlCommand command = connection.CreateCommand();

            await connection.OpenAsync();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_SaveView";

            command.Parameters.Add(new SqlParameter("@view", viewConfiguration ?? throw new ArgumentNullException(nameof(viewConfiguration)))
            {
                SqlDbType = SqlDbType.NVarChar
            });
            // A null argument is sent as DBNull, which SQL Server receives as NULL. A plain null
            // Value would instead mean no value is supplied for the parameter.
            command.Parameters.Add(new SqlParameter("@viewId", viewId ?? (object)DBNull.Value)
            {
                SqlDbType = SqlDbType.Int
            });
            command.Parameters.Add(new SqlParameter("@viewVersion", viewVersion ?? (object)DBNull.Value)
            {
                SqlDbType = SqlDbType.Int
            });
            command.Parameters.Add(new SqlParameter("@isDynamic", isDynamic ?? (object)DBNull.Value)
            {
                SqlDbType = SqlDbType.Bit
            });

            var result = await command.ExecuteScalarAsync();
            // ExecuteScalarAsync returns null when there are no rows and DBNull when the first
            // column is NULL. Both cases return 0.
            if (result != null && result != DBNull.Value)
            {
                // Convert.ToInt32 accepts numeric types other than int; for example, a decimal 42
                // becomes 42. A value beyond the int range throws OverflowException.
                vId = Convert.ToInt32(result);
            }
            return vId;
        }

        /// <summary>
        /// Saves live view draft.
        /// </summary>
        /// <param name="viewConfiguration">view configuration.</param>
        /// <param name="viewId">viewId.</param>
        /// <param name="viewVersion">view version.</param>
        public async Task<int> SaveViewDraftAsync(string viewConfiguration, int? viewId, int? viewVersion)
        {
            int vId = 0;
            using SqlConnection connection = new SqlConnection(m_connectionString);
            using SqlCommand command = connection.CreateCommand();

            await connection.OpenAsync();

            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "lv_SaveViewDraft";

            command.Parameters.Add(new SqlParameter("@view", viewConfiguration ?? throw new ArgumentNullException(nameof(viewConfiguration)))
            {
                SqlDbType = SqlDbType.NVarChar
            });
            command.Parameters.Add(new SqlParameter("@viewId", viewId ?? (object)DBNull.Value)
            {
                SqlDbType = SqlDbType.Int
            });
            command.Parameters.Add(new SqlParameter("@viewVersion", viewVersion ?? (object)DBNull.Value)
            {
                SqlDbType = SqlDbType.Int
            });

            var result = await command.ExecuteScalarAsync();
            if (result != null && result != DBNull.Value)
            {
                // As in SaveViewAsync, a missing or NULL scalar returns 0.
                vId = Convert.ToInt32(result);
            }
            return vId;
        }
    }
}
