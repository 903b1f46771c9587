/*
 * Stages device, group-path, group-link and instance rows in the Cook database and runs the stored
 * procedures that process them, while reading batch results, schedule hours, active groups and the
 * collected date from the DW database. All writes and the group lookups go through one transaction
 * per database, cached in _transactions by GetOrCreateTransaction, so they see each other's
 * uncommitted rows until Commit or Rollback ends that transaction and closes its connection. The
 * stored-procedure and read methods for DW open their own short-lived connections outside that
 * transaction. Group paths for a collected date must be uploaded before the device-group links,
 * because each link takes its reference id from the mc_GroupPath row for the same date, connection
 * and path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections.Concurrent;
using Microsoft.Data.SqlClient;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.HelpDesk.Service.Contracts.Insight;
using Dratavo.Insight.Core.SqlClient;
using Dratavo.Insight.DeviceAnalysis.Core.Models;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using log4net;
using Newtonsoft.Json;

namespace Dratavo.Insight.DeviceAnalysis.Core.Providers
{
    /// <summary>
    /// Data provider for importing data for batch operations into the database.
    /// </summary>
    public class BatchImportDataProvider : IBatchImportDataProvider
    {
        /// <summary>
        /// One logger is shared by all instances; conversion and lookup failures are written here
        /// before being counted, rethrown or swallowed.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(BatchImportDataProvider));

        private readonly IConfigurationProvider _configurationProvider;
        private readonly BatchImportConfig _config;
        private readonly string _cookDbConnectionString;
        private readonly string _dwDbConnectionString;
        /// <summary>
        /// Holds at most one transaction per database; a finished entry is not removed but is
        /// overwritten the next time GetOrCreateTransaction finds its connection gone or closed.
        /// </summary>
        private readonly ConcurrentDictionary<DeviceAnalysisDb, SqlTransaction> _transactions;
        private const string McDeviceInfo = "[dbo].[mc_DeviceInfo]";
        private const string McDeviceGroup = "[dbo].[mc_DeviceGroup]";
        private const string McDeviceGroups = "[dbo].[mc_GroupPath]";
        private const string McInstance = "[dbo].[mc_Instance]";
        private const string InvalidTableNameMessage = "Invalid table name.";
        /// <summary>
        /// Allow-list checked before each hand-written SQL statement; every check passes one of the
        /// constants above, so it only fails if this array is edited.
        /// </summary>
        private readonly string[] _databaseTables;

        /// <inheritdoc />
        public int BulkUploadBatchSize => _config.BulkCopyBatchSize;

        /// <summary>
        /// constructor initializing the batch import provider with database details
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public BatchImportDataProvider(string dwDbConnectionString, string cookDbConnectionString, IConfigurationProvider configurationProvider)
        {
            // Null is rejected here with ArgumentNullException, while an empty string gets past
            // this line and is rejected below with ArgumentException; a whitespace-only string
            // passes both checks.
            _dwDbConnectionString = dwDbConnectionString ?? throw new ArgumentNullException(nameof(dwDbConnectionString));
            _cookDbConnectionString = cookDbConnectionString ?? throw new ArgumentNullException(nameof(cookDbConnectionString));
            // The provider is stored before its null check on the next lines, but a null still
            // throws before any configuration is read.
            _configurationProvider = configurationProvider;

            if (string.IsNullOrEmpty(dwDbConnectionString))
            {
                throw new ArgumentException("A valid database connection string must be supplied.", nameof(dwDbConnectionString));
            }
            if (string.IsNullOrEmpty(cookDbConnectionString))
            {
                throw new ArgumentException("A valid database connection string must be supplied.", nameof(cookDbConnectionString));
            }

            ArgumentNullException.ThrowIfNull(configurationProvider, nameof(configurationProvider));
            // Settings are read once, so timeouts and batch size stay fixed for the life of this
            // instance.
            _config = configurationProvider.ReadConfiguration<BatchImportConfig>();
            _transactions = new ConcurrentDictionary<DeviceAnalysisDb, SqlTransaction>();
            _databaseTables = new string[] {
                                            McDeviceInfo,
                                            McDeviceGroup,
                                            McDeviceGroups,
                                            McInstance
                                            };
        }

        /// <inheritdoc />
        public void BulkUploadDeviceGroupLinks(IEnumerable<DeviceModel> devices, int mcConnectionId, DateTime collectedDate)
        {
            var errorCount = 0;
            // Grouping by path means one reference-id lookup and one upload per distinct path; for
            // example 5 devices spread over 2 paths give 2 lookups and 2 uploads.
            var devicesByGroupPath = devices.GroupBy(device => device.Path);
            foreach (var devicesInGroupPath in devicesByGroupPath)
            {
                var currentGroupPath = devicesInGroupPath.Key;
                var groupReferenceId = GetGroupReferenceId(mcConnectionId, currentGroupPath, collectedDate);
                // An unresolved path is only logged; its links are still built and uploaded with
                // Guid.Empty as the reference id.
                if (groupReferenceId == Guid.Empty)
                {
                    Log.Error($"Failed to determine Group Reference Id for Group Path {currentGroupPath}");
                }
                var deviceGroupLinks = new List<McDeviceGroupData>();
                // Conversion failures are counted across all paths and do not stop the loop, so
                // the devices that did convert are still uploaded.
                foreach (var device in devicesInGroupPath)
                {
                    try
                    {
                        var dto = new McDeviceGroupData(device, groupReferenceId, collectedDate);
                        deviceGroupLinks.Add(dto);
                    }
                    catch (Exception e)
                    {
                        // A null device is logged as the literal text "null" because it cannot be
                        // serialised into anything useful.
                        var json = device is null ? "null" : JsonConvert.SerializeObject(device);
                        Log.Error($"Failed to create DorriRo DeviceGroupLink. Source data was: {json}", e);
                        errorCount++;
                    }
                }

                // Bulk upload into DB
                var deviceGroupLinksColumnMapping = new Dictionary<string, string>
                {
                    ["CollectedDate"] = nameof(McDeviceGroupData.CollectedDate),
                    ["McDeviceId"] = nameof(McDeviceGroupData.McDeviceId),
                    ["McConnectionId"] = nameof(McDeviceGroupData.McConnectionId),
                    ["ReferenceId"] = nameof(McDeviceGroupData.ReferenceId)
                };
                // Each path gets its own uploader bound to the shared Cook transaction, and Commit
                // is called on it before the next path is read.
                BulkUploadDataTo(deviceGroupLinks, McDeviceGroup, DeviceAnalysisDb.Cook, deviceGroupLinksColumnMapping).Commit();
            }

            if (errorCount > 0)
            {
                // The exception comes only after every path has been uploaded, so it reports
                // failed rows rather than preventing the upload of good ones.
                throw new InvalidCastException($"Failed to create {errorCount} DeviceGroupLinks for import.");
            }
        }

        /// <inheritdoc />
        public void BulkUploadDeviceGroups(IEnumerable<DeviceGroupModel> deviceGroups, McConnectionModel mcConnection, DateTime collectedDate)
        {
            var groupPaths = new List<McGroupPathData>();
            var errorCount = 0;
            // These checks run before iteration, so a null collection or connection throws
            // ArgumentNullException and nothing is uploaded.
            ArgumentNullException.ThrowIfNull(deviceGroups, nameof(deviceGroups));
            ArgumentNullException.ThrowIfNull(mcConnection, nameof(mcConnection));

            foreach (var deviceGroup in deviceGroups)
            {
                try
                {
                    var deviceGroupDto = new McGroupPathData(deviceGroup, mcConnection.Id, collectedDate);
                    groupPaths.Add(deviceGroupDto);
                }
                catch (Exception e)
                {
                    var json = deviceGroup is null ? "null" : JsonConvert.SerializeObject(deviceGroup);
                    Log.Error($"Failed to convert MC DeviceGroup to DorriRo DeviceGroup. MC data was: {json}", e);
                    errorCount++;
                }
            }

            // Unlike the link upload, one failed conversion aborts the whole call before anything
            // is uploaded.
            if (errorCount > 0)
            {
                throw new InvalidCastException($"Failed to convert {errorCount} MobiControl DeviceGroups for import.");
            }

            // Bulk upload into DB
            var deviceGroupColumnMapping = new Dictionary<string, string>
            {
                ["GroupPath"] = nameof(McGroupPathData.GroupPath),
                ["Name"] = nameof(McGroupPathData.Name),
                ["ReferenceId"] = nameof(McGroupPathData.ReferenceId),
                ["CollectedDate"] = nameof(McGroupPathData.CollectedDate),
                ["McConnectionId"] = nameof(McGroupPathData.McConnectionId)
            };
            // Rows go to mc_GroupPath, the table that GetGroupReferenceId and GetDeviceGroups
            // later read.
            BulkUploadDataTo(groupPaths, McDeviceGroups, DeviceAnalysisDb.Cook, deviceGroupColumnMapping).Commit();
        }

        /// <inheritdoc />
        public void BulkUploadDeviceInfo(IEnumerable<DeviceModel> devices)
        {
            var deviceInfoList = new List<McDeviceInfoData>();
            var errorCount = 0;
            foreach (var device in devices)
            {
                try
                {
                    var deviceInfoDataDto = new McDeviceInfoData(device);
                    deviceInfoList.Add(deviceInfoDataDto);
                }
                catch (Exception e)
                {
                    var json = device is null ? "null" : JsonConvert.SerializeObject(device);
                    Log.Error($"Failed to convert MC Device to DorriRo Device. MC data was: {json}", e);
                    errorCount++;
                }
            }

            // As with group paths, any failed conversion prevents the whole upload.
            if (errorCount > 0)
            {
                throw new InvalidCastException($"Failed to convert {errorCount} MobiControl devices for import.");
            }

            // Bulk upload into DB
            var deviceInfoColumnMapping = new Dictionary<string, string>
            {
                ["McDeviceId"] = nameof(McDeviceInfoData.McDeviceId),
                ["McConnectionId"] = nameof(McDeviceInfoData.McConnectionId),
                ["DeviceName"] = nameof(McDeviceInfoData.DeviceName),
                ["IMEI_MEID_ESN"] = nameof(McDeviceInfoData.IMEI_MEID_ESN),
                ["SerialNumber"] = nameof(McDeviceInfoData.SerialNumber),
                ["MACAddress"] = nameof(McDeviceInfoData.MACAddress),
                ["Manufacturer"] = nameof(McDeviceInfoData.Manufacturer),
                ["Model"] = nameof(McDeviceInfoData.Model),
                ["OSVersion"] = nameof(McDeviceInfoData.OSVersion),
                ["CellularCarrier"] = nameof(McDeviceInfoData.CellularCarrier),
                ["TotalMemory"] = nameof(McDeviceInfoData.TotalMemory),
                ["PlatformId"] = nameof(McDeviceInfoData.PlatformId)
            };
            // Device rows go into the shared Cook transaction through the uploader's Commit.
            BulkUploadDataTo(deviceInfoList, McDeviceInfo, DeviceAnalysisDb.Cook, deviceInfoColumnMapping).Commit();
        }

        /// <inheritdoc />
        public void Commit(DeviceAnalysisDb db)
        {
            try
            {
                // Returns quietly when no transaction was started for this database or its
                // connection is already gone or closed, so calling Commit twice is harmless.
                if (!_transactions.TryGetValue(db, out var transaction) || transaction.Connection is null || transaction.Connection.State == ConnectionState.Closed)
                {
                    return;
                }
                var connection = transaction.Connection;
                // Commit comes before Dispose and Close; closing first would roll back the pending
                // work. The cached entry stays in the map, and GetOrCreateTransaction replaces it
                // on the next write.
                try
                {
                    transaction.Commit();
                }
                finally
                {
                    transaction.Dispose();
                    connection.Close();
                    connection.Dispose();
                }
            }
            catch (Exception e)
            {
                // Failures are logged and then thrown again, so callers learn that the commit
                // failed.
                Log.Error($"Error encountered while committing transaction in the {db} database.", e);
                throw;
            }
        }

        /// <inheritdoc />
        public void DeleteAllMcDeviceInfo()
        {
            // The delete joins the shared Cook transaction, so it takes effect only once
            // Commit(DeviceAnalysisDb.Cook) is called and Rollback undoes it.
            var transaction = GetOrCreateTransaction(DeviceAnalysisDb.Cook);
            using var command = transaction.Connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandType = CommandType.Text;
            if (!_databaseTables.Contains(McDeviceInfo))
            {
                throw new InvalidOperationException(InvalidTableNameMessage);
            }
            // Removes every device row for all connections, not just one.
            command.CommandText = "DELETE FROM [dbo].[mc_DeviceInfo]";
            command.ExecuteNonQuery();
        }

        /// <inheritdoc />
        public void DeleteDeviceGroups(DateTime collectedDate)
        {
            var transaction = GetOrCreateTransaction(DeviceAnalysisDb.Cook);

            using var command = transaction.Connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandType = CommandType.Text;
            if (!_databaseTables.Contains(McDeviceGroup))
            {
                throw new InvalidOperationException(InvalidTableNameMessage);
            }
            command.CommandText = "DELETE FROM [dbo].[mc_DeviceGroup] WHERE CollectedDate = @CollectedDate";
            // SqlDbType.Date compares only the date part, so any time of day on collectedDate has
            // no effect on which rows match.
            command.Parameters.Add("CollectedDate", SqlDbType.Date).Value = collectedDate;

            command.ExecuteNonQuery();
        }

        /// <inheritdoc />
        public void DeleteGroupPaths(DateTime collectedDate)
        {
            var transaction = GetOrCreateTransaction(DeviceAnalysisDb.Cook);
            using var command = transaction.Connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandType = CommandType.Text;
            if (!_databaseTables.Contains(McDeviceGroups))
            {
                throw new InvalidOperationException(InvalidTableNameMessage);
            }
            // Removes the mc_GroupPath rows for the collected date; because it runs inside the open
            // transaction, Rollback on Cook can still undo it.
            command.CommandText = "DELETE FROM [dbo].[mc_GroupPath] WHERE CollectedDate = @CollectedDate";
            command.Parameters.Add("CollectedDate", SqlDbType.Date).Value = collectedDate;
            command.ExecuteNonQuery();
        }
        /// <inheritdoc />
        public void ExecuteBatchCookAll()
        {
            // Uses its own connection, outside the shared transaction, so any rows staged in the
            // Cook transaction must be committed first.
            using var connection = new SqlConnection(_cookDbConnectionString);
            connection.Open();

            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "[dbo].[batch_CookAll]";
            // Uses the long processing timeout from configuration, six hours by default, rather
            // than the default command timeout.
            command.CommandTimeout = _config.DataProcessingTimeoutSeconds;

            using var reader = command.ExecuteReader();
            // Success is signalled by an empty result; any returned row is treated as an error
            // report.
            if (reader.Read())
            {
                throw new InvalidOperationException("Unexpected error encountered in batch_CookAll. See landanix_batch_error_log for details.");
            }
        }

        /// <inheritdoc />
        public void ExecuteSyncMc()
        {
            using var connection = new SqlConnection(_dwDbConnectionString);
            connection.Open();

            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            // The same row-means-failure rule applies, but this procedure runs against the DW
            // database.
            command.CommandText = "[dbo].[xds_SyncMc]";
            command.CommandTimeout = _config.DataProcessingTimeoutSeconds;

            using var reader = command.ExecuteReader();
            if (reader.Read())
            {
                throw new InvalidOperationException("Unexpected error encountered in xds_SyncMc. See landanix_batch_error_log for details.");
            }
        }

        /// <inheritdoc />
        public BatchImportJobResultModel GetBatchResult()
        {
            // Returned with its defaults if the query fails, so a caller cannot tell a failed read
            // from a batch that has no results yet.
            var batchImportResult = new BatchImportJobResultModel();

            try
            {
                using var connection = new SqlConnection(_dwDbConnectionString);
                connection.Open();

                using var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "[dbo].[xds_GetBatchResult]";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 0 holds the process id and column 2 holds its end time; other ids
                        // are ignored, and if one id appears twice the later row wins.
                        var processId = reader.GetInt32(0);
                        if (processId == 1) // process_id = 1: batch_CookAll
                        {
                            batchImportResult.BatchCookAllEndTime = reader.GetDateTime(2);
                        }

                        if (processId == 2) // process_id = 2: xds_RefreshMcEx
                        {
                            batchImportResult.BatchRefreshMcExEndTime = reader.GetDateTime(2);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed here, unlike GetActiveGroupIds and
                // GetBatchStartHours, which let database exceptions reach the caller.
                Log.Error("Failed to retrieve batch result from the database.", e);
            }

            return batchImportResult;
        }

        /// <inheritdoc />
        public IEnumerable<Guid> GetActiveGroupIds()
        {
            var result = new List<Guid>();

            using var connection = new SqlConnection(_dwDbConnectionString);
            connection.Open();

            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "[dbo].[conf_GetActiveGroups]";

            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                // GetGuid throws on a NULL value, so a NULL group id in the result aborts the
                // whole read.
                result.Add(reader.GetGuid(0));
            }

            return result;
        }

        /// <inheritdoc />
        public DateTime GetBatchCollectedDate()
        {
            // The local server date is the fallback when the database query fails or returns no
            // row.
            var collectedDate = DateTime.Today;

            try
            {
                using var dwConnection = new SqlConnection(_dwDbConnectionString);
                dwConnection.Open();

                using var command = dwConnection.CreateCommand();
                command.CommandType = CommandType.Text;
                // Adds an offset in minutes to the UTC time and casts the result to a date. The
                // offset comes from the DwTimeZoneOffset extended property if it exists, otherwise
                // from the SQL server's own local-minus-UTC difference. For example, an offset of
                // 120 at 23:30 UTC gives 01:30, so the collected date is the following day.
                command.CommandText = "select cast (dateadd (minute, isnull ((select top 1 cast (value as smallint) " +
                                         "from sys.fn_listextendedproperty (N'DwTimeZoneOffset', default, default, default, default, default, default)), " +
                                              "datediff (minute, getutcdate (), getdate ())), getutcdate ()) as date) CollectedDate";
                using var reader = command.ExecuteReader();

                if (reader.Read())
                {
                    collectedDate = reader.GetDateTime(0);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to retrieve CollectedDate from the database. Using DateTime.Today instead.", e);
            }

            return collectedDate;
        }

        /// <inheritdoc />
        public int[] GetBatchStartHours()
        {
            var result = new List<int>();

            using var connection = new SqlConnection(_dwDbConnectionString);
            connection.Open();

            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "[dbo].[conf_GetBatchHours]";

            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                // Values are passed through as stored, with no check that they fall within 0 to 23
                // and no sorting or removal of duplicates.
                result.Add(reader.GetInt32(0));
            }

            return result.ToArray();
        }

        /// <inheritdoc />
        public IEnumerable<McGroupPathData> GetDeviceGroups()
        {
            var deviceGroups = new List<McGroupPathData>();

            var transaction = GetOrCreateTransaction(DeviceAnalysisDb.Cook);
            using var command = transaction.Connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandType = CommandType.Text;
            // For each ReferenceId, keeps only the row with the latest CollectedDate. Because the
            // query runs in the shared transaction, it also sees uploads that have not been
            // committed yet.
            command.CommandText = "select CollectedDate,ReferenceId,GroupPath,Name,McConnectionId from(select CollectedDate, ReferenceId, GroupPath, Name, McConnectionId, row_number() over(partition by ReferenceId order by CollectedDate desc) pos from dbo.mc_GroupPath) t where pos = 1";

            using var reader = command.ExecuteReader();

            while (reader.Read())
            {
                var deviceGroup = new McGroupPathData
                {
                    CollectedDate = reader.GetDateTime(0),
                    ReferenceId = reader.GetGuid(1),
                    GroupPath = reader.GetString(2),
                    Name = reader.GetString(3),
                    McConnectionId = reader.GetByte(4)
                };
                deviceGroups.Add(deviceGroup);
            }

            return deviceGroups;
        }

        /// <inheritdoc />
        public void InsertOrUpdateMcInstance(McConnectionModel mcConnection)
        {
            ArgumentNullException.ThrowIfNull(mcConnection, nameof(mcConnection));

            var transaction = GetOrCreateTransaction(DeviceAnalysisDb.Cook);
            int rows;

            using (var command = transaction.Connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandType = CommandType.Text;
                if (!_databaseTables.Contains(McInstance))
                {
                    throw new InvalidOperationException(InvalidTableNameMessage);
                }
                // An update-then-insert upsert: rename the row for this connection first, and
                // insert only when no row matched.
                command.CommandText = "UPDATE [dbo].[mc_Instance] SET McInstanceName = @McInstanceName WHERE McConnectionId = @McConnectionId";
                command.Parameters.Add("McInstanceName", SqlDbType.NVarChar).Value = mcConnection.ConnectionName;
                command.Parameters.Add("McConnectionId", SqlDbType.TinyInt).Value = mcConnection.Id;
                rows = command.ExecuteNonQuery();
            }

            // A non-zero count means the row already existed and has been renamed, so no insert is
            // needed.
            if (rows != 0)
            {
                return;
            }

            using (var command = transaction.Connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandType = CommandType.Text;
                if (!_databaseTables.Contains(McInstance))
                {
                    throw new InvalidOperationException(InvalidTableNameMessage);
                }
                // The insert has no column list, so it depends on mc_Instance having
                // McConnectionId first and McInstanceName second. Both steps share one
                // transaction, so a rollback undoes either outcome.
                command.CommandText = "INSERT INTO [dbo].[mc_Instance] VALUES (@McConnectionId, @McInstanceName)";
                command.Parameters.Add("McConnectionId", SqlDbType.TinyInt).Value = mcConnection.Id;
                command.Parameters.Add("McInstanceName", SqlDbType.NVarChar).Value = mcConnection.ConnectionName;
                command.ExecuteNonQuery();
            }
        }

        /// <inheritdoc />
        public void Rollback(DeviceAnalysisDb db)
        {
            try
            {
                // Mirrors Commit: returns quietly when there is nothing open, and otherwise rolls
                // back, disposes the transaction and closes its connection.
                if (!_transactions.TryGetValue(db, out var transaction) || transaction.Connection is null || transaction.Connection.State == ConnectionState.Closed)
                {
                    return;
                }
                var connection = transaction.Connection;
                transaction.Rollback();
                transaction.Dispose();
                connection.Close();
                connection.Dispose();
            }
            catch (Exception e)
            {
                // Rollback errors are only logged, so a failed rollback does not hide the
                // exception that led to it.
                Log.Error($"Error encountered while rolling back transaction in the {db} database.", e);
            }
        }

        /// <summary>
        /// Only configures an uploader bound to the shared transaction and its connection; callers
        /// trigger the copy by calling Commit on what is returned.
        /// </summary>
        private SqlBulkUploader<T> BulkUploadDataTo<T>(IList<T> internalStore, string tableName, DeviceAnalysisDb db, Dictionary<string, string> columnMapping)
        {
            var transaction = GetOrCreateTransaction(db);
            var uploader = new SqlBulkUploader<T>
            {
                BulkCopyTimeoutSeconds = _config.BulkCopyTimeoutSeconds,
                InternalStore = internalStore,
                TableName = tableName,
                CommitBatchSize = BulkUploadBatchSize,
                Connection = transaction.Connection,
                Transaction = transaction,
                ColumnMapping = columnMapping
            };

            return uploader;
        }

        /// <summary>
        /// Returns Guid.Empty when no row matches; if several rows match, only the first one read
        /// is used.
        /// </summary>
        private Guid GetGroupReferenceId(int mcConnectionId, string groupPath, DateTime collectedDate)
        {
            var result = Guid.Empty;
            var transaction = GetOrCreateTransaction(DeviceAnalysisDb.Cook);
            using var command = transaction.Connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandType = CommandType.Text;
            if (!_databaseTables.Contains(McDeviceGroups))
            {
                throw new InvalidOperationException(InvalidTableNameMessage);
            }
            command.CommandText = "SELECT ReferenceId FROM [dbo].[mc_GroupPath] WHERE CollectedDate = @CollectedDate AND McConnectionId = @McConnectionId AND GroupPath = @GroupPath";
            command.Parameters.Add("CollectedDate", SqlDbType.Date).Value = collectedDate;
            command.Parameters.Add("McConnectionId", SqlDbType.TinyInt).Value = mcConnectionId;
            // The NVarChar parameter has no explicit size, so its size is taken from the path
            // value itself.
            command.Parameters.Add("GroupPath", SqlDbType.NVarChar).Value = groupPath;

            using var reader = command.ExecuteReader();
            if (reader.Read())
            {
                result = reader.GetGuid(0);
            }

            return result;
        }

        private SqlTransaction GetOrCreateTransaction(DeviceAnalysisDb db)
        {
            // Rejects integers cast to DeviceAnalysisDb that are not declared members, before any
            // connection is opened.
            if (!Enum.IsDefined(typeof(DeviceAnalysisDb), db))
            {
                throw new ArgumentException("Invalid device analysis database specified.", nameof(db));
            }

            if (_transactions.TryGetValue(db, out var transaction))
            {
                // An entry is reused only while its connection is still open. After Commit or
                // Rollback the connection is gone or closed, so a fresh transaction is started
                // below.
                if (transaction is not null && transaction.Connection is not null && transaction.Connection.State != ConnectionState.Closed)
                {
                    return transaction;
                }
            }

            // Any defined value other than Cook selects the DW connection string.
            var connectionString = db == DeviceAnalysisDb.Cook ? _cookDbConnectionString : _dwDbConnectionString;

            var connection = new SqlConnection(connectionString);
            connection.Open();
            transaction = connection.BeginTransaction();
            // The indexer overwrites the finished entry; its connection was already closed by
            // Commit or Rollback.
            _transactions[db] = transaction;

            return transaction;
        }
    }
}
