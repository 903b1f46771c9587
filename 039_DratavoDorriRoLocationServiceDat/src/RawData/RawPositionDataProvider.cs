/*
 * Stores raw device positions and runs stored procedures to read, trim and compress them. Inserts
 * split records by subtype into one in-memory table per kind, bulk-copy each table that was
 * created, then call a per-table adjust procedure. Reads map result columns to ordinals once per
 * result set and turn scaled integer coordinates back into degrees. Coordinates are stored as
 * degrees times ten million, so writes and reads must share ConversionFactor.
 */
using System.Data;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

internal class RawPositionDataProvider : IRawPositionDataProvider
{
	/// <summary>
	/// Scales degrees to integers: 47.1234567 becomes 471234567, and 180 becomes 1,800,000,000,
	/// which still fits in an int.
	/// </summary>
	private const int ConversionFactor = 10000000;

    internal const string ManagedTableName = "RawManaged";

    internal const string UnmanagedTableName = "RawUnmanaged";

	private readonly IDatabase _database;
	private readonly IBulkCopyWrapper _bulkCopy;
	private readonly ILogger<RawPositionDataProvider> _logger;

	/// <summary>
	/// These are properties rather than fields, so each access builds new DataColumn objects. A
	/// DataColumn can belong to only one DataTable, and reusing one would make Columns.Add throw.
	/// </summary>
	private static DataColumn[] CommonColumns => [
		new DataColumn("FloorId", typeof(Guid)),
		new DataColumn("TimeStamp", typeof(DateTime)),
		new DataColumn("Latitude", typeof(int)),
		new DataColumn("Longitude", typeof(int)),
		new DataColumn("DataProviderTypeId", typeof(short)),
	];

	private static DataColumn[] ManagedColumns => [
		new DataColumn("DeviceId", typeof(int)),
		new DataColumn("McInstanceId", typeof(int)),
		..CommonColumns
	];

	private static DataColumn[] UnmanagedColumns => [
		new DataColumn("MacAddress", typeof(string)),
		..CommonColumns
	];

	public RawPositionDataProvider(IDatabase database, IBulkCopyWrapper bulkCopy, ILogger<RawPositionDataProvider> logger)
	{
		_database = database;
		_bulkCopy = bulkCopy;
		_logger = logger;
	}

	/// <summary>
	/// Every record is sorted into a table before anything is written. An unsupported subtype
	/// therefore throws before any bulk copy starts. Each table is created only when its first
	/// matching record arrives, so an input with only one kind leaves the other table null.
	/// </summary>
	public async Task InsertRawDeviceData(IEnumerable<RawDeviceData> data, CancellationToken token = default)
	{
		DataTable? managedTable = null;
		DataTable? unmanagedTable = null;

		var counter = 0;
		foreach (var positionUpdate in data)
		{
			if (positionUpdate is RawManagedDeviceData managedData)
			{
				managedTable ??= CreateTable(ManagedTableName, ManagedColumns);
				var row = AddRow(managedTable, positionUpdate);
				row["DeviceId"] = managedData.DeviceId;
				row["McInstanceId"] = managedData.McInstanceId;
			}
			else if (positionUpdate is RawUnmanagedDeviceData unmanagedData)
			{
				unmanagedTable ??= CreateTable(UnmanagedTableName, UnmanagedColumns);
				var row = AddRow(unmanagedTable, positionUpdate);
				row["MacAddress"] = unmanagedData.MacAddress;
			}
			else
			{
				throw new NotSupportedException($"{positionUpdate.GetType()} is not supported by the Location Service");
			}

			++counter;
		}

		// Both bulk copies finish before any adjust procedure runs. A non-null table always holds
		// at least one row, so the row-count checks skip only tables that were never created.
		try
		{
			await WriteToServer(managedTable, token);
			await WriteToServer(unmanagedTable, token);

			if (managedTable?.Rows.Count > 0)
			{
				await AdjustTable(ManagedTableName, token);
			}

			if (unmanagedTable?.Rows.Count > 0)
			{
				await AdjustTable(UnmanagedTableName, token);
			}
		}
		finally
        {
            managedTable?.Dispose();
            unmanagedTable?.Dispose();
        }

        // The count covers both kinds and is logged only after every write succeeded.
        _logger.LogDebug("Raw data insert completed, {RowCount} rows inserted in total", counter);
	}

