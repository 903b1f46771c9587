/*
 * Wraps live-view stored procedures in async methods that each follow the same pattern. A method
 * gets a command from this.configuration.NewCommand() and casts it to SqlCommand. It then sets the
 * procedure name and typed parameters, executes, and maps output parameters, the first cell, every
 * row or a scalar into its return value. The methods share no state apart from that configuration,
 * and each disposes its own command and reader inside using blocks. ApiSession and SaveSession
 * both use the session id parameter name held in SessionIdParameterName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;

using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public sealed partial class LiveViewDataProvider : ILiveViewDataProvider
    {
        /// <summary>
        /// Calls lv_ApiSession for a user and host. The procedure returns a result set plus two
        /// outputs: the new session id and the offline devices in JSON form, which it returns.
        /// </summary>
        public async System.Threading.Tasks.Task<(int sessionId, string offlineDevices)> ApiSession(System.Guid userId, string filter, System.Guid hostId, bool reqOfflineDevices, bool isPartial, (System.Guid userId, int sessionId) offlineSessionToUse, System.Nullable<int> mcId, int timezoneOffsetMinute)
        {
            int sessionId;
            string offlineDevices;
            // The cast assumes NewCommand yields a SqlCommand; any other command type makes the
            // cast throw InvalidCastException before anything is executed.
            using (Microsoft.Data.SqlClient.SqlCommand command = ((Microsoft.Data.SqlClient.SqlCommand)(this.configuration.NewCommand())))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_ApiSession";
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@userId", userId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
                // The null check runs while the parameter is built, so a null filter throws
                // ArgumentNullException before the procedure is called; an empty string is passed
                // through unchanged.
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@filter", filter ?? throw new System.ArgumentNullException("filter")) { SqlDbType = System.Data.SqlDbType.NVarChar });
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@hostId", hostId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@getOffline", reqOfflineDevices) { SqlDbType = System.Data.SqlDbType.Bit });

                // Output parameter under the shared SessionIdParameterName, the same name
                // SaveSession uses for its input session id.
                Microsoft.Data.SqlClient.SqlParameter sessionIdParam = new Microsoft.Data.SqlClient.SqlParameter(SessionIdParameterName, System.Data.SqlDbType.Int);
                sessionIdParam.Direction = System.Data.ParameterDirection.Output;
                _ = command.Parameters.Add(sessionIdParam);
                Microsoft.Data.SqlClient.SqlParameter offlineDeviceParam = new Microsoft.Data.SqlClient.SqlParameter("@offline", System.Data.SqlDbType.NVarChar);
                offlineDeviceParam.Direction = System.Data.ParameterDirection.Output;
                // Size -1 maps to nvarchar(max), so the JSON can be any length; SqlClient rejects
                // a variable-length output parameter that has no size.
                offlineDeviceParam.Size = -1;
                _ = command.Parameters.Add(offlineDeviceParam);
                using (Microsoft.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync())
                {
                    // Only the first row is advanced to, and its columns are never read; the
                    // result set is consumed only so the reader can be closed.
                    await reader.ReadAsync();
                    // SqlClient fills output parameters only after the reader is closed, so Close
                    // must come before reading sessionIdParam.Value and offlineDeviceParam.Value.
                    reader.Close();
                    // Unboxing cast: if the procedure leaves the output NULL, Value is DBNull and
                    // this throws InvalidCastException.
                    sessionId = ((int)(sessionIdParam.Value));
                    // DBNull turns into null through "as string", so a NULL output and an empty
                    // string both fall back to the empty device list below.
                    if (string.IsNullOrEmpty(offlineDeviceParam.Value as string))
                    {
                        offlineDevices = "{ \"devLst\":[]}";
                    }
                    else
                    {
                        offlineDevices = offlineDeviceParam.Value as string;
                    }
                }
            }

            // sessionId comes from the output parameter and offlineDevices is either the
            // procedure's JSON or the empty-list default.
            return (sessionId, offlineDevices);
        }

        /// <summary>
        /// Calls lv_SearchTopic with field and topic id lists. Only the first column of the first
        /// row is read and returned.
        /// </summary>
        public async System.Threading.Tasks.Task<string> SearchTopic(string fldList, string tIdList)
        {
            string result;
            using (Microsoft.Data.SqlClient.SqlCommand command = ((Microsoft.Data.SqlClient.SqlCommand)(this.configuration.NewCommand())))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_SearchTopic";
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@fldLst", fldList ?? throw new System.ArgumentNullException("fldList")) { SqlDbType = System.Data.SqlDbType.NVarChar });
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@tIdLst", tIdList ?? throw new System.ArgumentNullException("tIdList")) { SqlDbType = System.Data.SqlDbType.NVarChar });
                using (Microsoft.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    // If the procedure returns no row, ReadAsync's false result is not checked and
                    // reader[0] throws; a NULL or non-string cell becomes null through "as
                    // string".
                    result = reader[0] as string;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads every row of lv_GetSharedTopics into a SharedTopicEntity; an empty result set
        /// yields an empty list, never null.
        /// </summary>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<SqlParsingConfiguration.SharedTopicEntity>> GetSharedTopics()
        {
            List<SqlParsingConfiguration.SharedTopicEntity> result = new List<SqlParsingConfiguration.SharedTopicEntity>();

            using (Microsoft.Data.SqlClient.SqlCommand command = ((Microsoft.Data.SqlClient.SqlCommand)(this.configuration.NewCommand())))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_GetSharedTopics";
                using (Microsoft.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        // These name-based getters from System.Data need exact column types
                        // (TopicId as smallint, dTyp as int, the rest as strings); a NULL in any
                        // column throws SqlNullValueException.
                        short topicId = reader.GetInt16("TopicId");
                        int dType = reader.GetInt32("dTyp");
                        string type = reader.GetString("typ");
                        string sig = reader.GetString("sig");
                        string pid = reader.GetString("pid");
                        string key = reader.GetString("key");
                        result.Add(new SqlParsingConfiguration.SharedTopicEntity(topicId, dType, type, sig, pid, key));
                    }
                }
            }

            return result;
        }

        public async System.Threading.Tasks.Task<int> CountDevices(int? mcId, System.Guid userId, string filter)
        {
            int count;
            using (Microsoft.Data.SqlClient.SqlCommand command = ((Microsoft.Data.SqlClient.SqlCommand)(this.configuration.NewCommand())))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_CountDevices";
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@userId", userId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@filter", filter ?? throw new System.ArgumentNullException("filter")) { SqlDbType = System.Data.SqlDbType.NVarChar });
                // A missing mcId is sent as DBNull so the procedure receives SQL NULL; a parameter
                // whose value is CLR null would not send NULL.
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@mcId", mcId.HasValue ? (object)mcId.Value : System.DBNull.Value) { SqlDbType = System.Data.SqlDbType.Int });
                // ExecuteScalarAsync returns the first column of the first row, null when there
                // are no rows, and DBNull for a NULL cell.
                object result = await command.ExecuteScalarAsync();
                // Both null and DBNull count as 0; Convert.ToInt32 also accepts other numeric
                // types, for example a bigint 42 gives 42, while a value outside int range throws
                // OverflowException.
                count = (result is null || result is DBNull) ? 0 : Convert.ToInt32(result);
            }

            return count;
        }

        /// <summary>
        /// Calls lv_SaveSession. The procedure fills three outputs: the saved session id, the view
        /// id and the view type id, which it returns. The last three parameters are only overwritten.
        /// </summary>
        public async System.Threading.Tasks.Task<(int savedSessionId, int viewId, int viewTypeId)> SaveSession(System.Guid userId, int sessionId, string sessionName, int savedSessionId, int viewId, int viewTypeId)
        {
            using (Microsoft.Data.SqlClient.SqlCommand command = ((Microsoft.Data.SqlClient.SqlCommand)(this.configuration.NewCommand())))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_SaveSession";
                // The output parameters are created first but added after the inputs; a stored
                // procedure call binds parameters by name, so this order has no effect.
                Microsoft.Data.SqlClient.SqlParameter savedSessionIdParam = new Microsoft.Data.SqlClient.SqlParameter(SavedSessionIdParameterName, System.Data.SqlDbType.Int);
                savedSessionIdParam.Direction = System.Data.ParameterDirection.Output;
                Microsoft.Data.SqlClient.SqlParameter viewIdParam = new Microsoft.Data.SqlClient.SqlParameter("@sessionViewId", System.Data.SqlDbType.Int);
                viewIdParam.Direction = System.Data.ParameterDirection.Output;
                Microsoft.Data.SqlClient.SqlParameter viewTypeIdParam = new Microsoft.Data.SqlClient.SqlParameter("@sessionViewTypeId", System.Data.SqlDbType.Int);
                viewTypeIdParam.Direction = System.Data.ParameterDirection.Output;
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@userId", userId) { SqlDbType = System.Data.SqlDbType.UniqueIdentifier });
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter(SessionIdParameterName, sessionId) { SqlDbType = System.Data.SqlDbType.Int });
                // A null name is sent as SQL NULL; Size 64 makes SqlClient cut longer input
                // strings to 64 characters.
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@sessionName", sessionName ?? ((object)(System.DBNull.Value))) { SqlDbType = System.Data.SqlDbType.NVarChar, Size = 64 });
                _ = command.Parameters.Add(savedSessionIdParam);
                _ = command.Parameters.Add(viewIdParam);
                _ = command.Parameters.Add(viewTypeIdParam);

                // No result set is expected, and the output parameters are readable once this call
                // completes.
                await command.ExecuteNonQueryAsync();

                // Each cast throws InvalidCastException if the procedure leaves that output NULL.
                savedSessionId = ((int)(savedSessionIdParam.Value));
                viewId = ((int)(viewIdParam.Value));
                viewTypeId = ((int)(viewTypeIdParam.Value));

            }
            return (savedSessionId, viewId, viewTypeId);
        }

        /// <summary>
        /// Calls lv_GetFlags for one device at a given offset, for either the live or the saved
        /// session, and returns the flag text.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetFlags(string deviceId, int offset, bool isSaved, int savedSessionId)
        {
            string deviceflag;
            using (Microsoft.Data.SqlClient.SqlCommand command = ((Microsoft.Data.SqlClient.SqlCommand)(this.configuration.NewCommand())))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "lv_GetFlags";
                // Size 80 cuts a longer device id to 80 characters; deviceId is not checked for
                // null here, unlike the strings in the other methods.
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@mcDeviceId", deviceId) { SqlDbType = System.Data.SqlDbType.NVarChar, Size = 80 });
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@offset", offset) { SqlDbType = System.Data.SqlDbType.Int });
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@isSaved", isSaved) { SqlDbType = System.Data.SqlDbType.Bit });
                // savedSessionId is sent whatever the value of isSaved, so callers must pass some
                // int even for the live session.
                _ = command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@savId", savedSessionId) { SqlDbType = System.Data.SqlDbType.Int });
                using (Microsoft.Data.SqlClient.SqlDataReader reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    // Same single-cell read as SearchTopic: no row throws, and a NULL cell gives
                    // null.
                    deviceflag = reader[0] as string;
                }
            }
            return deviceflag;
        }
    }
}
