/*
 * Loads offline device positions for a session through stored procedures. One overload covers
 * positions up to a given time, the other a start-to-end range. Both hand the reader to
 * ReadCollection, which resolves the column ordinals once and maps each row. Null coordinates and
 * times stay null. The class implements both the provider and the repository interfaces, so either
 * can be served by it directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

/// <summary>
/// Delegate to the database for live view position data.
/// </summary>
internal class LiveViewPositionDataProvider : ILiveViewPositionDataProvider, ILiveViewPositionRepository
{
    private readonly IDatabase _database;

    public LiveViewPositionDataProvider(IDatabase database)
    {
        _database = database;
    }

    public async Task<IReadOnlyCollection<OfflineDevicePositionData>> GetOfflinePositionData(int sessionId, DateTime toDate, CancellationToken token = default)
    {
        // Parameter names must match those the procedure declares: SessionId and ToTime here, and
        // SessionId, StartTime and EndTime in the range overload.
        var command = _database.StoredProcedures["[ls_GetOfflineDevicePositions]"];
        command.Parameters.Add("SessionId", sessionId);
        command.Parameters.Add("ToTime", toDate);

        // ReadCollection builds the whole list inside the callback, so the returned collection
        // does not depend on the open reader.
        return await command.ExecuteReaderAsync(ReadCollection, token);
    }

    public async Task<IReadOnlyCollection<OfflineDevicePositionData>> GetOfflinePositionData(int sessionId, DateTime startTime, DateTime endTime, CancellationToken token = default)
    {
        var command = _database.StoredProcedures["[ls_GetBulkOfflineDevicePositions]"];
        command.Parameters.Add("SessionId", sessionId);
        command.Parameters.Add("StartTime", startTime);
        command.Parameters.Add("EndTime", endTime);

        return await command.ExecuteReaderAsync(ReadCollection, token);
    }

    /// <summary>
    /// An empty result set yields an empty list; the ordinals are still resolved from the schema
    /// first.
    /// </summary>
    private static IReadOnlyCollection<OfflineDevicePositionData> ReadCollection(IDataReader reader)
    {
        var result = new List<OfflineDevicePositionData>();
        var mapping = GetColumnMapping(reader);
        while (reader.Read())
        {
            result.Add(ParseEntity(reader, mapping));
        }

        return result;
    }

    /// <summary>
    /// GetOrdinal throws if any of the five columns is missing from the result set.
    /// </summary>
    private static OrdinalColumnMapping GetColumnMapping(IDataRecord reader)
    {
        return new OrdinalColumnMapping
               {
                   McDeviceId = reader.GetOrdinal("McDeviceId"),
                   DeviceName = reader.GetOrdinal("DeviceName"),
                   Latitude = reader.GetOrdinal("Latitude"),
                   Longitude = reader.GetOrdinal("Longitude"),
                   EventTime = reader.GetOrdinal("EventTime")
               };
    }

    private static OfflineDevicePositionData ParseEntity(IDataRecord reader, OrdinalColumnMapping mapping)
    {
        // Bulk query uses float instead of double so Convert not GetDouble
        return new OfflineDevicePositionData
               {
                   McDeviceId = reader.GetString(mapping.McDeviceId),
                   DeviceName = reader.GetString(mapping.DeviceName),
                   Longitude = reader.IsDBNull(mapping.Longitude) ? null : Convert.ToDouble(reader.GetValue(mapping.Longitude), CultureInfo.InvariantCulture),
                   Latitude = reader.IsDBNull(mapping.Latitude) ? null : Convert.ToDouble(reader.GetValue(mapping.Latitude), CultureInfo.InvariantCulture),
                   TimeStamp = reader.IsDBNull(mapping.EventTime) ? null : reader.GetDateTime(mapping.EventTime)
               };
    }

    /// <summary>
    /// Holds the five column ordinals so ParseEntity can read by index instead of by name on every
    /// row.
    /// </summary>
    private record struct OrdinalColumnMapping
    {
        public int McDeviceId;
        public int DeviceName;
        public int Latitude;
        public int Longitude;
        public int EventTime;
    }
}