	/// <summary>
	/// ReadRecord reads only the first row, so the result is null when the procedure returns no
	/// rows.
	/// </summary>
	public Task<RawManagedDeviceData?> GetRawData(int deviceId, int mcInstanceId, DateTime fromDate, DateTime toDate, CancellationToken token = default)
	{
		var command = _database.StoredProcedures["[RawManaged_GetDeviceTimedPosition]"];
		command.Parameters.Add("DeviceId", deviceId);
		command.Parameters.Add("McInstanceId", mcInstanceId);
		command.Parameters.Add("From", fromDate);
		command.Parameters.Add("To", toDate);
		return command.ExecuteReaderAsync(ReadRecord, token)!;
	}

	public Task<ICollection<RawManagedDeviceData>> GetRawData(Guid floorId, int deviceId, int mcInstanceId, DateTime fromDate, DateTime toDate, CancellationToken token = default)
	{
		var command = _database.StoredProcedures["[RawManaged_GetDevicePositionHistory]"];
		command.Parameters.Add("FloorId", floorId);
		command.Parameters.Add("DeviceId", deviceId);
		command.Parameters.Add("McInstanceId", mcInstanceId);
		command.Parameters.Add("From", fromDate);
		command.Parameters.Add("To", toDate);
		return command.ExecuteReaderAsync(ReadCollection, token)!;
	}

	public async Task<ICollection<RawManagedDeviceData>> GetOfflineRawData(int mcInstanceId, IEnumerable<int> deviceIds, DateTime toDate, CancellationToken token = default)
	{
		// The table-valued parameter must match a database type with a single int Id column. The
		// using statement disposes it after the reader has finished.
		using var deviceIdsData = BuildDeviceIdTable(deviceIds);
		var command = _database.StoredProcedures["[RawManaged_GetOfflineDeviceTimeSlice]"];
		command.Parameters.Add("DeviceIds", deviceIdsData, SqlDbType.Structured);
		command.Parameters.Add("McInstanceId", mcInstanceId);
		command.Parameters.Add("ToTime", toDate);
		return (await command.ExecuteReaderAsync(ReadCollection, token))!;
	}

	/// <summary>
	/// The method awaits the reader so the using-scoped table stays alive until the procedure has
	/// read it.
	/// </summary>
	public async Task<ICollection<RawManagedDeviceData>> GetBulkOfflineRawData(int mcInstanceId, IEnumerable<int> deviceIds, DateTime startTime, DateTime endTime, CancellationToken token = default)
	{
		using var deviceIdsData = BuildDeviceIdTable(deviceIds);
		var command = _database.StoredProcedures["[RawManaged_GetBulkDevicePositions]"];
		command.Parameters.Add("DeviceIds", deviceIdsData, SqlDbType.Structured);
		command.Parameters.Add("McInstanceId", mcInstanceId);
		command.Parameters.Add("StartTime", startTime);
		command.Parameters.Add("EndTime", endTime);
		return (await command.ExecuteReaderAsync(ReadCollection, token))!;
	}

	public async Task<int> DeleteExpiredRawManagedData(int intervalSeconds, int pointsToKeep, CancellationToken token = default)
	{
		var command = _database.StoredProcedures["[RawManaged_DeleteExpiredDevices]"];
		command.Parameters.Add("intervalSeconds", intervalSeconds);
		command.Parameters.Add("pointsToKeep", pointsToKeep);
		return await command.ExecuteNonQueryAsync(token);
	}

