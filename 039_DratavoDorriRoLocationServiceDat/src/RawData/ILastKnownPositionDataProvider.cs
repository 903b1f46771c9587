using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

/// <summary>
/// Defines a contract for working with the last known position table.
/// </summary>
internal interface ILastKnownPositionDataProvider
{
    /// <summary>
    /// Deletes the expired positions based on the given interval.
    /// </summary>
    /// <param name="intervalSeconds">Time interval since last update in seconds after which data is expired.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>Count of expired data.</returns>
    Task<int> DeleteExpiredData(int intervalSeconds, CancellationToken token);

    /// <summary>
    /// Processes a list of position data, inserts and/or updates them.
    /// Clears existing data related to geosegment.
    /// </summary>
    /// <param name="items">List of the incoming position data.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>True if operation succeeds, otherwise false.</returns>
    Task<bool> ProcessNewData(IEnumerable<LastKnownPosition> items, CancellationToken token);

    /// <summary>
    /// Gets the indoor position view (X and Y values) given a device id and MC connection id.
    /// </summary>
    /// <param name="mcDeviceId">MC device id for device.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>The indoor position view of the device if found, null otherwise.</returns>
    Task<IndoorPosition?> GetPosition(string mcDeviceId, CancellationToken token);

    /// <summary>
    /// Gets a list of the indoor position (X and Y values) given a list of device ids.
    /// </summary>
    /// <param name="mcDeviceIds">MC device id for the devices.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>A list of the indoor position view for the devices.</returns>
    Task<IReadOnlyList<IndoorPosition>> GetAllPositions(IEnumerable<string> mcDeviceIds, CancellationToken token);

    /// <summary>
    /// Gets the indoor position with the additional info (X, Y, Z values, floorId).
    /// </summary>
    /// <param name="searchRequest">Contains information (search origin, search shape, and device ids) about the search.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>The indoor position with the additional info of the device if found, null otherwise.</returns>
    Task<IReadOnlyList<NearbyIndoorPosition>> SearchPositions(SearchNearbyDevicesRequest searchRequest, CancellationToken token);
}
