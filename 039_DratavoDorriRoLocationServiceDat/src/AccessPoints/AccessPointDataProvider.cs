/*
 * Sends a batch of imported access points to the AccessPoint_ImportConflictResolution stored
 * procedure and reads back one resolution per returned row.
 * ResolveConflictsForImportedAccessPoints flattens the input into a table-valued parameter through
 * CreateTable and CreatePopulatedTable, with one row per BssId. It then maps each result row
 * through column ordinals that are looked up once per result set. Positions are sent as well-known
 * text strings built by ConvertPositionToString.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

using FluentValidation;

using Microsoft.Extensions.Logging;

using NetTopologySuite.Geometries;

using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjects;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

public class AccessPointDataProvider(IDatabase database, ILogger<IDatabase> logger) : IAccessPointDataProvider
{
    public async Task<BulkAccessPointConflictResolution> ResolveConflictsForImportedAccessPoints(
        IEnumerable<AccessPointDataModel> importedAccessPoints,
        CancellationToken token = default)
    {
        // A null input throws here, but an empty sequence still runs the procedure with an empty
        // table.
        ArgumentNullException.ThrowIfNull(importedAccessPoints);

        // The table is disposed when the method returns, which is after the awaited reader
        // callback has finished.
        using var table = CreatePopulatedTable(importedAccessPoints);

        var command = database.StoredProcedures["AccessPoint_ImportConflictResolution"];
        command.Parameters.Add(
            "Import",
            table,
            SqlDbType.Structured);
        command.Parameters.Add(
            "UnknownSsId",
            "Unknown",
            SqlDbType.NVarChar);
        // The enum is cast to short, so the parameter carries its numeric value rather than its
        // name.
        command.Parameters.Add(
            "DataProviderSourceLookupId",
            (short)SmartObjectDataSource.DataProvider);

        var resolutions = new List<AccessPointConflictResolution>();

        logger.LogDebug("Executing AccessPoint_ImportConflictResolution stored procedure.");

        await command.ExecuteReaderAsync(
            reader =>
            {
                // Ordinals are looked up once before the loop, so a result set that lacks
                // BaseMacAddress, BssId or Action fails before any row is read.
                var ordinal = GetOrdinalColumnMapping(reader, justResult: true);
                while (reader.Read())
                {
                    // A DBNull in either column fails the byte array cast.
                    var baseMacAddress = (byte[])reader.GetValue(ordinal.BaseMacAddress);
                    var bssId = (byte[])reader.GetValue(ordinal.BssId);
                    // Convert.ToInt32 accepts whatever integer type the column returns, such as a
                    // smallint, before the value is cast to the enum, while a DBNull value throws
                    // here.
                    var action = (AccessPointResolution)Convert.ToInt32(reader[ordinal.Action], CultureInfo.InvariantCulture);

                    resolutions.Add(
                        new AccessPointConflictResolution
                        {
                            BaseMacAddress = baseMacAddress,
                            BssId = bssId,
                            Action = action,
                        });
                }
            }, token).ConfigureAwait(false);

        return new BulkAccessPointConflictResolution
        {
            Records = resolutions,
        };
    }

    /// <summary>
    /// The column names and their order must match the table type that the procedure expects for
    /// its Import parameter, because a structured DataTable parameter is sent column by column in
    /// position order.
    /// </summary>
    private static DataTable CreateTable()
    {
        var table = new DataTable("Import");
        table.Columns.Add("BaseMacAddress", typeof(byte[]));
        table.Columns.Add("BssId", typeof(byte[]));
        table.Columns.Add("Name", typeof(string));
        table.Columns.Add("Manufacturer", typeof(string));
        table.Columns.Add("Model", typeof(string));
        table.Columns.Add("SsId", typeof(string));
        table.Columns.Add("ModifiedBy", typeof(Guid));
        table.Columns.Add("Position", typeof(string));
        table.Columns.Add("FloorImageId", typeof(Guid));
        table.Columns.Add("Action", typeof(int));

        return table;
    }

    private static Dictionary<string, int> GetColumnOrdinals(DataTable table)
    {
        // Maps each column name to its position, so for the table built by CreateTable
        // BaseMacAddress is 0 and Action is 9.
        return table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => c.Ordinal);
    }

    /// <summary>
    /// Flattens each access point into one row per BssId. An access point with three BssIds gives
    /// three rows that repeat its name, manufacturer, model and ModifiedBy, and one with no BssIds
    /// adds no rows at all.
    /// </summary>
    private DataTable CreatePopulatedTable(IEnumerable<AccessPointDataModel> importedAccessPoints)
    {
        var table = CreateTable();
        var ordinals = GetColumnOrdinals(table);

        foreach (var importedAccessPoint in importedAccessPoints)
        {
            // Only the first placement is sent; every row of one access point shares its position
            // and floor image. An access point with no placement sends both as null.
            var placement = importedAccessPoint.AccessPointPlacementModels.FirstOrDefault();

            foreach (var bssid in importedAccessPoint.BssIds)
            {
                var row = table.NewRow();
                row[ordinals["BaseMacAddress"]] = importedAccessPoint.BaseMacAddress!;
                row[ordinals["BssId"]] = bssid.BssId!;
                row[ordinals["Name"]] = importedAccessPoint.Name!;
                row[ordinals["Manufacturer"]] = importedAccessPoint.Manufacturer!;
                row[ordinals["Model"]] = importedAccessPoint.Model!;
                row[ordinals["SsId"]] = bssid.SsId!;
                row[ordinals["ModifiedBy"]] = importedAccessPoint.ModifiedBy!;
                row[ordinals["Position"]] = placement is null ? DBNull.Value : ConvertPositionToString(placement.Position);
                row[ordinals["FloorImageId"]] = placement is null ? DBNull.Value : placement.FloorImageId;
                // Every outgoing row starts as Unknown, because the resolutions come back in the
                // result set rather than through this column.
                row[ordinals["Action"]] = AccessPointResolution.Unknown;

                table.Rows.Add(row);
            }
        }

        return table;
    }

    /// <summary>
    /// Produces well-known text, with Z only when it is finite: X 1.5, Y 2, Z NaN gives "POINT (1.5
    /// 2)". The numbers are formatted with the invariant culture, so the decimal separator is always
    /// a dot.
    /// </summary>
    private static string ConvertPositionToString(Point position)
    {
        return double.IsFinite(position.Z) ?
            FormattableString.Invariant($"POINT Z ({position.X} {position.Y} {position.Z})") :
            FormattableString.Invariant($"POINT ({position.X} {position.Y})");
    }

    /// <summary>
    /// With justResult, the fields other than BaseMacAddress, BssId and Action stay 0, which is
    /// itself a valid ordinal, so only those three may be read from that mapping.
    /// </summary>
    private static OrdinalColumnMapping GetOrdinalColumnMapping(IDataReader reader, bool justResult)
    {
        return justResult ? new OrdinalColumnMapping
        {
            BaseMacAddress = reader.GetOrdinal("BaseMacAddress"),
            BssId = reader.GetOrdinal("BssId"),
            Action = reader.GetOrdinal("Action"),
        } : new OrdinalColumnMapping
        {
            BaseMacAddress = reader.GetOrdinal("BaseMacAddress"),
            BssId = reader.GetOrdinal("BssId"),
            Name = reader.GetOrdinal("Name"),
            Manufacturer = reader.GetOrdinal("Manufacturer"),
            Model = reader.GetOrdinal("Model"),
            SsId = reader.GetOrdinal("SsId"),
            ModifiedBy = reader.GetOrdinal("ModifiedBy"),
            Position = reader.GetOrdinal("Position"),
            FloorImageId = reader.GetOrdinal("FloorImageId"),
            Action = reader.GetOrdinal("Action"),
        };
    }

    private record struct OrdinalColumnMapping
    {
        public int BaseMacAddress;
        public int BssId;
        public int Name;
        public int Manufacturer;
        public int Model;
        public int SsId;
        public int ModifiedBy;
        public int Position;
        public int FloorImageId;
        public int Action;
    }
}