	public async Task<int> DeleteExpiredRawUnmanagedData(int intervalSeconds, int pointsToKeep, CancellationToken token = default)
	{
		var command = _database.StoredProcedures["[RawUnmanaged_DeleteExpiredDevices]"];
		command.Parameters.Add("intervalSeconds", intervalSeconds);
		command.Parameters.Add("pointsToKeep", pointsToKeep);
		return await command.ExecuteNonQueryAsync(token);
	}

	public async Task<int> CompressManagedData(
		double decimationLimit,
		int decimationPointsToKeep,
		double decimationTimeLimit,
		int decimationFactor,
		int medianFilterWindowSize,
		IEnumerable<double> linearFilterWeights,
        CancellationToken token = default)
	{
		// A null list becomes empty and is sent as an empty string.
		linearFilterWeights ??= [];
		var command = _database.StoredProcedures["[RawManaged_Process]"];
		// The invariant culture keeps '.' as the decimal point, so the commas only separate
		// values: [0.25, 0.5, 0.25] becomes "0.25,0.5,0.25".
		var weights = string.Join(",", linearFilterWeights.Select(item => item.ToString(CultureInfo.InvariantCulture)));

		command.Parameters.Add("limit", decimationLimit);
		command.Parameters.Add("pointsToKeep", decimationPointsToKeep);
		command.Parameters.Add("factor", decimationFactor);
		command.Parameters.Add("timeLimit", decimationTimeLimit);
		command.Parameters.Add("windowSize", medianFilterWindowSize);
		command.Parameters.Add("weights", weights);
		_logger.LogDebug("Managed trajectories to be filtered with median window = {MedianFilterWindowSize}, weights = {Weights}", medianFilterWindowSize, weights);
		_logger.LogDebug("Managed trajectories to be compressed with limit = {DecimationLimit}, points = {DecimationPointsToKeep}, factor = {DecimationFactor}, time limit = {DecimationTimeLimit}", decimationLimit, decimationPointsToKeep, decimationFactor, decimationTimeLimit);
		return await command.ExecuteNonQueryAsync(token);
    }

    public async Task<int> CompressUnmanagedData(int intervalSeconds, int angle, CancellationToken token = default)
    {
        // The bounds are exclusive, so 0 and 180 skip compression and return 0 without a database
        // call, while 90 runs the procedure.
        if (angle is not (> 0 and < 180))
        {
            _logger.LogDebug("Unmanaged trajectories are not compressed, {Angle} degrees angle is not in (0..180) range", angle);
            return 0;
        }

        var command = _database.StoredProcedures["[RawUnmanaged_CompressTrajectories]"];
        command.Parameters.Add("angle", angle);
        command.Parameters.Add("intervalSeconds", intervalSeconds);
        _logger.LogDebug("Unmanaged trajectories to be compressed with {Angle} degrees angle", angle);
        return await command.ExecuteNonQueryAsync(token);
    }

	/// <summary>
	/// A null coordinate stays null, and the cast to int drops any digits past the seventh decimal
	/// place.
	/// </summary>
	internal static int? ConvertCoordinate(double? coordinate)
		=> (int?)(coordinate * ConversionFactor);

	/// <summary>
	/// Device ids are added in order, with duplicates kept. An empty sequence gives an empty table.
	/// </summary>
	private static DataTable BuildDeviceIdTable(IEnumerable<int> deviceIds)
	{
		var table = CreateTable("DeviceIds", [new DataColumn("Id", typeof(int))]);
        foreach (var deviceId in deviceIds)
        {
            table.Rows.Add(deviceId);
        }

        return table;
    }

    private static DataTable CreateTable(string name, IEnumerable<DataColumn> columns)
	{
		var res = new DataTable(name);
		foreach (var column in columns)
		{
			res.Columns.Add(column);
		}

		return res;
	}

	private Task WriteToServer(DataTable? table, CancellationToken token)
		=> table == null
			? Task.CompletedTask
			: _bulkCopy.WriteToServer(table, token);

	private static DataRow AddRow(DataTable table, RawDeviceData data)
	{
		var row = table.NewRow();
		table.Rows.Add(row);
		FillDataRow(row, data);
		return row;
	}

