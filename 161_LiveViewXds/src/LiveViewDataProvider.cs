/*
 * Exposes a SQL Server database through ILiveViewDataProvider: each public method runs one stored
 * procedure, or in one case a text query over a table-valued function, and turns its output into
 * plain .NET values, mostly strings passed through unchanged. Every method hands a lambda to
 * ExecuteOperationAsync, which opens a fresh SqlConnection from the stored connection string,
 * creates one command, awaits the lambda and then disposes both. No connection or command is
 * shared between calls; the connection string is the only shared state. Results come back in three
 * ways: ExecuteScalarAsync, reading column 0 of the first row (or of every row) from a data
 * reader, or output parameters read after execution. Locals captured by the lambda carry those
 * results out, and the outer method returns them once the awaited operation has finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using LiveView.Xds.SqlParser;

namespace LiveView.Xds
{
    /// <summary>
    /// Holds no state besides the connection string, so each call builds its own connection and
    /// command and nothing is carried from one call to the next.
    /// </summary>
    public sealed class LiveViewDataProvider : ILiveViewDataProvider
    {
        /// <summary>
        /// Read by ExecuteOperationAsync on every call; apart from the null check it is not
        /// inspected here, so a malformed string surfaces only when the first connection is built.
        /// </summary>
        private readonly string connectionString;

        public LiveViewDataProvider(string connectionString)
        {
            // Rejecting null at construction lets every later call pass the field straight to
            // SqlConnection without checking it again.
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        /// <summary>
        /// Sends the view text with an optional id, version and dynamic flag, passing each missing
        /// optional value as DBNull so the procedure receives SQL NULL rather than falling back to
        /// a parameter default. The result is the first column of the first row converted to int,
        /// or 0 when nothing usable comes back.
        /// </summary>
        public async Task<int> SaveView(string viewConfiguration, int? viewId, int? viewVersion, bool? isDynamic)
        {
            var vId = 0;
            // vId is written inside the lambda and read after the await, which completes only once
            // the lambda has finished, so the return always sees the final value.
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_SaveView";
                // The null check runs inside the lambda, so the connection is already open when
                // the exception is thrown; the using blocks in ExecuteOperationAsync still dispose
                // it as the exception escapes.
                command.Parameters.Add(new SqlParameter("@view", viewConfiguration ?? throw new ArgumentNullException(nameof(viewConfiguration))) { SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter("@viewId", viewId ?? (object)DBNull.Value) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@viewVersion", viewVersion ?? (object)DBNull.Value) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@isDynamic", isDynamic ?? (object)DBNull.Value) { SqlDbType = SqlDbType.Bit });
                // ExecuteScalarAsync gives null when there is no row and DBNull when the first
                // cell is NULL; both leave vId at 0. Convert.ToInt32 accepts any convertible
                // numeric type, so a decimal 17 becomes 17.
                var result = await command.ExecuteScalarAsync();
                if (result != null && result != DBNull.Value)
                {
                    vId = Convert.ToInt32(result);
                }
            });
            return vId;
        }

        /// <summary>
        /// Same shape as SaveView without the dynamic flag, aimed at the draft procedure; a return
        /// of 0 again means no id came back.
        /// </summary>
        public async Task<int> SaveViewDraft(string viewConfiguration, int? viewId, int? viewVersion)
        {
            var vId = 0;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_SaveViewDraft";
                command.Parameters.Add(new SqlParameter("@view", viewConfiguration ?? throw new ArgumentNullException(nameof(viewConfiguration))) { SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter("@viewId", viewId ?? (object)DBNull.Value) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@viewVersion", viewVersion ?? (object)DBNull.Value) { SqlDbType = SqlDbType.Int });
                var result = await command.ExecuteScalarAsync();
                if (result != null && result != DBNull.Value)
                {
                    vId = Convert.ToInt32(result);
                }
            });
            return vId;
        }
        /// <summary>
        /// Returns nothing; the affected-row count from ExecuteNonQueryAsync is discarded, so a
        /// view id that matches nothing is not reported to the caller.
        /// </summary>
        public async Task DeleteView(int viewId)
        {
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_DeleteView";
                command.Parameters.Add(new SqlParameter("@viewId", viewId) { SqlDbType = SqlDbType.Int });
                await command.ExecuteNonQueryAsync();
            });
        }
        /// <summary>
        /// isSession is always sent as a bit next to the id; only updatedName is checked for null,
        /// and that check runs after the connection opens.
        /// </summary>
        public async Task RenameView(int id, string updatedName, bool isSession)
        {
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_RenameView";
                command.Parameters.Add(new SqlParameter("@id", id) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@updatedName", updatedName ?? throw new ArgumentNullException(nameof(updatedName))) { SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter("@isSession", isSession) { SqlDbType = SqlDbType.Bit });
                await command.ExecuteNonQueryAsync();
            });
        }
        /// <summary>
        /// vName must not be null. The procedure's output is not read, so the caller learns neither
        /// the new view's id nor whether a copy was made.
        /// </summary>
        public async Task DuplicateView(int viewId, string vName)
        {
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_DuplicateView";
                command.Parameters.Add(new SqlParameter("@viewId", viewId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@vName", vName ?? throw new ArgumentNullException(nameof(vName))) { SqlDbType = SqlDbType.NVarChar });
                await command.ExecuteNonQueryAsync();
            });
        }
        /// <summary>
        /// Deletes by saved-session id; like the other non-query calls, no row count or status
        /// reaches the caller.
        /// </summary>
        public async Task DeleteSavedSession(int savId)
        {
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_DeleteSavedSession";
                command.Parameters.Add(new SqlParameter("@savId", savId) { SqlDbType = SqlDbType.Int });
                await command.ExecuteNonQueryAsync();
            });
        }
        /// <summary>
        /// Checks ReadAsync before touching the row, so an empty result returns null instead of
        /// throwing; a NULL or non-string first cell also yields null through the as cast.
        /// </summary>
        public async Task<string> GetViewById(int viewId)
        {
            string? view = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetViewById";
                command.Parameters.Add(new SqlParameter("@viewId", viewId) { SqlDbType = SqlDbType.Int });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync())
                    {
                        view = reader[0] as string;
                    }
                }
            });
            return view;
        }

        /// <summary>
        /// Unlike GetViewById, column 0 is read without checking what ReadAsync returned, so at
        /// least one row is expected; with none, the indexer throws. A null mcId is passed as a C#
        /// null rather than DBNull, which SqlClient treats as not supplying the parameter, so the
        /// procedure's default for it applies.
        /// </summary>
        public async Task<string> GetViewByViewType(Guid userId, int viewTypeId, int? mcId)
        {
            string? view = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetViewByViewType";
                command.Parameters.Add(new SqlParameter("@viewTypeId", viewTypeId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                command.Parameters.Add(new SqlParameter("@mcId", mcId) { SqlDbType = SqlDbType.Int });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    view = reader[0] as string;
                }
            });
            return view;
        }

        /// <summary>
        /// Same single-cell read as GetViewByViewType: one row is required and a NULL cell becomes
        /// null.
        /// </summary>
        public async Task<string> GetMenuInfo(Guid userId)
        {
            string? menuInfo = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetMenuInfo";
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    menuInfo = reader[0] as string;
                }
            });
            return menuInfo;
        }

        /// <summary>
        /// Works from a host id rather than a session id; nothing about how many sessions were
        /// affected comes back.
        /// </summary>
        public async Task CloseHostSessions(Guid hostId)
        {
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_CloseHostSession";
                command.Parameters.Add(new SqlParameter("@hostId", hostId) { SqlDbType = SqlDbType.UniqueIdentifier });
                await command.ExecuteNonQueryAsync();
            });
        }

        /// <summary>
        /// osId and mcId are ints here but declared tinyint, so each must lie between 0 and 255 for
        /// the parameter value to convert when the command runs. The filter may not be null.
        /// </summary>
        public async Task<string> GetTopics(string filter, int osId, int mcId)
        {
            string? topics = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetTopics";
                command.Parameters.Add(new SqlParameter("@filter", filter ?? throw new ArgumentNullException(nameof(filter))) { SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter("@osId", osId) { SqlDbType = SqlDbType.TinyInt });
                command.Parameters.Add(new SqlParameter("@mcId", mcId) { SqlDbType = SqlDbType.TinyInt });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    topics = reader[0] as string;
                }
            });
            return topics;
        }
        /// <summary>
        /// Starts from an empty string, so no row yields "" rather than null, and ToString turns a
        /// NULL cell into "" as well because DBNull prints as empty. mcDeviceId is not
        /// null-checked; a C# null is sent as an unsupplied parameter.
        /// </summary>
        public async Task<string> GetOfflineDeviceInfo(string mcDeviceId)
        {
            string result = "";
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetOfflineDeviceInfo";
                command.Parameters.Add(new SqlParameter("@mcDeviceId", mcDeviceId) { SqlDbType = SqlDbType.NVarChar, Size = 80 });
                // The using declaration keeps the reader open until the lambda ends, which is
                // after result has been set.
                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync())
                {
                    result = reader[0].ToString();
                }
            });
            return result;
        }

        /// <summary>
        /// Joins column 0 of every row in order with no separator, so text the procedure splits
        /// across rows is put back together; rows "ab" and "cd" give "abcd". No rows gives "", and
        /// a NULL cell adds nothing because Append calls ToString on DBNull.
        /// </summary>
        public async Task<string> GetDeviceDetails(string mcDeviceId)
        {
            string result = "";
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetDeviceDetails";
                command.Parameters.Add(new SqlParameter("@mcDeviceId", mcDeviceId) { SqlDbType = SqlDbType.NVarChar, Size = 80 });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    var sb = new StringBuilder();
                    while (await reader.ReadAsync())
                    {
                        sb.Append(reader[0]);
                    }
                    result = sb.ToString();
                }
            });
            return result;
        }

        /// <summary>
        /// Starts a session in one round trip: inputs go in, and the session id, view
        /// configuration, legend and device info come back through output parameters, returned in
        /// that order as the tuple. Output values are read only after ExecuteNonQueryAsync
        /// completes, once SqlClient has filled them in.
        /// </summary>
        public async Task<(int, string, string, string)> NewSession(int viewId, Guid userId, Guid hostId, int? MCId, int vTyp, string? filter, int? profileId)
        {
            var sessionId = 0;
            string? viewConfig = null;
            string? legendInfo = null;
            string? devInfo = null;

            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_NewSession";
                command.Parameters.Add(new SqlParameter("@viewId", viewId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@hostId", hostId) { SqlDbType = SqlDbType.UniqueIdentifier });
                // The session id is later cast straight to int; if the procedure leaves it NULL
                // the value is DBNull and the cast throws InvalidCastException.
                var sessionIdOutput = new SqlParameter("@sessionId", SqlDbType.Int) { Direction = ParameterDirection.Output };
                command.Parameters.Add(sessionIdOutput);
                // String output parameters need a size, and -1 declares nvarchar(max), so long
                // view text comes back whole instead of being cut to a fixed length.
                var viewOutput = new SqlParameter("@view", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(viewOutput);
                command.Parameters.Add(new SqlParameter("@vTypeId", vTyp) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("profileId", profileId) { SqlDbType = SqlDbType.Int });
                // profileId and MCId go in as C# nulls when missing, leaving the procedure
                // defaults in effect, whereas filter below is always sent, as DBNull when absent.
                command.Parameters.Add(new SqlParameter("@mcId", MCId) { SqlDbType = SqlDbType.Int });
                // Both branches add the parameter, so the procedure always receives @filter; a
                // missing filter arrives as SQL NULL and never as an omitted parameter.
                if (filter != null)
                {
                    command.Parameters.Add(new SqlParameter("@filter", filter) { SqlDbType = SqlDbType.NVarChar });
                }
                else
                {
                    command.Parameters.Add(new SqlParameter("@filter", DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
                }
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                var legendOutput = new SqlParameter("@legend", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(legendOutput);
                var devInfoOutput = new SqlParameter("@devInfo", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(devInfoOutput);
                await command.ExecuteNonQueryAsync();
                // The as casts turn a NULL output into a C# null, so the three strings may be null
                // even when the call succeeds.
                legendInfo = legendOutput.Value as string;
                sessionId = (int)sessionIdOutput.Value;
                viewConfig = viewOutput.Value as string;
                devInfo = devInfoOutput.Value as string;
            });
            return (sessionId, viewConfig, legendInfo, devInfo);
        }

        /// <summary>
        /// Sends a device id and a flag list and gets back a summary index and two lists through
        /// output parameters. The index starts at -1 and keeps that value when the procedure
        /// returns NULL for it, so -1 tells the caller no index was produced; the strings are null
        /// in the same situation.
        /// </summary>
        public async Task<(int, string, string)> SaveDeviceFlags(string deviceId, string flagLst)
        {
            int fSumIdxOutput = -1;
            string fLstOutput = null;
            string XDSLstOutput = null;

            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_SaveFlags";
                //inputs
                command.Parameters.Add(new SqlParameter("@mcDeviceId", deviceId) { SqlDbType = SqlDbType.NVarChar, Size = 80 });
                command.Parameters.Add(new SqlParameter("@flagLst", flagLst) { SqlDbType = SqlDbType.NVarChar });

                //output
                var fSumIdxParam = new SqlParameter("@fSumIdx", SqlDbType.Int) { Direction = ParameterDirection.Output };
                command.Parameters.Add(fSumIdxParam);

                var fLstParam = new SqlParameter("@fLst", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(fLstParam);

                var XDSLstParam = new SqlParameter("@XDSLst", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(XDSLstParam);

                await command.ExecuteNonQueryAsync();
                // Unlike NewSession, the integer output is checked for DBNull before the cast, so
                // a NULL index cannot throw here.
                if (fSumIdxParam.Value != DBNull.Value)
                {
                    fSumIdxOutput = (int)fSumIdxParam.Value;
                }
                fLstOutput = fLstParam.Value as string;
                XDSLstOutput = XDSLstParam.Value as string;
            });

            return (fSumIdxOutput, fLstOutput, XDSLstOutput);
        }

        public async Task<(int, string)> StartApiSession(string filter, Guid userId, Guid hostId, bool reqOfflineDevices = false)
        {
            int sessionId = 0;
            string? offlineDevices = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_ApiSession";
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                command.Parameters.Add(new SqlParameter("@filter", filter ?? throw new ArgumentNullException(nameof(filter))) { SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter("@hostId", hostId) { SqlDbType = SqlDbType.UniqueIdentifier });
                command.Parameters.Add(new SqlParameter("@getOffline", reqOfflineDevices) { SqlDbType = SqlDbType.Bit });
                var sessionIdOutput = new SqlParameter("@sessionId", SqlDbType.Int) { Direction = ParameterDirection.Output };
                command.Parameters.Add(sessionIdOutput);
                var offlineDevicesOutput = new SqlParameter("@offline", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(offlineDevicesOutput);
                // The procedure runs through a reader, and SqlClient fills output parameters only
                // after that reader is closed, so Close must come before sessionIdOutput is read;
                // reading earlier would not yet see the values.
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    reader.Close();
                    sessionId = (int)sessionIdOutput.Value;
                    // A NULL or empty offline output is replaced by an object with an empty devLst
                    // array, so the second tuple item is never null or empty.
                    if (string.IsNullOrEmpty(offlineDevicesOutput.Value as string))
                    {
                        offlineDevices = "{ \"devLst\":[]}";
                    }
                    else
                    {
                        offlineDevices = offlineDevicesOutput.Value as string;
                    }
                }
            });
            return (sessionId, offlineDevices);
        }

        /// <summary>
        /// Both lists must be non-null. Like the other single-cell reads it expects at least one
        /// row and returns column 0 as text, or null when that cell is NULL.
        /// </summary>
        public async Task<string> StartApiSessionForTopics(string fldList, string tIdList, Guid userId)
        {
            string? result = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_SearchTopic";
                command.Parameters.Add(new SqlParameter("@fldLst", fldList ?? throw new ArgumentNullException(nameof(fldList))) { SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter("@tIdLst", tIdList ?? throw new ArgumentNullException(nameof(tIdList))) { SqlDbType = SqlDbType.NVarChar });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    result = reader[0] as string;
                }
            });
            return result;
        }

        /// <summary>
        /// Builds a SharedTopicEntity from each row, reading columns by name. Returning the list as
        /// IEnumerable&lt;TopicEntity&gt; relies on interface covariance, which requires
        /// SharedTopicEntity to convert by reference to TopicEntity. The typed getters need exact
        /// column types, TopicId as smallint, dTyp as int and the rest as strings, and any NULL
        /// makes a getter throw. No rows gives an empty list, not null.
        /// </summary>
        public async Task<IEnumerable<SqlParsingConfiguration.TopicEntity>> StartApiSessionForSharedTopics()
        {
            var result = new List<SqlParsingConfiguration.SharedTopicEntity>();
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetSharedTopics";
                using (var reader = await command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        var tId = reader.GetInt16("TopicId");
                        var dataTyp = reader.GetInt32("dTyp");
                        var type = reader.GetString("typ");
                        var sig = reader.GetString("sig");
                        var pid = reader.GetString("pid");
                        var key = reader.GetString("key");
                        result.Add(new SqlParsingConfiguration.SharedTopicEntity(tId, dataTyp, type, sig, pid, key));
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// savedSessionId is sent whatever isSaved is, so the procedure receives all four values
        /// together; one row is expected, and a NULL cell gives null.
        /// </summary>
        public async Task<string> GetDeviceFlags(string deviceId, int offset, int savedSessionId, bool isSaved)
        {
            string? deviceflag = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetFlags";
                command.Parameters.Add(new SqlParameter("@mcDeviceId", deviceId) { SqlDbType = SqlDbType.NVarChar, Size = 80 });
                command.Parameters.Add(new SqlParameter("@offset", offset) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@isSaved", isSaved) { SqlDbType = SqlDbType.Bit });
                command.Parameters.Add(new SqlParameter("@savId", savedSessionId) { SqlDbType = SqlDbType.Int });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    deviceflag = reader[0] as string;
                }
            });
            return deviceflag;
        }

        /// <summary>
        /// A null sessionName is sent as SQL NULL, and other names are declared nvarchar(64). Both
        /// outputs are cast to int without a DBNull check, so the procedure must set them or the
        /// cast throws; the tuple is (saved session id, view id).
        /// </summary>
        public async Task<(int, int)> SaveSession(Guid userId, int sessionId, string sessionName)
        {
            var savedSessionId = 0;
            var viewId = 0;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_SaveSession";
                var outSavedSessionId = new SqlParameter("@savedSessionId", SqlDbType.Int) { Direction = ParameterDirection.Output };
                var outSessionViewId = new SqlParameter("@sessionViewId", SqlDbType.Int) { Direction = ParameterDirection.Output };
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                command.Parameters.Add(new SqlParameter("@sessionId", sessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@sessionName", sessionName ?? (object)DBNull.Value) { SqlDbType = SqlDbType.NVarChar, Size = 64 });
                command.Parameters.Add(outSavedSessionId);
                command.Parameters.Add(outSessionViewId);
                await command.ExecuteNonQueryAsync();
                savedSessionId = (int)outSavedSessionId.Value;
                viewId = (int)outSessionViewId.Value;
            });
            return (savedSessionId, viewId);
        }
        /// <summary>
        /// The list comes back through one nvarchar(max) output parameter rather than a result set;
        /// a NULL output becomes null.
        /// </summary>
        public async Task<string> GetSavedSessionList(Guid userId)
        {
            string? savedList = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetAllSavedSessions";
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                var savedListOutput = new SqlParameter("@savLst", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(savedListOutput);
                await command.ExecuteNonQueryAsync();
                savedList = savedListOutput.Value as string;
            });
            return savedList;
        }
        /// <summary>
        /// skip and take go straight to the procedure, so skip 40 with take 20 asks for the third
        /// page of twenty; sort is text of up to 64 characters. "{}" is kept when the result set is
        /// empty, because HasRows is then false, while a row with a NULL cell yields null instead.
        /// </summary>
        public async Task<string> GetDeviceTable(int sessionId, string sort, int skip, int take)
        {
            var tableData = "{}";
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetDeviceTable";
                command.Parameters.Add(new SqlParameter("@sessionId", sessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@sort", sort) { SqlDbType = SqlDbType.NVarChar, Size = 64 });
                command.Parameters.Add(new SqlParameter("@skip", skip) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@take", take) { SqlDbType = SqlDbType.Int });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    if (reader.HasRows)
                    {
                        tableData = reader[0] as string;
                    }
                }
            });
            return tableData;
        }
        /// <summary>
        /// Ends a single session by id, whereas CloseHostSessions works from a host id.
        /// </summary>
        public async Task CloseSession(int sessionId)
        {
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_CloseSession";
                command.Parameters.Add(new SqlParameter("@sessionId", sessionId) { SqlDbType = SqlDbType.Int });
                await command.ExecuteNonQueryAsync();
            });
        }

        public async Task<(string, string, string)> GetSavedSession(int sessionId)
        {
            string? savedSession = null;
            string? legendInfo = null;
            string? devInfo = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetSavedSession";
                command.Parameters.Add(new SqlParameter("@savId", sessionId) { SqlDbType = SqlDbType.Int });
                var savedSessionOutput = new SqlParameter("@savedSession", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(savedSessionOutput);
                var legendOutput = new SqlParameter("@legend", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(legendOutput);
                var devInfoOutput = new SqlParameter("@devInfo", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(devInfoOutput);
                await command.ExecuteNonQueryAsync();
                savedSession = savedSessionOutput.Value as string;
                legendInfo = legendOutput.Value as string;
                devInfo = devInfoOutput.Value as string;
            });
            return (savedSession, legendInfo, devInfo);
        }

        public async Task<string> GetSavedDeviceDetails(int sessionId, string deviceId)
        {
            string? deviceDetails = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetDeviceData";
                command.Parameters.Add(new SqlParameter("@savedSessionId", sessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@mcDeviceId", deviceId) { SqlDbType = SqlDbType.NVarChar, Size = 85 });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    deviceDetails = reader[0] as string;
                }
            });
            return deviceDetails;
        }
        /// <summary>
        /// Live-session counterpart of GetSavedSessionFlags: the same offset parameter and
        /// single-cell read, keyed by session id instead of saved-session id.
        /// </summary>
        public async Task<string> GetSessionFlags(int sessionId, int offset)
        {
            string? fSumLst = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetSessionFlags";
                command.Parameters.Add(new SqlParameter("@sessionId", sessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@offset", offset) { SqlDbType = SqlDbType.Int });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    fSumLst = reader[0] as string;
                }
            });
            return fSumLst;
        }
        /// <summary>
        /// Same read as GetSessionFlags, keyed by saved-session id; at least one row is expected.
        /// </summary>
        public async Task<string> GetSavedSessionFlags(int savedSessionId, int offset)
        {
            string? fSumLst = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetSavedSessionFlags";
                command.Parameters.Add(new SqlParameter("@savedSessionId", savedSessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@offset", offset) { SqlDbType = SqlDbType.Int });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    fSumLst = reader[0] as string;
                }
            });
            return fSumLst;
        }

        public async Task<string> GetSavedSessionDeviceBulkData(int sessionId)
        {
            string? savedSessionDeviceSnapshots = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetSavedDeviceBulkData";
                command.Parameters.Add(new SqlParameter("@savId", sessionId) { SqlDbType = SqlDbType.Int });
                var outputDeviceBulkData = new SqlParameter("@deviceBulkData", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(outputDeviceBulkData);
                await command.ExecuteNonQueryAsync();
                savedSessionDeviceSnapshots = outputDeviceBulkData.Value as string;
            });
            return savedSessionDeviceSnapshots;
        }

        /// <summary>
        /// mcId is declared smallint here, so it must fit -32768 to 32767, and osId must fit
        /// tinyint; a null mcId is left unsupplied. "{}" survives only an empty result set.
        /// </summary>
        public async Task<string> GetFilterInfo(Guid userId, int osId, int? mcId)
        {
            string? filterInfo = "{}";
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetFilterInfo";
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                command.Parameters.Add(new SqlParameter("@osId", osId) { SqlDbType = SqlDbType.TinyInt });
                command.Parameters.Add(new SqlParameter("@mcId", mcId) { SqlDbType = SqlDbType.SmallInt });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    if (reader.HasRows)
                    {
                        filterInfo = reader[0] as string;
                    }
                }
            });
            return filterInfo;
        }
        /// <summary>
        /// Takes no parameters; as in GetFilterInfo, the "{}" default survives only an empty result
        /// set, and a NULL cell gives null.
        /// </summary>
        public async Task<string> GetDeviceTarget()
        {
            string? filterInfo = "{}";
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetDeviceTargetInfo";
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    if (reader.HasRows)
                    {
                        filterInfo = reader[0] as string;
                    }
                }
            });
            return filterInfo;
        }


        /// <summary>
        /// Scans every row and keeps the last non-NULL first cell, so rows NULL, 7, NULL give 7,
        /// and -1 means no row or only NULLs. HasRows is true for any row the loop has read, so the
        /// DBNull test does the filtering. The cell is unboxed as short, which works only for a
        /// smallint column, and is then widened to int.
        /// </summary>
        public async Task<int> TryGetDeviceLandanixId(string deviceId)
        {
            int landanixId = -1;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetLandanix";
                command.Parameters.Add(new SqlParameter("@McDeviceId", deviceId) { SqlDbType = SqlDbType.VarChar });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                    {
                        if (reader.HasRows && reader[0] != DBNull.Value)
                        {
                            landanixId = (short)reader[0];
                        }
                    }
                }
            });
            return landanixId;
        }

        /// <summary>
        /// Asks the bundle procedure for default data with a fixed bundle type of 11; returns null
        /// when no row comes back or the cell is NULL.
        /// </summary>
        public async Task<string> GetLvDefaultTopicInfo()
        {
            string topicList = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "conf_GetDefaultBundleData";
                command.Parameters.Add(new SqlParameter("@bundleTypeId", 11) { SqlDbType = SqlDbType.Int });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    if (reader.HasRows)
                    {
                        topicList = reader[0] as string;
                    }
                }
            });
            return topicList;
        }

        /// <summary>
        /// Returns column 0 of the first row, or null when there is none; typeId is declared
        /// tinyint and must fit 0 to 255.
        /// </summary>
        public async Task<string> GetBundleList(Guid userId, int typeId)
        {
            string? bundles = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "conf_GetBundlesV2";
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                command.Parameters.Add(new SqlParameter("@profileTypeId", typeId) { SqlDbType = SqlDbType.TinyInt });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync())
                    {
                        bundles = reader[0] as string;
                    }
                }
            });
            return bundles;
        }
        public async Task<string> GetBundleById(Guid userId, int? bId, int typeId)
        {
            string? bundle = null;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "conf_GetBundlesV2";
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                command.Parameters.Add(new SqlParameter("@profileTypeId", typeId) { SqlDbType = SqlDbType.TinyInt });
                command.Parameters.Add(new SqlParameter("@profileId", bId) { SqlDbType = SqlDbType.Int });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    if (await reader.ReadAsync())
                    {
                        bundle = reader[0] as string;
                    }
                }
            });
            return bundle;
        }

        public async Task DeleteBundle(int? bId, int typeId)
        {
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "conf_DeleteBundleV2";
                command.Parameters.Add(new SqlParameter("@bundleId", bId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@bundleTypeId", typeId));
                await command.ExecuteReaderAsync();
            });
        }

        public async Task<object> SetBundle(object shTopicConfig, int typeId)
        {
            var bundleId = 0;
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "conf_SetBundleV2";
                command.Parameters.Add(new SqlParameter("@config", shTopicConfig ?? throw new ArgumentNullException(nameof(shTopicConfig))) { SqlDbType = SqlDbType.NVarChar });
                command.Parameters.Add(new SqlParameter("@bundleTypeId", typeId) { SqlDbType = SqlDbType.TinyInt });
                var profileId = new SqlParameter("@profileId", SqlDbType.Int) { Direction = ParameterDirection.Output };
                command.Parameters.Add(profileId);
                await command.ExecuteNonQueryAsync();
                bundleId = (int)profileId.Value;
            });
            return bundleId;
        }

        /// <summary>
        /// Opens a new connection per call, creates one command on it and awaits the caller's
        /// delegate. The delegate must finish all reading before its task completes, because the
        /// command and connection are disposed right after. Exceptions from opening, from the
        /// delegate or from the query reach the caller after disposal, unwrapped and not retried.
        /// </summary>
        private async Task ExecuteOperationAsync(Func<SqlCommand, Task> query)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                // The connection is opened before the delegate runs, so argument checks inside
                // delegates happen only after an open has already succeeded.
                await conn.OpenAsync();
                // The using declaration disposes the command at the end of the block, before the
                // outer using disposes the connection.
                using var command = conn.CreateCommand();
                await query(command);
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive text "null" is replaced with "{}" before sending, and a
        /// C# null filter makes Equals throw NullReferenceException. "[]" is returned when no row
        /// comes back.
        /// </summary>
        public async Task<string> GetDevicesByFilter(Guid userId, int osId, int? mcId, string filter)
        {
            string deviceInfo = "[]";
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetDevicesByFilter";
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                command.Parameters.Add(new SqlParameter("@osId", osId) { SqlDbType = SqlDbType.TinyInt });
                command.Parameters.Add(new SqlParameter("@mcId", mcId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@filter", filter.Equals("null") ? "{}" : filter) { SqlDbType = SqlDbType.NVarChar });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    if (reader.HasRows)
                    {
                        deviceInfo = reader[0] as string;
                    }
                }
            });
            return deviceInfo;
        }

        /// <summary>
        /// The expression and device id are sent as varchar with no declared size. The result is ""
        /// when no row comes back and null when the cell is NULL.
        /// </summary>
        public async Task<string> GetHoverText(string hoverText, string deviceId)
        {
            var res = "";
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetHoverText";
                command.Parameters.Add(new SqlParameter("@mcDeviceId", deviceId) { SqlDbType = SqlDbType.VarChar });
                command.Parameters.Add(new SqlParameter("@expr", hoverText) { SqlDbType = SqlDbType.VarChar });
                using (var reader = await command.ExecuteReaderAsync())
                {
                    await reader.ReadAsync();
                    if (reader.HasRows)
                    {
                        res = reader[0] as string;
                    }
                }
            });
            return res;
        }

        /// <summary>
        /// The only text command in the class: it selects from a table-valued function, binds the
        /// session id as a parameter and collects column 0 of every row. ToString turns a NULL id
        /// into an empty string, and no rows gives an empty list.
        /// </summary>
        public async Task<IReadOnlyList<string>> GetOfflineDeviceIds(int sessionId)
        {
            var deviceIds = new List<string>();
            await ExecuteOperationAsync(async command =>
            {
                command.CommandType = CommandType.Text;
                command.CommandText = @"SELECT McDeviceId FROM udf_GetOfflineDeviceIds(@sessionId) ";
                command.Parameters.Add(new SqlParameter("@sessionId", sessionId) { SqlDbType = SqlDbType.Int });
                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    deviceIds.Add(reader[0].ToString());
                }
            });
            return deviceIds;
        }
    }
}
