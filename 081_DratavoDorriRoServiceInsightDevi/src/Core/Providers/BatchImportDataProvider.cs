/*
 * Stages device, group path and device-group link data in the Cook database through bulk uploads
 * and parameterised commands, and runs and inspects batch stored procedures on the DW database.
 * Writes and reads against a database share one open transaction, which GetTransaction creates on
 * first use and keeps in _transactions. Deletes, uploads and lookups in one run therefore see each
 * other's uncommitted rows; Commit makes them permanent and Rollback discards them. Conversion
 * errors are logged with the source serialized to JSON and reported as an InvalidCastException
 * carrying the failure count. The stored-procedure and date or hour lookups each open their own
 * short-lived connection instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.Core.SqlClient;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers
{
    public class BatchImportDataProvider : IBatchImportDataProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BatchImportDataProvider));

        private readonly IConfigurationProvider _configurationProvider;
        /// <summary>
        /// Read once in the constructor; supplies the bulk-copy timeout and batch size, and the
        /// command timeout for the long-running stored procedures.
        /// </summary>
        private readonly BatchImportConfig _configuration;
        /// <summary>
        /// Used by GetTransaction for DeviceAnalysisDb.Cook and by ExecuteBatchCookAll.
        /// </summary>
        private readonly string _cookDbConnectionString;
        /// <summary>
        /// Used by the DW stored-procedure and query methods, and by GetTransaction for any
        /// database value other than Cook.
        /// </summary>
        private readonly string _dwDbConnectionString;

        private const string MC_DEVICE_INFO_TABLE = "[dbo].[mc_DeviceInfo]";
        private const string DEVICE_GROUP_TABLE = "[dbo].[mc_DeviceGroup]";
        private const string MC_GROUP_PATH_TABLE = "[dbo].[mc_GroupPath]";
        private const string MC_INSTANCE_TABLE = "[dbo].[mc_Instance]";
        private const string INVALID_TABLE = "Invalid table name.";
        /// <summary>
        /// Holds the four table constants; each raw-SQL method checks its table against this list
        /// before setting the command text and throws InvalidOperationException with INVALID_TABLE
        /// if it is absent.
        /// </summary>
        private readonly string[] _validTableNames;

        /// <summary>
        /// Holds one transaction per database. An entry is reused while its connection is open and
        /// is replaced by GetTransaction once Commit or Rollback has closed that connection.
        /// </summary>
        private readonly ConcurrentDictionary<DeviceAnalysisDb, SqlTransaction> _transactions;

        /// <summary>
        /// Rows per bulk-copy batch, taken from BulkCopyBatchSize (default 1000).
        /// </summary>
        public int BulkUploadBatchSize => _configuration.BulkCopyBatchSize;

        /// <summary>
        /// Rejects null connection strings with ArgumentNullException and empty ones with
        /// ArgumentException, and requires a non-null configuration provider. It reads
        /// BatchImportConfig once from the provider; no database connection is opened here.
        /// </summary>
        public BatchImportDataProvider(string dwDbConnectionString, string cookDbConnectionString, IConfigurationProvider configurationProvider)
        {
            _dwDbConnectionString = dwDbConnectionString ?? throw new ArgumentNullException(nameof(dwDbConnectionString));
            _cookDbConnectionString = cookDbConnectionString ?? throw new ArgumentNullException(nameof(cookDbConnectionString));

            _configurationProvider = configurationProvider;

            if (string.IsNullOrEmpty(dwDbConnectionString))
            {
                throw new ArgumentException(@"A valid database connection string must be supplied.", nameof(dwDbConnectionString));
            }

            if (string.IsNullOrEmpty(cookDbConnectionString))
            {
                throw new ArgumentException(@"A valid database connection string must be supplied.", nameof(cookDbConnectionString));
            }

            ArgumentNullException.ThrowIfNull(configurationProvider);

            _configuration = configurationProvider.ReadConfiguration<BatchImportConfig>();
            _transactions = new ConcurrentDictionary<DeviceAnalysisDb, SqlTransaction>();

            _validTableNames = new[] { MC_DEVICE_INFO_TABLE, DEVICE_GROUP_TABLE, MC_GROUP_PATH_TABLE, MC_INSTANCE_TABLE };
        }

        /// <summary>
        /// Uploads device-to-group links one group path at a time into mc_DeviceGroup through the
        /// Cook transaction. Conversion failures are counted across all groups and thrown only at
        /// the end, so every group's upload is issued before the exception is raised.
        /// </summary>
        public void BulkUploadDeviceGroupLinks(IEnumerable<DeviceModel> devices, int mcConnectionId, DateTime collectedDate)
        {
            var failedDeviceCount = 0;
            // Grouping by Path gives one ReferenceId lookup and one bulk upload per distinct path,
            // rather than per device.
            foreach (var deviceGroup in devices.GroupBy(device => device.Path))
            {
                var groupPath = deviceGroup.Key;

                // Reads mc_GroupPath for this date through the same Cook transaction, so group
                // paths uploaded earlier in the run by BulkUploadDeviceGroups are found even
                // before they are committed.
                var groupRefId = GetGroupReferenceId(mcConnectionId, groupPath, collectedDate);
                // An unresolved path is only logged: that group's links are still built and
                // uploaded with the empty Guid as their reference.
                if (groupRefId == Guid.Empty)
                {
                    Log.Error($"Failed to determine Group Reference Id for Group Path {groupPath}");
                }

                var dorriroDeviceGroups = new List<McDeviceGroupData>();
                foreach (var device in deviceGroup)
                {
                    // A device whose conversion throws is logged with its JSON and skipped; the
                    // rest of its group is still uploaded.
                    try
                    {
                        var dorriroDeviceGroup = new McDeviceGroupData(device, groupRefId, collectedDate);
                        dorriroDeviceGroups.Add(dorriroDeviceGroup);
                    }
                    catch (Exception ex)
                    {
                        var sourceData = device == null
                            ? "null"
                            : JsonConvert.SerializeObject(device);
                        Log.Error($"Failed to create DorriRo DeviceGroupLink. Source data was: {sourceData}", ex);

                        failedDeviceCount++;
                    }
                }

                // Each source property maps to a destination column of the same name.
                var columnMappings = new Dictionary<string, string>
                {
                    { "CollectedDate", "CollectedDate" },
                    { "McDeviceId", "McDeviceId" },
                    { "McConnectionId", "McConnectionId" },
                    { "ReferenceId", "ReferenceId" }
                };

                // Each group path gets its own uploader and Commit call, all bound to the cached
                // Cook transaction.
                CreateBulkUploader(dorriroDeviceGroups, DEVICE_GROUP_TABLE, DeviceAnalysisDb.Cook, columnMappings)
                    .Commit();
            }

            // For example, if 2 of 10 devices fail, links for the other 8 are uploaded, and the
            // method then throws a message reporting 2 failures.
            if (failedDeviceCount > 0)
            {
                throw new InvalidCastException($"Failed to create {failedDeviceCount} DeviceGroupLinks for import.");
            }
        }

        /// <summary>
        /// Converts every device group to McGroupPathData stamped with the connection id and
        /// collected date, then bulk-copies the set into mc_GroupPath. Unlike the link upload, this
        /// is all-or-nothing: if any conversion fails, nothing is uploaded and an
        /// InvalidCastException reports how many failed.
        /// </summary>
        public void BulkUploadDeviceGroups(IEnumerable<DeviceGroupModel> deviceGroups, McConnectionModel mcConnection, DateTime collectedDate)
        {
            var dorriroDeviceGroups = new List<McGroupPathData>();
            var failedDeviceGroupCount = 0;

            ArgumentNullException.ThrowIfNull(deviceGroups);
            ArgumentNullException.ThrowIfNull(mcConnection);

            foreach (var dg in deviceGroups)
            {
                try
                {
                    var dorriroDeviceGroup = new McGroupPathData(dg, mcConnection.Id, collectedDate);
                    dorriroDeviceGroups.Add(dorriroDeviceGroup);
                }
                catch (Exception ex)
                {
                    var sourceData = dg == null
                        ? "null"
                        : JsonConvert.SerializeObject(dg);
                    Log.Error($"Failed to convert MC DeviceGroup to DorriRo DeviceGroup. MC data was: {sourceData}", ex);

                    failedDeviceGroupCount++;
                }
            }

            if (failedDeviceGroupCount > 0)
            {
                throw new InvalidCastException($"Failed to convert {failedDeviceGroupCount} MobiControl DeviceGroups for import.");
            }

            var columnMappings = new Dictionary<string, string>
            {
                { "GroupPath", "GroupPath" },
                { "Name", "Name" },
                { "ReferenceId", "ReferenceId" },
                { "CollectedDate", "CollectedDate" },
                { "McConnectionId", "McConnectionId" }
            };

            CreateBulkUploader(dorriroDeviceGroups, MC_GROUP_PATH_TABLE, DeviceAnalysisDb.Cook, columnMappings)
                .Commit();
        }

        /// <summary>
        /// Converts every device and bulk-copies the whole set into mc_DeviceInfo in the Cook
        /// transaction. As with device groups, a single failed conversion stops the method before
        /// anything is sent.
        /// </summary>
        public void BulkUploadDeviceInfo(IEnumerable<DeviceModel> devices)
        {
            var dorriroDevices = new List<McDeviceInfoData>();
            var failedDeviceCount = 0;

            foreach (var device in devices)
            {
                try
                {
                    var dorriroDevice = new McDeviceInfoData(device);
                    dorriroDevices.Add(dorriroDevice);
                }
                catch (Exception ex)
                {
                    var sourceData = device == null
                        ? "null"
                        : JsonConvert.SerializeObject(device);
                    Log.Error($"Failed to convert MC Device to DorriRo Device. MC data was: {sourceData}", ex);

                    failedDeviceCount++;
                }
            }

            if (failedDeviceCount > 0)
            {
                throw new InvalidCastException($"Failed to convert {failedDeviceCount} MobiControl devices for import.");
            }

            // Twelve columns, each mapped to the table column of the same name.
            var columnMappings = new Dictionary<string, string>
            {
                { "McDeviceId", "McDeviceId" },
                { "McConnectionId", "McConnectionId" },
                { "DeviceName", "DeviceName" },
                { "IMEI_MEID_ESN", "IMEI_MEID_ESN" },
                { "SerialNumber", "SerialNumber" },
                { "MACAddress", "MACAddress" },
                { "Manufacturer", "Manufacturer" },
                { "Model", "Model" },
                { "OSVersion", "OSVersion" },
                { "CellularCarrier", "CellularCarrier" },
                { "TotalMemory", "TotalMemory" },
                { "PlatformId", "PlatformId" },
            };

            CreateBulkUploader(dorriroDevices, MC_DEVICE_INFO_TABLE, DeviceAnalysisDb.Cook, columnMappings)
                .Commit();
        }

        /// <summary>
        /// Commits the open transaction for the database and then closes its connection, so the
        /// next GetTransaction opens a new one. If there is no open transaction it does nothing,
        /// and errors are logged and then thrown again.
        /// </summary>
        public void Commit(DeviceAnalysisDb db)
        {
            // All is handled by committing each database that has an entry in _transactions, one
            // after another. An exception from one database stops the loop, so later databases are
            // left uncommitted.
            if (db == DeviceAnalysisDb.All)
            {
                foreach (var key in _transactions.Keys)
                {
                    Commit(key);
                }

                return;
            }

            try
            {
                // Skips a database with no entry, or one whose connection is missing or already
                // closed, which is the state an earlier Commit or Rollback leaves behind.
                if (!_transactions.TryGetValue(db, out var transaction) || transaction.Connection == null || transaction.Connection.State == ConnectionState.Closed)
                {
                    return;
                }

                // The connection is captured first because a committed or disposed SqlTransaction
                // no longer exposes its connection.
                var connection = transaction.Connection;

                try
                {
                    transaction.Commit();
                }
                finally
                {
                    // Runs even when the commit throws, so the connection is still released; the
                    // exception then reaches the outer catch to be logged and rethrown.
                    transaction.Dispose();

                    connection.Close();
                    connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error encountered while committing transaction in the {db} database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Empties mc_DeviceInfo inside the Cook transaction. The delete becomes permanent only
        /// with Commit and is undone by Rollback, so a following BulkUploadDeviceInfo in the same
        /// transaction replaces the table contents as one unit.
        /// </summary>
        public void DeleteAllMcDeviceInfo()
        {
            var sqlTransaction = GetTransaction(DeviceAnalysisDb.Cook);

            using var mcDeviceInfoDeleteCmd = sqlTransaction.Connection!.CreateCommand();
            mcDeviceInfoDeleteCmd.Transaction = sqlTransaction;
            mcDeviceInfoDeleteCmd.CommandType = CommandType.Text;
            if (!_validTableNames.Contains(MC_DEVICE_INFO_TABLE))
            {
                throw new InvalidOperationException(INVALID_TABLE);
            }

            mcDeviceInfoDeleteCmd.CommandText = @"DELETE FROM [dbo].[mc_DeviceInfo]";
            mcDeviceInfoDeleteCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes the mc_DeviceGroup links for one collected date in the Cook transaction. The
        /// Date parameter type drops the time part, so a value at any time of day matches that
        /// whole date.
        /// </summary>
        public void DeleteDeviceGroups(DateTime collectedDate)
        {
            var sqlTransaction = GetTransaction(DeviceAnalysisDb.Cook);

            using var mcDeviceGroupDeleteCmd = sqlTransaction.Connection!.CreateCommand();
            mcDeviceGroupDeleteCmd.Transaction = sqlTransaction;
            mcDeviceGroupDeleteCmd.CommandType = CommandType.Text;
            if (!_validTableNames.Contains(DEVICE_GROUP_TABLE))
            {
                throw new InvalidOperationException(INVALID_TABLE);
            }

            mcDeviceGroupDeleteCmd.CommandText = @"DELETE FROM [dbo].[mc_DeviceGroup] WHERE CollectedDate = @CollectedDate";
            mcDeviceGroupDeleteCmd.Parameters.Add("CollectedDate", SqlDbType.Date).Value = collectedDate;

            mcDeviceGroupDeleteCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes only the group paths whose CollectedDate matches the date part of the given
        /// value.
        /// </summary>
        public void DeleteGroupPaths(DateTime collectedDate)
        {
            // Runs in the shared Cook transaction, so GetGroupReferenceId stops finding the
            // deleted paths for that date until new ones are uploaded.
            var sqlTransaction = GetTransaction(DeviceAnalysisDb.Cook);

            using var deleteCommand = sqlTransaction.Connection!.CreateCommand();
            deleteCommand.Transaction = sqlTransaction;
            deleteCommand.CommandType = CommandType.Text;

            if (!_validTableNames.Contains(MC_GROUP_PATH_TABLE))
            {
                throw new InvalidOperationException(INVALID_TABLE);
            }

            deleteCommand.CommandText = @"DELETE FROM [dbo].[mc_GroupPath] WHERE CollectedDate = @CollectedDate";
            deleteCommand.Parameters.Add("CollectedDate", SqlDbType.Date).Value = collectedDate;
            deleteCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs batch_CookAll on its own Cook connection, outside the cached transaction, with the
        /// processing timeout (default 21600 seconds). The procedure is expected to return no rows:
        /// any row it returns is treated as failure and raised as InvalidOperationException, with
        /// the details left in the error log table named in the message.
        /// </summary>
        public void ExecuteBatchCookAll()
        {
            using var sqlConnection = new SqlConnection(_cookDbConnectionString);
            sqlConnection.Open();

            using var sqlCommand = sqlConnection.CreateCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandText = "[dbo].[batch_CookAll]";
            sqlCommand.CommandTimeout = _configuration.DataProcessingTimeoutSeconds;

            using var sqlReader = sqlCommand.ExecuteReader();
            if (sqlReader.Read())
            {
                throw new InvalidOperationException($"Unexpected error encountered in batch_CookAll. See landanix_batch_error_log for details.");
            }
        }

        /// <summary>
        /// Follows the same pattern as ExecuteBatchCookAll against the DW database: xds_SyncMc runs
        /// under the processing timeout, and any returned row counts as failure.
        /// </summary>
        public void ExecuteSyncMc()
        {
            using var sqlConnection = new SqlConnection(_dwDbConnectionString);
            sqlConnection.Open();

            using var sqlCommand = sqlConnection.CreateCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandText = "[dbo].[xds_SyncMc]";
            sqlCommand.CommandTimeout = _configuration.DataProcessingTimeoutSeconds;

            using var sqlReader = sqlCommand.ExecuteReader();
            if (sqlReader.Read())
            {
                throw new InvalidOperationException($"Unexpected error encountered in xds_SyncMc. See landanix_batch_error_log for details.");
            }
        }

        /// <summary>
        /// Reads xds_GetBatchResult rows, where column 0 selects which end time column 2 fills: 1
        /// sets BatchCookAllEndTime and 2 sets BatchRefreshMcExEndTime. Other codes are ignored,
        /// and a later row with the same code overwrites an earlier one. Failures are only logged,
        /// so callers get whatever was filled before the error, possibly an empty result.
        /// </summary>
        public BatchImportJobResultModel GetBatchResult()
        {
            var result = new BatchImportJobResultModel();

            try
            {
                using var sqlConnection = new SqlConnection(_dwDbConnectionString);
                sqlConnection.Open();

                using var sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.CommandText = "[dbo].[xds_GetBatchResult]";

                using var sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    if (sqlReader.GetInt32(0) == 1) result.BatchCookAllEndTime = sqlReader.GetDateTime(2);
                    if (sqlReader.GetInt32(0) == 2) result.BatchRefreshMcExEndTime = sqlReader.GetDateTime(2);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to retrieve batch result from the database.", ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the Guid in column 0 of each conf_GetActiveGroups row, in read order; database
        /// errors propagate to the caller.
        /// </summary>
        public IEnumerable<Guid> GetActiveGroupIds()
        {
            var groupIds = new List<Guid>();

            using var sqlConnection = new SqlConnection(_dwDbConnectionString);
            sqlConnection.Open();

            using var sqlCommand = sqlConnection.CreateCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandText = "[dbo].[conf_GetActiveGroups]";

            using var sqlReader = sqlCommand.ExecuteReader();
            while (sqlReader.Read())
            {
                groupIds.Add(sqlReader.GetGuid(0));
            }
            return groupIds;
        }

        /// <summary>
        /// Works out the batch date in the DW time zone. If the query throws or returns no row, it
        /// falls back to the local DateTime.Today.
        /// </summary>
        public DateTime GetBatchCollectedDate()
        {
            var collectedDate = DateTime.Today;
            try
            {
                using var sqlConnection = new SqlConnection(_dwDbConnectionString);
                sqlConnection.Open();

                using var sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.CommandType = CommandType.Text;
                // The offset in minutes comes from the DwTimeZoneOffset extended property when
                // set, otherwise from the server's local-minus-UTC difference; it is added to UTC
                // now and the result is cast to a date. For example, an offset of -300 at 02:00
                // UTC gives 21:00 on the previous day, so that day's date is returned.
                sqlCommand.CommandText = @"select cast (dateadd (minute, isnull ((select top 1 cast (value as smallint) from sys.fn_listextendedproperty (N'DwTimeZoneOffset', default, default, default, default, default, default)), datediff (minute, getutcdate (), getdate ())), getutcdate ()) as date) CollectedDate";
                using var sqlReader = sqlCommand.ExecuteReader();

                if (sqlReader.Read())
                {
                    collectedDate = sqlReader.GetDateTime(0);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to retrieve CollectedDate from the database. Using DateTime.Today instead.", ex);
            }

            return collectedDate;
        }

        /// <summary>
        /// Returns the int in column 0 of each conf_GetBatchHours row as an array, which is empty
        /// when the procedure returns no rows.
        /// </summary>
        public int[] GetBatchStartHours()
        {
            var startHours = new List<int>();

            using var sqlConnection = new SqlConnection(_dwDbConnectionString);
            sqlConnection.Open();

            using var sqlCommand = sqlConnection.CreateCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandText = "[dbo].[conf_GetBatchHours]";

            using var sqlReader = sqlCommand.ExecuteReader();
            while (sqlReader.Read())
            {
                startHours.Add(sqlReader.GetInt32(0));
            }

            return startHours.ToArray();
        }

        /// <summary>
        /// Returns the newest mc_GroupPath row for each ReferenceId across all dates and
        /// connections. The read goes through the Cook transaction, so uncommitted uploads in the
        /// same run are included.
        /// </summary>
        public IEnumerable<McGroupPathData> GetDeviceGroups()
        {
            var ret = new List<McGroupPathData>();
            var sqlTransaction = GetTransaction(DeviceAnalysisDb.Cook);

            using var selectCommand = sqlTransaction.Connection!.CreateCommand();
            selectCommand.Transaction = sqlTransaction;
            selectCommand.CommandType = CommandType.Text;

            // row_number partitions by ReferenceId and orders by CollectedDate descending, so pos
            // = 1 is the latest row; when two rows share a date, SQL Server picks one.
            selectCommand.CommandText = "select CollectedDate,ReferenceId,GroupPath,Name,McConnectionId from(select CollectedDate, ReferenceId, GroupPath, Name, McConnectionId, row_number() over(partition by ReferenceId order by CollectedDate desc) pos from dbo.mc_GroupPath) t where pos = 1";
            using var reader = selectCommand.ExecuteReader();

            while (reader.Read())
            {
                // McConnectionId is read with GetByte, so the column has to be tinyint, matching
                // the TinyInt parameters used elsewhere in this class.
                McGroupPathData group = new McGroupPathData()
                {
                    CollectedDate = reader.GetDateTime(0),
                    ReferenceId = reader.GetGuid(1),
                    GroupPath = reader.GetString(2),
                    Name = reader.GetString(3),
                    McConnectionId = reader.GetByte(4),
                };

                ret.Add(group);
            }
            return ret;
        }

        /// <summary>
        /// Upserts a connection's instance name in two steps within the Cook transaction: an UPDATE
        /// by McConnectionId, then an INSERT only when no row was updated. For example, a new
        /// connection id 4 updates 0 rows and is inserted; a second call with a new name updates 1
        /// row and returns early.
        /// </summary>
        public void InsertOrUpdateMcInstance(McConnectionModel mcConnection)
        {
            ArgumentNullException.ThrowIfNull(mcConnection);
            var sqlTransaction = GetTransaction(DeviceAnalysisDb.Cook);

            int rowsAffected;
            using (var updateCommand = sqlTransaction.Connection!.CreateCommand())
            {
                updateCommand.Transaction = sqlTransaction;
                updateCommand.CommandType = CommandType.Text;
                if (!_validTableNames.Contains(MC_INSTANCE_TABLE))
                {
                    throw new InvalidOperationException(INVALID_TABLE);
                }

                updateCommand.CommandText = @"UPDATE [dbo].[mc_Instance] SET McInstanceName = @McInstanceName WHERE McConnectionId = @McConnectionId";
                updateCommand.Parameters.Add("McInstanceName", SqlDbType.NVarChar).Value = mcConnection.ConnectionName;
                updateCommand.Parameters.Add("McConnectionId", SqlDbType.TinyInt).Value = mcConnection.Id;

                rowsAffected = updateCommand.ExecuteNonQuery();
            }

            if (rowsAffected != 0)
                return;

            using var insertCommand = sqlTransaction.Connection!.CreateCommand();
            insertCommand.Transaction = sqlTransaction;
            insertCommand.CommandType = CommandType.Text;
            if (!_validTableNames.Contains(MC_INSTANCE_TABLE))
            {
                throw new InvalidOperationException(INVALID_TABLE);
            }

            // The INSERT names no columns, so the values fill the table's columns in order:
            // McConnectionId first, then McInstanceName.
            insertCommand.CommandText = @"INSERT INTO [dbo].[mc_Instance] VALUES (@McConnectionId, @McInstanceName)";
            insertCommand.Parameters.Add("McConnectionId", SqlDbType.TinyInt).Value = mcConnection.Id;
            insertCommand.Parameters.Add("McInstanceName", SqlDbType.NVarChar).Value = mcConnection.ConnectionName;

            insertCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Rolls back and releases the database's open transaction, and does nothing when none is
        /// open. Unlike Commit, it treats All as an ordinary key and only logs errors without
        /// rethrowing, so it can run inside error handling without raising a second exception.
        /// </summary>
        public void Rollback(DeviceAnalysisDb db)
        {
            try
            {
                if (!_transactions.TryGetValue(db, out var transaction) || transaction.Connection == null || transaction.Connection.State == ConnectionState.Closed)
                {
                    return;
                }

                var connection = transaction.Connection;

                transaction.Rollback();
                transaction.Dispose();

                connection.Close();
                connection.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error($"Error encountered while rolling back transaction in the {db} database.", ex);
            }
        }

        /// <summary>
        /// Builds an uploader bound to the database's cached transaction and its connection, with
        /// the configured timeout (default 300 seconds) and batch size (default 1000). Callers in
        /// this class call Commit on it straight away.
        /// </summary>
        private SqlBulkUploader<T> CreateBulkUploader<T>(IList<T> internalStore, string tableName, DeviceAnalysisDb db, Dictionary<string, string> columnMappings)
        {
            var sqlTransaction = GetTransaction(db);

            return new SqlBulkUploader<T>
            {
                BulkCopyTimeoutSeconds = _configuration.BulkCopyTimeoutSeconds,
                InternalStore = internalStore,
                TableName = tableName,
                CommitBatchSize = BulkUploadBatchSize,
                Connection = sqlTransaction.Connection,
                Transaction = sqlTransaction,
                ColumnMapping = columnMappings
            };
        }

        /// <summary>
        /// Looks up the ReferenceId for one path, connection and date in mc_GroupPath through the
        /// Cook transaction. It returns Guid.Empty when no row matches and takes the first row when
        /// several do.
        /// </summary>
        private Guid GetGroupReferenceId(int mcConnectionId, string groupPath, DateTime collectedDate)
        {
            var groupRef = Guid.Empty;
            var sqlTransaction = GetTransaction(DeviceAnalysisDb.Cook);

            using var cmd = sqlTransaction.Connection!.CreateCommand();
            cmd.Transaction = sqlTransaction;
            cmd.CommandType = CommandType.Text;

            if (!_validTableNames.Contains(MC_GROUP_PATH_TABLE))
            {
                throw new InvalidOperationException(INVALID_TABLE);
            }

            cmd.CommandText = @"SELECT ReferenceId FROM [dbo].[mc_GroupPath] WHERE CollectedDate = @CollectedDate AND McConnectionId = @McConnectionId AND GroupPath = @GroupPath";
            cmd.Parameters.Add("CollectedDate", SqlDbType.Date).Value = collectedDate;
            cmd.Parameters.Add("McConnectionId", SqlDbType.TinyInt).Value = mcConnectionId;
            cmd.Parameters.Add("GroupPath", SqlDbType.NVarChar).Value = groupPath;

            using var reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                groupRef = reader.GetGuid(0);
            }

            return groupRef;
        }

        /// <summary>
        /// Returns the cached transaction for db while its connection is still open; otherwise it
        /// opens a new connection, begins a transaction on it and replaces the entry. Cook uses the
        /// Cook connection string, every other defined value uses the DW string, and an undefined
        /// value throws ArgumentException. The connection stays open until Commit or Rollback
        /// closes it.
        /// </summary>
        private SqlTransaction GetTransaction(DeviceAnalysisDb db)
        {
            if (!Enum.IsDefined(typeof(DeviceAnalysisDb), db))
            {
                throw new ArgumentException(@"Invalid device analysis database specified.", nameof(db));
            }
            var dbConnectionString = db == DeviceAnalysisDb.Cook ? _cookDbConnectionString : _dwDbConnectionString;

            if (_transactions.TryGetValue(db, out var transaction) && transaction != null && transaction.Connection != null && transaction.Connection.State != ConnectionState.Closed)
            {
                return transaction;
            }

            var connection = new SqlConnection(dbConnectionString);
            connection.Open();

            transaction = connection.BeginTransaction();
            _transactions[db] = transaction;

            return transaction;
        }
    }
}