	private static void FillDataRow(DataRow row, RawDeviceData data)
	{
		row["FloorId"] = data.FloorId;
		row["TimeStamp"] = data.TimeStamp;
		// A null coordinate is written as DBNull so the column stores NULL.
		row["Latitude"] = (object?)ConvertCoordinate(data.Latitude) ?? DBNull.Value;
		row["Longitude"] = (object?)ConvertCoordinate(data.Longitude) ?? DBNull.Value;
		row["DataProviderTypeId"] = (short)data.DataProviderTypeId;
	}

	/// <summary>
	/// Ordinals are looked up once, before the loop, and reused for every row.
	/// </summary>
	private static ICollection<RawManagedDeviceData> ReadCollection(IDataReader reader)
	{
		var result = new List<RawManagedDeviceData>();
		var mapping = GetColumnMapping(reader);
		while (reader.Read())
		{
			result.Add(ParseEntity(reader, mapping));
		}

		return result;
	}

	private static RawManagedDeviceData? ReadRecord(IDataReader reader)
	{
		return reader.Read()
			? ParseEntity(reader, GetColumnMapping(reader))
			: null;
	}

	/// <summary>
	/// A NULL FloorId becomes Guid.Empty. The Convert calls accept any numeric column type, and
	/// dividing reverses the scaling, so 471234567 reads back as 47.1234567.
	/// </summary>
	private static RawManagedDeviceData ParseEntity(IDataReader reader, OrdinalColumnMapping mapping)
	{
		return new()
		{
			DeviceId = reader.GetInt32(mapping.DeviceId),
			FloorId = !reader.IsDBNull(mapping.FloorId) ? reader.GetGuid(mapping.FloorId) : Guid.Empty,
			McInstanceId = reader.GetInt32(mapping.McInstanceId),
			TimeStamp = reader.GetDateTime(mapping.TimeStamp),
            Longitude = reader.IsDBNull(mapping.Longitude)
                ? null
				: Convert.ToDouble(reader.GetValue(mapping.Longitude), CultureInfo.InvariantCulture) / ConversionFactor,
			Latitude = reader.IsDBNull(mapping.Latitude)
				? null
				: Convert.ToDouble(reader.GetValue(mapping.Latitude), CultureInfo.InvariantCulture) / ConversionFactor,
            DataProviderTypeId = (DataProviderType)(short)Convert.ToInt32(reader.GetValue(mapping.DataProviderTypeId), CultureInfo.InvariantCulture)
        };
	}

	/// <summary>
	/// GetOrdinal throws if the result set lacks any of these seven columns.
	/// </summary>
	private static OrdinalColumnMapping GetColumnMapping(IDataReader reader)
    {
        return new()
        {
            DeviceId = reader.GetOrdinal("DeviceId"),
            FloorId = reader.GetOrdinal("FloorId"),
            McInstanceId = reader.GetOrdinal("McInstanceId"),
            TimeStamp = reader.GetOrdinal("TimeStamp"),
            Longitude = reader.GetOrdinal("Longitude"),
            Latitude = reader.GetOrdinal("Latitude"),
            DataProviderTypeId = reader.GetOrdinal("DataProviderTypeId")
        };
    }

	private async Task AdjustTable(string tableName, CancellationToken token)
	{
		// The name is built from the table name, so "RawManaged" calls
		// "[RawManaged_AdjustAfterInsert]".
		var storedProcedureName = $"[{tableName}_AdjustAfterInsert]";
		var command = _database.StoredProcedures[storedProcedureName];
		_ = await command.ExecuteNonQueryAsync(token);
	}

	/// <summary>
	/// Holds the reader ordinal of each column for one result set.
	/// </summary>
	private sealed class OrdinalColumnMapping
	{
		public int DeviceId;
		public int FloorId;
		public int McInstanceId;
		public int TimeStamp;
		public int Longitude;
		public int Latitude;
		public int DataProviderTypeId;
	}
}
