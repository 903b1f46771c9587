/*
 * Gives ILiveViewDataProvider its SQL Server access: each public async method makes one database
 * call, nearly always to an lv_ stored procedure, with typed parameters built from its arguments.
 * Every public method passes a lambda to ExecuteStoredProcAsync, which opens a new SqlConnection
 * from the constructor's connection string, creates one command and awaits the lambda. The lambda
 * sets the command text and parameters, executes, and writes results into locals captured from the
 * enclosing method, which returns them after the await. Most readers loop over all rows and
 * overwrite those locals, so the last row wins and the starting value (null, "", "{}", "[]", 0 or
 * -1) is returned when no row arrives; two methods collect every row into a list instead. Apart
 * from the connection string, no state is kept between calls, and returned strings are passed on
 * unparsed.
 */
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Dtos;
using Dratavo.DorriRo.Framework.Configuration;
using Microsoft.SqlServer.Management.SqlParser.Parser;
using System.Buffers.Text;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public sealed partial class LiveViewDataProvider : ILiveViewDataProvider
    {
        /// <summary>
        /// The only per-instance state. ExecuteStoredProcAsync reads it on every call, so each
        /// operation opens its own connection and none is held between calls.
        /// </summary>
        private readonly string connectionString;

        public LiveViewDataProvider(string connectionString)
        {
            // Only null is rejected here. An empty or malformed connection string is not checked
            // and fails later, inside ExecuteStoredProcAsync, when SqlConnection is created or
            // opened.
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        /// <summary>
        /// Calls lv_SaveView and returns the int in the first column of the last row, or 0 when no
        /// row comes back. viewId, viewVersion and isDynamic are nullable; a null boxes to a null
        /// parameter Value, which SqlClient does not send at all (unlike DBNull.Value), so the
        /// procedure's own default for that parameter applies.
        /// </summary>
        public async Task<int> SaveView(
            string viewConfiguration,
            int? viewId,
            int? viewVersion,
            bool? isDynamic)
        {
            // Captured by the lambda below and read only after the await completes, so the
            // assignment inside the loop is always visible here.
            int vId = 0;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_SaveView]";
                    
                    // No Size is given, so SqlClient sizes the NVarChar parameter from the
                    // string's length when the command runs.
                    command.Parameters.Add(new SqlParameter(Constants.ViewConfig, viewConfiguration) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter(Constants.ViewId, viewId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter(Constants.ViewVersion, viewVersion) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter(Constants.IsDynamic, isDynamic) { SqlDbType = SqlDbType.Bit });

                    // The reader is disposed when the lambda returns, before
                    // ExecuteStoredProcAsync disposes the command and then the connection.
                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // This is an unboxing cast: a DBNull in the column throws
                        // InvalidCastException. If several rows arrive, each one overwrites vId,
                        // so only the last value is kept.
                        vId = (int)reader[0];
                    }
                });

            return vId;
        }

        /// <summary>
        /// Has the same shape as SaveView but calls lv_SaveViewDraft and sends no dynamic flag. It
        /// returns the first column of the last row, or 0 when there are no rows; a null viewId or
        /// viewVersion is left unsent.
        /// </summary>
        public async Task<int> SaveViewDraft(
            string viewConfiguration,
            int? viewId,
            int? viewVersion)
        {
            int vId = 0;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_SaveViewDraft]";

                    command.Parameters.Add(new SqlParameter(Constants.ViewConfig, viewConfiguration) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter(Constants.ViewId, viewId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter(Constants.ViewVersion, viewVersion) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // Unboxing cast, as in SaveView: a DBNull here throws instead of yielding
                        // 0.
                        vId = (int)reader[0];
                    }
                });

            return vId;
        }

        /// <summary>
        /// Calls lv_DeleteView through ExecuteNonQueryAsync, so any rows or counts the procedure
        /// reports are discarded. Database errors reach the caller as a faulted task.
        /// </summary>
        public async Task DeleteView(int viewId)
        {

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_DeleteView]";

                    command.Parameters.Add(new SqlParameter(Constants.ViewId, viewId) { SqlDbType = SqlDbType.Int });

                    await command.ExecuteNonQueryAsync();
                });

        }

        public async Task RenameView(int id, string updatedName, bool isSession)
        {
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_RenameView]";

                    // The flag changes only the parameter name; the value and Int type are the
                    // same in both cases.
                    command.Parameters.Add(new SqlParameter(isSession ? "@Identifier" : Constants.ViewId, id) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@Name", updatedName) { SqlDbType = SqlDbType.NVarChar });
                    if (isSession)
                        command.Parameters.Add(new SqlParameter("@Type", (int)EditViewTypes.Rename));

                    await command.ExecuteNonQueryAsync();
                });
        }

        /// <summary>
        /// Sends the source id and the new name to lv_DuplicateView and returns nothing. Whatever
        /// the procedure produces, such as a new id, is not read, because ExecuteNonQueryAsync
        /// ignores result rows.
        /// </summary>
        public async Task DuplicateView(int viewId, string vName)
        {
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_DuplicateView]";

                    command.Parameters.Add(new SqlParameter(Constants.ViewId, viewId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@Name", vName) { SqlDbType = SqlDbType.NVarChar });

                    await command.ExecuteNonQueryAsync();
                });
        }

        /// <summary>
        /// Removes a saved session by its id. The parameter name is a literal here, not one of the
        /// Constants names.
        /// </summary>
        public async Task DeleteSavedSession(int savId)
        {

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_DeleteSavedSessionById]";

                    command.Parameters.Add(new SqlParameter("@SavedSessionId", savId) { SqlDbType = SqlDbType.Int });

                    await command.ExecuteNonQueryAsync();
                });

        }

        /// <summary>
        /// Returns the first column of the last row, or null. That covers both "no rows" and a
        /// non-string or DBNull value, because `as string` turns either into null rather than
        /// throwing.
        /// </summary>
        public async Task<string> GetViewById(int viewId)
        {
            string view = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_GetViewById";

                    command.Parameters.Add(new SqlParameter("@viewId", viewId) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        view = reader[0] as string;
                    }
                });

            return view;
        }

        /// <summary>
        /// Looks up a view by user, view type and optional mcId. A null mcId is left unsent, and
        /// the result is null when there are no rows or the column is DBNull.
        /// </summary>
        public async Task<string> GetViewByViewType(Guid userId, int viewTypeId, int? mcId)
        {
            string view = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_GetViewByViewType";

                    command.Parameters.Add(new SqlParameter("@viewTypeId", viewTypeId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@mcId", mcId) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        view = reader[0] as string;
                    }
                });

            return view;
        }

        /// <summary>
        /// Returns the menu text for one user, read from the last row's first column. It is null
        /// when the procedure returns nothing.
        /// </summary>
        public async Task<string> GetMenuInfo(Guid userId)
        {
            string menuInfo = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetMenuInfo]";

                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        menuInfo = reader[0] as string;
                    }
                });

            return menuInfo;
        }

        /// <summary>
        /// Runs lv_CloseSessions for one host id as a non-query, so nothing comes back to the
        /// caller except completion or an exception.
        /// </summary>
        public async Task CloseHostSessions(Guid hostId)
        {

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_CloseSessions]";

                    command.Parameters.Add(new SqlParameter("@HostId", hostId) { SqlDbType = SqlDbType.UniqueIdentifier });

                    await command.ExecuteNonQueryAsync();
                });
        }

        public async Task<string> GetTopics(string filter, int osId, int mcId)
        {
            string topics = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetTopics]";

                    command.Parameters.Add(new SqlParameter("@filter", filter) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter(Constants.OsId, osId) { SqlDbType = SqlDbType.Int });
                    if (mcId > 0)
                    {
                        command.Parameters.Add(new SqlParameter(Constants.McId, mcId) { SqlDbType = SqlDbType.Int });
                    }

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        topics = reader[0] as string;
                    }
                });

            return topics;
        }

        public async Task<string> GetOfflineDeviceInfo(Guid userId, string mcDeviceId)
        {
            // Starts as the empty string rather than null, so no rows gives "". A DBNull column
            // still gives null through `as string`.
            string result = "";
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_GetOfflineDeviceInfo";

                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@deviceId", mcDeviceId) { SqlDbType = SqlDbType.NVarChar });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        result = reader[0] as string;
                    }
                });

            return result;
        }

        /// <summary>
        /// Same pattern as GetOfflineDeviceInfo with a different procedure: "" when there are no
        /// rows, null when the column is DBNull, otherwise the last row's first column.
        /// </summary>
        public async Task<string> GetDeviceDetails(Guid userId, string mcDeviceId)
        {
            string result = "";
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_GetDeviceDetails";

                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@deviceId", mcDeviceId) { SqlDbType = SqlDbType.NVarChar });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        result = reader[0] as string;
                    }
                });

            return result;
        }

        /// <summary>
        /// Opens a session through lv_NewSession and reads four columns from the last row: an int
        /// id followed by three strings. With no rows the result is (0, null, null, null).
        /// Parameters are matched by name for a stored procedure, so the order they are added in
        /// does not have to follow the procedure's declaration. Null MCId or profileId values are
        /// left unsent.
        /// </summary>
        public async Task<(int sessionId, string viewConfig, string legendInfo, string devInfo)> NewSession(
            int viewId,
            Guid userId,
            Guid hostId,
            int? MCId,
            int vTyp, // 0 - UserFriendly / 1 - Advanced / 2 - Administrative
            string filter,
            int? profileId)
        {
            int sessionId = 0;
            string viewConfig = null;
            string legendInfo = null;
            string devInfo = null;

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_NewSession]";

                    command.Parameters.Add(new SqlParameter(Constants.ViewId, viewId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@HostId", hostId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@viewTypeId", vTyp) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@profileId", profileId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@mcId", MCId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@filter", filter) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // Columns are read by position, so the procedure's result must keep the
                        // order id, view config, legend, device info. A DBNull id throws on the
                        // unboxing cast.
                        sessionId = (int)reader[0];
                        viewConfig = reader[1] as string;
                        legendInfo = reader[2] as string;
                        devInfo = reader[3] as string;
                    }
                });

            return (sessionId, viewConfig, legendInfo, devInfo);
        }

        public async Task<(int fSumIdxOutput, string fLstOutput, string XDSLstOutput)> SaveDeviceFlags(
            string deviceId,
            string flagLst)
        {
            // Starts at -1 rather than 0, so -1 signals that no row came back.
            int fSumIdxOutput = -1;
            string fLstOutput = null;
            string XDSLstOutput = null;

            // Sends the flag list and device id, then reads an int and two strings from the last
            // row. Without a row the result stays (-1, null, null).
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_SaveDeviceFlags]";

                    command.Parameters.Add(new SqlParameter("@deviceFlags", flagLst) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@deviceId", deviceId) { SqlDbType = SqlDbType.NVarChar });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // Unboxing cast: a DBNull in the first column throws InvalidCastException.
                        fSumIdxOutput = (int)reader[0];
                        fLstOutput = reader[1] as string;
                        XDSLstOutput = reader[2] as string;

                    }
                });

            return (fSumIdxOutput, fLstOutput, XDSLstOutput);
        }

        /// <summary>
        /// Starts an API session and returns the session id and the offline-devices text from the
        /// last row. reqOfflineDevices is always sent as a Bit, including its default false; with
        /// no rows the result is (0, null).
        /// </summary>
        public async Task<(int sessionId, string offlineDevices)> StartApiSession(
            string filter,
            Guid userId,
            Guid hostId,
            bool reqOfflineDevices = false)
        {
            int sessionId = 0;
            string offlineDevices = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_StartApiSession]";

                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@filter", filter) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@HostId", hostId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@requestMcOfflineDevices", reqOfflineDevices) { SqlDbType = SqlDbType.Bit });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        sessionId = (int)reader[0];
                        offlineDevices = reader[1] as string;
                    }
                });

            return (sessionId, offlineDevices);
        }

        /// <summary>
        /// Sends the two list strings as NVarChar and returns the last row's first column. The
        /// result is null when no row comes back or the value is not a string.
        /// </summary>
        public async Task<string> StartApiSessionForTopics(
            string fldList,
            string tIdList,
            Guid userId)
        {
            string result = null;

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_StartApiSessionForTopics]";

                    command.Parameters.Add(new SqlParameter("@fldList", fldList) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@tIdList", tIdList) { SqlDbType = SqlDbType.NVarChar });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        result = reader[0] as string;
                    }
                });

            return result;
        }

        /// <summary>
        /// Builds a list of SharedTopicEntity, one item per row, and returns it as
        /// IEnumerable&lt;TopicEntity&gt;. This relies on IEnumerable&lt;T&gt; covariance and a
        /// reference conversion from SharedTopicEntity to TopicEntity. Unlike most methods here,
        /// rows accumulate instead of overwriting, and a call that returns no rows yields an empty
        /// list, never null.
        /// </summary>
        public async Task<IEnumerable<SqlParsingConfiguration.TopicEntity>> StartApiSessionForSharedTopics()
        {
            var result = new List<SqlParsingConfiguration.SharedTopicEntity>();

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_GetTopicsForSqlParser";

                    // No parameters are added, so the procedure's result depends only on database
                    // state.
                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // Called once per row while the reader is positioned on it; the mapping
                        // from columns to properties belongs to the CastToEntity extension.
                        result.Add(reader.CastToEntity<SqlParsingConfiguration.SharedTopicEntity>());
                    }
                });
            

            return result;
        }

        /// <summary>
        /// Returns the int from the last row, or 0 when there are none. The McId parameter is added
        /// only when mcId &gt; 0. For a null mcId that lifted comparison is false, so null, 0 and
        /// negatives are all left out. Example: CountDevices("f", u) sends only the user id and
        /// filter, and CountDevices("f", u, 3) also sends McId=3.
        /// </summary>
        public async Task<int> CountDevices(string filter, Guid userId, int? mcId = default)
        {
            int result = 0;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_CountOfflineDevices]";
                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@filter", filter) { SqlDbType = SqlDbType.NVarChar });
                    if (mcId > 0)
                    {
                        command.Parameters.Add(
                            new SqlParameter(Constants.McId, mcId) { SqlDbType = SqlDbType.Int });
                    }
                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // Unboxing cast: a DBNull count throws rather than returning 0.
                        result = (int)reader[0];
                    }
                });

            return result;
        }

        /// <summary>
        /// Fetches flags for one device, sending the offset, the saved session id and the isSaved
        /// bit on every call, whichever value isSaved has. The result is null when there are no
        /// rows.
        /// </summary>
        public async Task<string> GetDeviceFlags(string deviceId, int offset, int savedSessionId, bool isSaved)
        {
            string deviceflag = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetDeviceFlags]";

                    command.Parameters.Add(new SqlParameter("@deviceId", deviceId) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@offset", offset) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter(Constants.SavedSessionId, savedSessionId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter(Constants.IsSaved, isSaved) { SqlDbType = SqlDbType.Bit });
                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        deviceflag = reader[0] as string;
                    }
                });

            return deviceflag;
        }

        /// <summary>
        /// Saves a session under a name and returns three ints from the last row. With no rows the
        /// tuple is (0, 0, 0); a DBNull in any of the three columns throws on its cast.
        /// </summary>
        public async Task<(int savedSessionId, int viewId, int viewTypeId)> SaveSession(Guid userId, int sessionId, string sessionName)
        {
            int savedSessionId = 0, viewId = 0, viewTypeId = 0;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_SaveSession]";

                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter(Constants.SessionId, sessionId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@SessionName", sessionName) { SqlDbType = SqlDbType.NVarChar });
                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        // Read by position: saved session id, view id, view type id, in that
                        // order.
                        savedSessionId = (int)reader[0];
                        viewId = (int)reader[1];
                        viewTypeId = (int)reader[2];
                    }
                });

            return (savedSessionId, viewId, viewTypeId);
        }

        /// <summary>
        /// Stores a payload string against a session as a non-query. A null payload is left unsent,
        /// since its Value is null.
        /// </summary>
        public async Task SaveSessionDevice(int sessionId, string payload)
        {
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_SaveSessionDeviceDetails]";

                    command.Parameters.Add(new SqlParameter(Constants.SessionId, sessionId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@payload", payload) { SqlDbType = SqlDbType.NVarChar });

                    await command.ExecuteNonQueryAsync();
                });
        }

        /// <summary>
        /// Returns the saved-session list text for a user from the last row, or null when there is
        /// none.
        /// </summary>
        public async Task<string> GetSavedSessionList(Guid userId)
        {
            string savedList = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetSavedSessionList]";

                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        savedList = reader[0] as string;
                    }
                });

            return savedList;
        }

        public async Task<string> GetDeviceTable(int sessionId, string sort, int skip, int take)
        {
            // Starts as "{}" so that no rows yields that string. A DBNull first column still
            // replaces it with null through `as string`.
            string tableData = "{}";
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetDeviceTable]";

                    // sort, skip and take are passed unchanged, with no range or null checks here,
                    // so negative or zero values reach the procedure as given.
                    command.Parameters.Add(new SqlParameter(Constants.SessionId, sessionId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@sort", sort) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@skip", skip) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@take", take) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        tableData = reader[0] as string;
                    }
                });

            return tableData;
        }

        /// <summary>
        /// Runs lv_CloseSessionById as a non-query; the caller learns only of completion or
        /// failure.
        /// </summary>
        public async Task CloseSession(int sessionId)
        {
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_CloseSessionById";

                    command.Parameters.Add(new SqlParameter(Constants.SessionId, sessionId) { SqlDbType = SqlDbType.Int });

                    await command.ExecuteNonQueryAsync();
                });
        }

        /// <summary>
        /// Calls lv_NewEnrichedSavedSession with the session id under the Constants.SessionId name.
        /// It returns three strings read by position from the last row, or all three null when
        /// there are no rows.
        /// </summary>
        public async Task<(string savedSession, string legendInfo, string devInfo)> GetSavedSession(int sessionId)
        {
            string savedSession = null;
            string legendInfo = null;
            string devInfo = null;

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_NewEnrichedSavedSession";

                    command.Parameters.Add(new SqlParameter(Constants.SessionId, sessionId) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        savedSession = reader[0] as string;
                        legendInfo = reader[1] as string;
                        devInfo = reader[2] as string;
                    }
                });

            return (savedSession, legendInfo, devInfo);
        }

        /// <summary>
        /// Returns the details string stored for one device in a session, or null when no row
        /// matches or the value is not a string.
        /// </summary>
        public async Task<string> GetSavedDeviceDetails(int sessionId, string deviceId)
        {
            string deviceDetails = null;

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetSavedDeviceDetails]";

                    command.Parameters.Add(new SqlParameter(Constants.SessionId, sessionId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@deviceId", deviceId) { SqlDbType = SqlDbType.NVarChar });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        deviceDetails = reader[0] as string;
                    }
                });

            return deviceDetails;
        }

        /// <summary>
        /// Returns the flag summary for a live session at the given offset, taken from the last
        /// row's first column.
        /// </summary>
        public async Task<string> GetSessionFlags(int sessionId, int offset)
        {
            string fSumLst = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetSessionFlags]";

                    command.Parameters.Add(new SqlParameter(Constants.SessionId, sessionId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@offset", offset) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        fSumLst = reader[0] as string;
                    }
                });

            return fSumLst;
        }

        /// <summary>
        /// Mirrors GetSessionFlags for saved sessions, sending the id under the
        /// Constants.SavedSessionId name instead of the session id.
        /// </summary>
        public async Task<string> GetSavedSessionFlags(int savedSessionId, int offset)
        {
            string fSumLst = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetSavedSessionFlags]";

                    command.Parameters.Add(new SqlParameter(Constants.SavedSessionId, savedSessionId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@offset", offset) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        fSumLst = reader[0] as string;
                    }
                });

            return fSumLst;
        }

        /// <summary>
        /// Returns the bulk device text for a saved session, read from the first column of the last
        /// row. It is null when the procedure returns nothing.
        /// </summary>
        public async Task<string> GetSavedSessionDeviceBulkData(int sessionId)
        {
            string savedSessionDeviceSnapshots = null;

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_GetSavedSessionDeviceBulkData";

                    command.Parameters.Add(new SqlParameter(Constants.SessionId, sessionId) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        savedSessionDeviceSnapshots = reader[0] as string;
                    }
                });

            return savedSessionDeviceSnapshots;
        }

        public async Task<string> GetFilterInfo(Guid userId, int osId, int? mcId)
        {
            // Starts as "{}" for the no-row case. Unlike GetTopics, the McId parameter is always
            // added, and a null mcId is simply left unsent.
            string filterInfo = "{}";
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_GetFilterInfo";
                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter(Constants.OsId, osId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter(Constants.McId, mcId) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        filterInfo = reader[0] as string;
                    }
                });

            return filterInfo;
        }

        /// <summary>
        /// Runs a fixed SELECT as CommandType.Text through the same helper, showing that the helper
        /// does not force stored procedures. No caller input reaches the SQL text. Without ORDER
        /// BY, the server decides row order, so which row counts as last when several exist is not
        /// fixed.
        /// </summary>
        public async Task<string> GetDeviceTarget()
        {
            string filterInfo = "{}";
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.Text;
                    command.CommandText = "SELECT [DeviceTargeting] FROM [dbo].[MobiControlDeviceTargeting]";

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        filterInfo = reader[0] as string;
                    }
                });

            return filterInfo;
        }

        /// <summary>
        /// Returns -1 when the procedure yields no row, otherwise the int in the last row's first
        /// column. A DBNull there throws on the unboxing cast instead of giving -1.
        /// </summary>
        public async Task<int> TryGetDeviceLandanixId(string deviceId)
        {
            var landanixId = -1;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_TryGetDeviceLandanixId]";
                    command.Parameters.Add(new SqlParameter("@deviceId", deviceId) { SqlDbType = SqlDbType.NVarChar });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        landanixId = (int)reader[0];
                    }
                    
                });

            return landanixId;
        }

        /// <summary>
        /// Takes no arguments and returns the default topic text from the last row, or null.
        /// </summary>
        public async Task<string> GetLvDefaultTopicInfo()
        {
            string topicList = null;
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "lv_GetLvDefaultTopic";

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        topicList = reader[0] as string;
                    }
                });

            return topicList;
        }

        /// <summary>
        /// Returns the bundle list text for a user and type id, or null when no row comes back.
        /// </summary>
        public async Task<string> GetBundleList(Guid userId, int typeId)
        {
            string bundles = null;

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetBundleList]";

                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@typeId", typeId) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        bundles = reader[0] as string;
                    }
                });

            return bundles;
        }

        /// <summary>
        /// Fetches one bundle. A null bId boxes to a null Value and is left unsent, while typeId
        /// and userId are always sent.
        /// </summary>
        public async Task<string> GetBundleById(Guid userId, int? bId, int typeId)
        {
            string bundle = null;

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetBundleById]";

                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@typeId", typeId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@bId", bId) { SqlDbType = SqlDbType.Int });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        bundle = reader[0] as string;
                    }
                });

            return bundle;
        }

        /// <summary>
        /// Deletes a bundle as a non-query. A null bId is left unsent, just as in GetBundleById.
        /// </summary>
        public async Task DeleteBundle(int? bId, int typeId)
        {
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_DeleteBundle]";

                    command.Parameters.Add(new SqlParameter("@bId", bId) { SqlDbType = SqlDbType.Int});
                    command.Parameters.Add(new SqlParameter("@typeId", typeId) { SqlDbType = SqlDbType.Int});

                    await command.ExecuteNonQueryAsync();
                });
        }

        /// <summary>
        /// Stores a bundle configuration and returns the new bundle id as a boxed int, or boxed 0
        /// when no row comes back, so callers must unbox it to int. shTopicConfig is sent with no
        /// SqlDbType; SqlClient infers the SQL type from its runtime type when the command runs,
        /// and a type it cannot map fails at that point.
        /// </summary>
        public async Task<object> SetBundle(object shTopicConfig, int typeId)
        {
            var bundleId = 0;

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.Parameters.Clear();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_SetBundle]";

                    command.Parameters.Add(new SqlParameter("@shTopicConfig",shTopicConfig));
                    command.Parameters.Add(new SqlParameter("@typeId", typeId) { SqlDbType = SqlDbType.Int});

                    using var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Unboxing cast: a DBNull id throws InvalidCastException.
                        bundleId = (int)reader[0];
                    }
                });

            return bundleId;
        }

        /// <summary>
        /// Every public method runs its one unit of work through this helper on a fresh connection.
        /// The callback must finish all use of the command, including reading and disposing any
        /// reader, before its task completes, because the command and then the connection are
        /// disposed as soon as the await returns. Exceptions from opening or from the callback
        /// propagate after that disposal. The callback sets CommandType itself.
        /// </summary>
        private async Task ExecuteStoredProcAsync(Func<SqlCommand, Task> query)
        {
            using var connection = new SqlConnection(connectionString);
            // The connection is open before the callback runs, so callbacks execute their commands
            // without opening anything themselves.
            await connection.OpenAsync();
            // The command is bound to this connection. The using declarations dispose in reverse
            // order: the command first, then the connection.
            using var command = connection.CreateCommand();

            await query(command);
        }

        /// <summary>
        /// Starts as "[]" so that no rows yields that string. The McId parameter is always added,
        /// and a null mcId is left unsent.
        /// </summary>
        public async Task<string> GetDevicesByFilter(Guid userId, int osId, int? mcId, string filter)
        {
            string deviceInfo = "[]";
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetDevicesByFilterAndOs]";
                    command.Parameters.Add(new SqlParameter(Constants.UserId, userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter(Constants.OsId, osId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter(Constants.McId, mcId) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@filter", filter) { SqlDbType = SqlDbType.NVarChar });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        deviceInfo = reader[0] as string;
                    }
                });

            return deviceInfo;
        }

        /// <summary>
        /// Sends the hover text and device id and returns the last row's first column. It starts as
        /// "", so no rows gives "" and a DBNull value gives null.
        /// </summary>
        public async Task<string> GetHoverText(string hoverText, string deviceId)
        {
            string res = "";

            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_DeviceHoverText]";

                    command.Parameters.Add(new SqlParameter("@deviceId", deviceId) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@hoverText", hoverText) { SqlDbType = SqlDbType.NVarChar });

                    using var reader = await command.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                    {
                        res = reader[0] as string;
                    }
                });

            return res;
        }

        /// <summary>
        /// Collects one string per row from the column named by Constants.DeviceId and returns an
        /// empty list, not null, when there are no rows.
        /// </summary>
        public async Task<IReadOnlyList<string>> GetOfflineDeviceIds(int sessionId)
        {
            var deviceIds = new List<string>();
            await ExecuteStoredProcAsync(
                async (command) =>
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[lv_GetOfflineDeviceIdsBySessionId]";
                    command.Parameters.Add(new SqlParameter(Constants.SessionId, sessionId) { SqlDbType = SqlDbType.Int });
                    using var reader = await command.ExecuteReaderAsync();
                    // Looked up once after ExecuteReader and before the first Read, when column
                    // metadata is already available. It throws IndexOutOfRangeException if the
                    // result has no column with that name.
                    var ordinal = reader.GetOrdinal(Constants.DeviceId);
                    while (await reader.ReadAsync())
                    {
                        // GetString throws on a DBNull value, so every row must carry a device id.
                        deviceIds.Add(reader.GetString(ordinal));
                    }
                });

            return deviceIds;
        }

        private const string SavedSessionIdParameter = "@savedSessionId";
        private const string SessionIdParameter = "@sessionId";
    }
}
