/*
 * Reads and writes last-known device positions through stored procedures on the injected
 * IDatabase, converting between LastKnownPosition or IndoorPosition values and ADO.NET tables and
 * readers. Writes go out as a Records table-valued parameter built row by row. Device-id filters
 * go out as single-column McDeviceId tables built by CreateParamAsTable. Reads pass a callback to
 * ExecuteReaderAsync, in which GetColumnMapping resolves column ordinals once and the lazy Read
 * iterators are drained before the callback returns. Apart from the database and logger, nothing
 * is shared between calls, and each method looks up its own command from StoredProcedures.
 */
using System.Data;
using Microsoft.Extensions.Logging;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Database.Access.Core;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

/// <summary>
/// The primary-constructor parameters are copied into readonly fields, so the class holds no
/// mutable state of its own.
/// </summary>
internal sealed class LastKnownPositionDataProvider(IDatabase database, ILogger<LastKnownPositionDataProvider> logger)
    : ILastKnownPositionDataProvider
{
    /// <summary>
    /// These are parameter names shared by several commands; Include and Exclude also become the
    /// DataTable names inside CreateParamAsTable.
    /// </summary>
    private const string ColumnRadius = "Radius";
    private const string ColumnLimit = "Limit";
    private const string ColumnInclude = "Include";
    private const string ColumnExclude = "Exclude";
    private const string ColumnIntervalSeconds = "IntervalSeconds";
    private readonly ILogger<LastKnownPositionDataProvider> _logger = logger;
    private readonly IDatabase _database = database;

    public async Task<int> DeleteExpiredData(int intervalSeconds, CancellationToken token)
    {
        _logger.LogDebug("Last Known Positions data is being removed except for the last {IntervalSeconds} seconds.", intervalSeconds);

        ICommand command = _database.StoredProcedures["[LastKnownPositions_DeleteExpiredDevices]"];
        command.Parameters.Add(ColumnIntervalSeconds, intervalSeconds);

        // The count comes straight from ExecuteNonQueryAsync and is returned unchanged; which rows
        // fall outside the interval is decided by the stored procedure alone.
        int result = await command.ExecuteNonQueryAsync(token);
        _logger.LogDebug("Last Known Positions data removed except for the last {IntervalSeconds} seconds.", intervalSeconds);
        return result;
    }

    public async Task<bool> ProcessNewData(IEnumerable<LastKnownPosition> items, CancellationToken token)
    {
        // The using declaration disposes the table when the method returns, which is only after
        // ExecuteNonQueryAsync has finished sending it.
        using var table = new DataTable("Records");
        {
            // The column order here must match the value order in the Rows.Add call below, because
            // rows are added positionally.
            table.Columns.Add("TimeStamp", typeof(DateTime));
            table.Columns.Add("Latitude", typeof(double));
            table.Columns.Add("Longitude", typeof(double));
            table.Columns.Add("LocationId", typeof(Guid));
            table.Columns.Add("DataProviderTypeId", typeof(short));
            table.Columns.Add("DeviceId", typeof(int));
            table.Columns.Add("McDeviceId", typeof(string));
            table.Columns.Add("McInstanceId", typeof(int));

            foreach (LastKnownPosition item in items)
            {
                // An item with NaN or infinite coordinates is skipped with a warning instead of
                // failing the whole batch; for example, a Latitude of NaN drops only that one
                // device.
                if (double.IsFinite(item.Latitude) is false || double.IsFinite(item.Longitude) is false)
                {
                    _logger.LogWarning("Device {McDeviceId} last known position can't be updated due to invalid geo coordinates.", item.McDeviceId);
                    continue;
                }

                // A null LocationId and Guid.Empty both become a null cell, and the readers map a
                // database null back to Guid.Empty, so both inputs read back as Guid.Empty.
                table.Rows.Add(BaseDataModel.AdjustToUtc(item.TimeStamp),
                               item.Latitude,
                               item.Longitude,
                               item.LocationId == null || item.LocationId == Guid.Empty ? null : item.LocationId,
                               (short) item.DataProviderType,
                               item.DeviceId,
                               item.McDeviceId,
                               item.McInstanceId);
            }

            // Empty input, or input in which every item was skipped, returns false without calling
            // the database.
            if (table.Rows.Count is 0)
            {
                _logger.LogDebug($"Last Known Position has no new data to upsert.");
                return false;
            }

            ICommand command = _database.StoredProcedures["[LastKnownPositions_Process]"];
            command.Parameters.Add("Records", table, SqlDbType.Structured);

            await command.ExecuteNonQueryAsync(token);
            // nameof(table.Rows.Count) yields Count, so the message template contains {Count} and
            // receives the row count.
            _logger.LogDebug($"Last Known Position new {{{nameof(table.Rows.Count)}}} records upserted.", table.Rows.Count);
            return true;
        }
    }

    public async Task<IndoorPosition?> GetPosition(string mcDeviceId, CancellationToken token)
    {
        IndoorPosition? result = null;
        // A null or empty id returns null without a database call.
        if (string.IsNullOrEmpty(mcDeviceId))
        {
            return result;
        }

        ICommand command = _database.StoredProcedures["[LastKnownPositions_Get]"];
        command.Parameters.Add("McDeviceId", mcDeviceId);

        // ReadIndoorPositions is lazy, so FirstOrDefault has to run inside the callback while the
        // reader is still open; only the first row is kept.
        await command.ExecuteReaderAsync(reader =>
        {
            result = ReadIndoorPositions(reader).FirstOrDefault();
        }, token);


        return result;
    }

    public async Task<IReadOnlyList<IndoorPosition>> GetAllPositions(IEnumerable<string> mcDeviceIds, CancellationToken token)
    {
        // Blank ids are dropped, and duplicates that differ only by case collapse; for example,
        // ["a", "A", ""] becomes ["a"].
        List<string> include = mcDeviceIds.Where(item => !string.IsNullOrEmpty(item))
                                          .Distinct(StringComparer.OrdinalIgnoreCase)
                                          .ToList();

        _logger.LogDebug("Search Positions for {Count} devices", include.Count);

        List<IndoorPosition> result = [];
        if (include.Count == 0)
        {
            return result;
        }

        ICommand command = _database.StoredProcedures["[LastKnownPositions_GetAll]"];

        // The table has to outlive ExecuteReaderAsync, and the using declaration disposes it at
        // method exit. CreateParamAsTable filters again, which leaves this already cleaned list
        // unchanged.
        using var includeTable = CreateParamAsTable(command, ColumnInclude, include);
        await command.ExecuteReaderAsync(reader =>
        {
            result = ReadIndoorPositions(reader).ToList();
        }, token);

        return result;
    }

    public async Task<IReadOnlyList<NearbyIndoorPosition>> SearchPositions(SearchNearbyDevicesRequest searchRequest, CancellationToken token)
    {
        // The property pattern also fails on a null request, so null, NaN or infinite input
        // returns an empty list without running a query.
        if (searchRequest is not { Latitude: var latitude, Longitude: var longitude, Radius: var radius } ||
            float.IsFinite(radius) is false ||
            double.IsFinite(latitude) is false ||
            double.IsFinite(longitude) is false)
        {
            _logger.LogWarning("Invalid search positions query.");
            return [];
        }

        _logger.LogDebug("Search Positions for {Latitude} : {Longitude} started", latitude, longitude);

        ICommand command = _database.StoredProcedures["[LastKnownPositions_Search]"];

        // NotOlderThan goes through AdjustToUtc, the same step ProcessNewData applies to the
        // timestamps it stores.
        command.Parameters.Add("TimeStamp", BaseDataModel.AdjustToUtc(searchRequest.NotOlderThan));
        command.Parameters.Add(ColumnRadius, radius);
        command.Parameters.Add(nameof(SearchNearbyDevicesRequest.Longitude), longitude);
        command.Parameters.Add(nameof(SearchNearbyDevicesRequest.Latitude), latitude);

        // A null or empty include or exclude list still produces a parameter, namely an empty
        // table with only the McDeviceId column.
        using var includeTable = CreateParamAsTable(command, ColumnInclude, searchRequest.IncludeDeviceIds);
        using var excludeTable = CreateParamAsTable(command, ColumnExclude, searchRequest.ExcludeDeviceIds);
        command.Parameters.Add(ColumnLimit, searchRequest.Limit);

        var result = new Queue<NearbyIndoorPosition>();
        // Rows are enqueued inside the callback, so the lazy reader is fully drained while it is
        // open; the queue is then copied into a list for the caller.
        await command.ExecuteReaderAsync(reader =>
        {
            foreach (NearbyIndoorPosition item in ReadNearbyIndoorPositions(reader))
            {
                result.Enqueue(item);
            }
        }, token);

        _logger.LogDebug("Search Positions for {Latitude} : {Longitude} performed. Found: {Count}", latitude, longitude, result.Count);
        return result.ToList();
    }

    /// <summary>
    /// Builds a one-column McDeviceId table named after the parameter, adds it to the command as a
    /// structured parameter, and returns it so the caller can keep it alive and dispose it. Null
    /// data counts as empty. Blank ids are dropped, and duplicates that differ only by case keep
    /// only the first seen.
    /// </summary>
    private static DataTable CreateParamAsTable(ICommand command, string paramName, IEnumerable<string> data)
    {
        var table = new DataTable(paramName);

        table.Columns.Add("McDeviceId", typeof(string));

        IEnumerable<string> deviceIds = data ?? [];

        deviceIds = deviceIds.Where(item => !string.IsNullOrEmpty(item))
                             .Distinct(StringComparer.OrdinalIgnoreCase);

        foreach (string item in deviceIds)
        {
            table.Rows.Add(item);
        }

        command.Parameters.Add(paramName, table, SqlDbType.Structured);
        return table;
    }

    private IEnumerable<NearbyIndoorPosition> ReadNearbyIndoorPositions(IDataReader reader)
    {
        // Ordinals are resolved once before any row is read; GetOrdinal throws if the result set
        // lacks one of the named columns, Distance included here.
        OrdinalColumnMapping mapping = GetColumnMapping(reader, includeDistance: true);

        while (reader.Read())
        {
            // Distance is read as a double and narrowed to float, so precision beyond about seven
            // significant digits is lost.
            yield return new NearbyIndoorPosition(reader.GetDateTime(mapping.TimeStamp),
                                                  reader.GetDouble(mapping.Latitude),
                                                  reader.GetDouble(mapping.Longitude),
                                                  reader.GetInt32(mapping.DeviceId),
                                                  reader.GetInt32(mapping.McInstanceId),
                                                  reader.GetString(mapping.McDeviceId),
                                                  reader.IsDBNull(mapping.LocationId) ? Guid.Empty : reader.GetGuid(mapping.LocationId),
                                                  (DataProviderType) reader.GetInt16(mapping.DataProviderTypeId),
                                                  Convert.ToSingle(reader.GetDouble(mapping.Distance)));
        }
    }

    /// <summary>
    /// Uses the same row mapping as ReadNearbyIndoorPositions but without Distance. Because it is
    /// an iterator, nothing is read until the caller enumerates it, and that enumeration has to
    /// finish while the reader is open.
    /// </summary>
    private IEnumerable<IndoorPosition> ReadIndoorPositions(IDataReader reader)
    {
        OrdinalColumnMapping mapping = GetColumnMapping(reader, includeDistance: false);

        while (reader.Read())
        {
            yield return new IndoorPosition(reader.GetDateTime(mapping.TimeStamp),
                                            reader.GetDouble(mapping.Latitude),
                                            reader.GetDouble(mapping.Longitude),
                                            reader.GetInt32(mapping.DeviceId),
                                            reader.GetInt32(mapping.McInstanceId),
                                            reader.GetString(mapping.McDeviceId),
                                            reader.IsDBNull(mapping.LocationId) ? Guid.Empty : reader.GetGuid(mapping.LocationId),
                                            (DataProviderType) reader.GetInt16(mapping.DataProviderTypeId));
        }
    }

    /// <summary>
    /// Several column names come from nameof on IndoorPosition members, so renaming those
    /// properties changes the column names expected in the result set.
    /// </summary>
    private OrdinalColumnMapping GetColumnMapping(IDataReader reader, bool includeDistance)
    {
        var mapping = new OrdinalColumnMapping
        {
            TimeStamp = reader.GetOrdinal("TimeStamp"),
            Latitude = reader.GetOrdinal(nameof(IndoorPosition.Latitude)),
            Longitude = reader.GetOrdinal(nameof(IndoorPosition.Longitude)),
            DeviceId = reader.GetOrdinal(nameof(IndoorPosition.DeviceId)),
            McInstanceId = reader.GetOrdinal(nameof(IndoorPosition.McInstanceId)),
            McDeviceId = reader.GetOrdinal(nameof(IndoorPosition.McDeviceId)),
            LocationId = reader.GetOrdinal(nameof(IndoorPosition.LocationId)),
            DataProviderTypeId = reader.GetOrdinal("DataProviderTypeId")
        };
        // When Distance is not requested it stays 0, and only ReadNearbyIndoorPositions ever reads
        // it.
        if (includeDistance)
        {
            mapping.Distance = reader.GetOrdinal(nameof(NearbyIndoorPosition.Distance));
        }

        return mapping;
    }

    /// <summary>
    /// Plain mutable fields hold the ordinals for one result set; each instance is built by
    /// GetColumnMapping and used for a single read.
    /// </summary>
    private sealed class OrdinalColumnMapping
    {
        public int TimeStamp;
        public int Latitude;
        public int Longitude;
        public int DeviceId;
        public int McDeviceId;
        public int McInstanceId;
        public int LocationId;
        public int DataProviderTypeId;
        public int Distance;
    }
}
