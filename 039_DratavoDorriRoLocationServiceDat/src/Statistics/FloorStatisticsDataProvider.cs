/*
 * Reads and writes per-floor statistics through stored procedures on the injected IDatabase. Reads
 * run a procedure and turn each row into a FloorStatistics. Column ordinals are resolved once per
 * result set, and a null ModifiedDate means the floor has no device statistics. SaveAll packs
 * every item into a DataTable and sends it as a single structured parameter named Records to a
 * bulk-modify procedure.
 */
using System.Data;

using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Database.Access.Core;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Statistics;

public class FloorStatisticsDataProvider(IDatabase database) : IFloorStatisticsDataProvider
{
    private readonly IDatabase _database = database;

    public async Task<ICollection<FloorStatistics>> GetAll(CancellationToken token = default)
    {
        var command = _database.StoredProcedures["[FloorStatistics_GetAll]"];
        return await command.ExecuteReaderAsync(ReadCollection, token);
    }

    public async Task<FloorStatistics?> GetFloorStatisticsById(Guid locationId, CancellationToken token = default)
    {
        var command = _database.StoredProcedures["[FloorStatistics_Get]"];

        // The parameter name comes from nameof, so it is "LocationId" and must match the
        // procedure's parameter.
        command.Parameters.Add(nameof(FloorStatistics.LocationId), locationId);

        var items = await command.ExecuteReaderAsync(ReadCollection, token);
        // Returns the first row, or null when the procedure returns no rows.
        return items?.FirstOrDefault();
    }

    public Task SaveAll(IEnumerable<FloorStatistics> value, CancellationToken token = default)
    {
        // This check runs synchronously before the local async function starts, so a null argument
        // throws at call time and not from the returned task.
        ArgumentNullException.ThrowIfNull(value);

        return InternalSaveAll();

        async Task InternalSaveAll()
        {
            // The table is disposed only after the procedure has finished.
            using var dataTable = CreateDataTable(value);

            var command = _database.StoredProcedures["[GEN_FloorStatistics_BulkModify]"];
            // Structured sends the DataTable as a table-valued parameter, so its column order and
            // types must match the table type on the server.
            command.Parameters.Add("Records", dataTable, SqlDbType.Structured);

            // The affected row count is discarded, so partial effects are not detected here.
            _ = await command.ExecuteNonQueryAsync(token);
        }
    }

    private DataTable CreateDataTable(IEnumerable<FloorStatistics> value)
    {
        var dataTable = new DataTable();
        dataTable.Columns.Add(nameof(FloorStatistics.LocationId), typeof(Guid));
        dataTable.Columns.Add(nameof(DeviceStatistics.ManagedDevices), typeof(int));
        dataTable.Columns.Add(nameof(DeviceStatistics.ConnectedDevices), typeof(int));
        dataTable.Columns.Add(nameof(DeviceStatistics.TotalDevices), typeof(int));
        // The UTC mode marks stored dates as UTC when the table is serialized.
        dataTable.Columns.Add(nameof(DeviceStatistics.ModifiedDate), typeof(DateTime)).DateTimeMode = DataSetDateTime.Utc;

        foreach (var floorStatistics in value)
        {
            var row = dataTable.Rows.Add();
            var devices = floorStatistics.Devices;

            row[nameof(FloorStatistics.LocationId)] = floorStatistics.LocationId;
            // When Devices is null, the four device columns keep their DBNull defaults. Example:
            // an item with only LocationId yields the row (id, null, null, null, null).
            if (devices != null)
            {
                row[nameof(DeviceStatistics.ManagedDevices)] = devices.ManagedDevices;
                row[nameof(DeviceStatistics.ConnectedDevices)] = devices.ConnectedDevices;
                row[nameof(DeviceStatistics.TotalDevices)] = devices.TotalDevices;
                // The date goes through BaseDataModel.AdjustToUtc before it is stored in the
                // UTC-mode column.
                row[nameof(DeviceStatistics.ModifiedDate)] = BaseDataModel.AdjustToUtc(devices.ModifiedDate);
            }
        }

        return dataTable;
    }

    /// <summary>
    /// Reads one result set. An empty set yields an empty list, not null.
    /// </summary>
    private static ICollection<FloorStatistics> ReadCollection(IDataReader reader)
    {
        List<FloorStatistics> values = [];

        var mapping = GetColumnMapping(reader);

        while (reader.Read())
        {
            var value = ParseEntity(reader, mapping);
            values.Add(value);
        }

        return values;
    }

    /// <summary>
    /// GetOrdinal throws if any of these seven columns is missing from the result, even when there
    /// are no rows.
    /// </summary>
    private static OrdinalColumnMapping GetColumnMapping(IDataRecord reader)
    {
        return new OrdinalColumnMapping
        {
            LocationId = reader.GetOrdinal(nameof(FloorStatistics.LocationId)),
            ManagedDevices = reader.GetOrdinal(nameof(DeviceStatistics.ManagedDevices)),
            ConnectedDevices = reader.GetOrdinal(nameof(DeviceStatistics.ConnectedDevices)),
            TotalDevices = reader.GetOrdinal(nameof(DeviceStatistics.TotalDevices)),
            ModifiedDate = reader.GetOrdinal(nameof(DeviceStatistics.ModifiedDate)),
            TotalCameras = reader.GetOrdinal(nameof(SmartObjectStatistics.TotalCameras)),
            TotalAccessPoints = reader.GetOrdinal(nameof(SmartObjectStatistics.TotalAccessPoints))
        };
    }

    private static FloorStatistics ParseEntity(IDataRecord reader, OrdinalColumnMapping mapping)
    {
        // A null ModifiedDate alone decides that Devices is null, and then the three counts are
        // not read. When the date is present, the counts must be non-null for GetInt32 to succeed.
        var devices = reader.IsDBNull(mapping.ModifiedDate) ? null : new DeviceStatistics
        {
            ConnectedDevices = reader.GetInt32(mapping.ConnectedDevices),
            ManagedDevices = reader.GetInt32(mapping.ManagedDevices),
            TotalDevices = reader.GetInt32(mapping.TotalDevices),
            ModifiedDate = reader.GetDateTime(mapping.ModifiedDate)
        };

        // SmartObjects is always filled, so both totals must be non-null in every row.
        return new FloorStatistics
        {
            LocationId = reader.GetGuid(mapping.LocationId),
            Devices = devices,
            SmartObjects = new SmartObjectStatistics
            {
                TotalCameras = reader.GetInt32(mapping.TotalCameras),
                TotalAccessPoints = reader.GetInt32(mapping.TotalAccessPoints)
            }
        };
    }

    /// <summary>
    /// Holds ordinals looked up once, so each row is read by index instead of by name.
    /// </summary>
    private sealed class OrdinalColumnMapping
    {
        public int LocationId;

        public int ManagedDevices;

        public int ConnectedDevices;

        public int TotalDevices;

        public int ModifiedDate;

        public int TotalCameras;

        public int TotalAccessPoints;
    }
}
