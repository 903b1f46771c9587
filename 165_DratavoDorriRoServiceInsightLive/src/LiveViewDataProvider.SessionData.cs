using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public sealed partial class LiveViewDataProvider : ILiveViewDataProvider
    {
        public async Task<string?> GetSavedSessions(Guid userId)
        {
            string? savedList = null;
            await ExecuteAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetAllSavedSessions";
                command.Parameters.Add(new SqlParameter("@userId", userId) { SqlDbType = SqlDbType.UniqueIdentifier });
                // Size -1 maps the output parameter to nvarchar(max), so a long saved-session list
                // comes back whole.
                var saveListResultParam = new SqlParameter("@savLst", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(saveListResultParam);
                await command.ExecuteNonQueryAsync();
                // A NULL output arrives as DBNull, which the as-cast turns into null for the
                // caller.
                savedList = saveListResultParam.Value as string;
            });

            return savedList;
        }

#if REPEAT_OF_MAIN_FILE // repeats LiveViewDataProvider.cs
        /// <summary>
        /// The sort text is passed as a bound parameter of up to 64 characters, and skip and take
        /// are handed to the procedure unchanged for paging.
        /// </summary>
        public async Task<string?> GetDeviceTable(int sessionId, string sort, int skip, int take)
        {
            string? tableData = null;
            await ExecuteAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetDeviceTable";
                command.Parameters.Add(new SqlParameter(LiveSessionIdParameterName, sessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@sort", sort) { SqlDbType = SqlDbType.NVarChar, Size = 64 });
                command.Parameters.Add(new SqlParameter("@skip", skip) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@take", take) { SqlDbType = SqlDbType.Int });
                var tableDataResult = await command.ExecuteReaderAsync();
                // The reader is disposed inside the callback, before ExecuteAsync returns, so the
                // command is free again once the value is copied out.
                using (tableDataResult)
                {
                    // HasRows is checked next, so an empty result set leaves tableData null
                    // instead of reading column 0 from no row.
                    await tableDataResult.ReadAsync();
                    if (tableDataResult.HasRows)
                        tableData = tableDataResult[0] as string;
                }
            });

            return tableData;
        }
#endif

        public async Task<string?> GetDeviceData(int sessionId, string deviceId)
        {
            string? deviceDetails = null;
            await ExecuteAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetDeviceData";
                command.Parameters.Add(new SqlParameter(SessionIdParameterName, sessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@mcDeviceId", deviceId) { SqlDbType = SqlDbType.NVarChar, Size = 85 });
                var deviceDetailsResult = await command.ExecuteReaderAsync();
                using (deviceDetailsResult)
                {
                    // This reads column 0 without checking for a row, so the procedure is expected
                    // to return at least one row for the device.
                    await deviceDetailsResult.ReadAsync();
                    deviceDetails = deviceDetailsResult[0] as string;
                }
            });

            return deviceDetails;
        }

        public async Task SaveBulkDeviceDataUpdate(int sessionId, string payload)
        {
            await ExecuteAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_SaveBulkDevice_Ins";
                command.Parameters.Add(new SqlParameter(SessionIdParameterName, sessionId) { SqlDbType = SqlDbType.Int });
                // No Size is set, so the length is taken from the payload at execution time.
                command.Parameters.Add(new SqlParameter("@bulkDeviceData", payload) { SqlDbType = SqlDbType.NVarChar });
                await command.ExecuteNonQueryAsync();
            });
        }

        public async Task<int> GetSessionLegendSum(int sessionId, int offset)
        {
            string? fSumLst = null;
            await ExecuteAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetSessionFlags";
                command.Parameters.Add(new SqlParameter(LiveSessionIdParameterName, sessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@offset", offset) { SqlDbType = SqlDbType.Int });
                var flagsResult = await command.ExecuteReaderAsync();
                using (flagsResult)
                {
                    // Only the first column of the first row is read. A NULL value becomes null
                    // through the as-cast and then fails in the parsing below.
                    await flagsResult.ReadAsync();
                    fSumLst = flagsResult[0] as string;
                }
            });

            // The flag list is comma-separated and empty entries are skipped, so "3,,4," sums to
            // 7. A null result fails at the null-forgiving dereference, a non-numeric entry makes
            // Convert.ToInt32 throw, and a total beyond int range makes Sum throw
            // OverflowException.
            return fSumLst!.Split(',').Where(s => !string.IsNullOrEmpty(s)).Select(s => Convert.ToInt32(s)).Sum();
        }

#if REPEAT_OF_MAIN_FILE // repeats LiveViewDataProvider.cs
        public async Task CloseSession(int sessionId)
        {
            await ExecuteAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_CloseSession";
                command.Parameters.Add(new SqlParameter(LiveSessionIdParameterName, sessionId) { SqlDbType = SqlDbType.Int });
                await command.ExecuteNonQueryAsync();
            });
        }
#endif

        public async Task<int> GetSavedSessionLegendSum(int savedSessionId, int offset)
        {
            string? fSumLst = null;
            await ExecuteAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetSavedSessionFlags";
                command.Parameters.Add(new SqlParameter(SavedSessionIdParameterName, savedSessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@offset", offset) { SqlDbType = SqlDbType.Int });
                var flagsResult = await command.ExecuteReaderAsync();
                using (flagsResult)
                {
                    await flagsResult.ReadAsync();
                    fSumLst = flagsResult[0] as string;
                }
            });

            // Same parsing as the live-session sum: "1,2,," gives 3, empty entries are ignored,
            // and null, non-numeric or overflowing input throws.
            return fSumLst!.Split(',').Where(s => !string.IsNullOrEmpty(s)).Select(s => Convert.ToInt32(s)).Sum();
        }

        public async Task<(string? savedSession, string? legendInfo, string? devInfo)> SaveSessionLiveData(int sessionId)
        {
            string? savedSession = null;
            string? legendInfo = null;
            string? devInfo = null;
            await ExecuteAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_GetSavedSession";
                command.Parameters.Add(new SqlParameter("@savId", sessionId) { SqlDbType = SqlDbType.Int });
                // All three outputs are nvarchar(max) and must be added before execution so
                // SqlClient can fill them.
                var savedSessionResult = new SqlParameter("@savedSession", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(savedSessionResult);
                var legendResult = new SqlParameter("@legend", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(legendResult);
                var devInfoResult = new SqlParameter("@devInfo", SqlDbType.NVarChar) { Direction = ParameterDirection.Output, Size = -1 };
                command.Parameters.Add(devInfoResult);
                await command.ExecuteNonQueryAsync();
                savedSession = savedSessionResult.Value as string;
                legendInfo = legendResult.Value as string;
                devInfo = devInfoResult.Value as string;
            });

            return (savedSession, legendInfo, devInfo);
        }

        public async Task ExecuteCommandInSavedSession(int sessionId, string savedSessionDeviceSnapshots)
        {
            await ExecuteAsync(async command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "lv_SaveSessionDeviceSnapshot_Upd";
                command.Parameters.Add(new SqlParameter("@sessionId", sessionId) { SqlDbType = SqlDbType.Int });
                command.Parameters.Add(new SqlParameter("@savedSessionDeviceSnapshots", savedSessionDeviceSnapshots) { SqlDbType = SqlDbType.NVarChar });
                await command.ExecuteNonQueryAsync();
            });
        }
    }
}
