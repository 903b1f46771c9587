using System.Linq.Expressions;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

/// <summary>
/// Operations handling for the last known position table.
/// </summary>
public interface ILastKnownPositionRepository
{
    /// <summary>
    /// Gets a list of devices nearby the search origin location within the specified search range. The results contain the (x, y, z) coordinates and
    /// floorid for each device.
    /// </summary>
    /// <param name="searchRequest">Contains information (search origin, search shape, and device ids) about the search.</param>
    /// <param name="cancellationToken"> Token to cancel the operation.</param>
    Task<IReadOnlyList<NearbyIndoorPosition>> GetNearbyIndoorPositions(SearchNearbyDevicesRequest searchRequest, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the last known indoor position for the specified device id.
    /// </summary>
    /// <param name="mcDeviceId">The device id.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    Task<IndoorPosition?> GetLastKnownIndoorPosition(string mcDeviceId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets a list of indoor positions for the specified device ids.
    /// </summary>
    /// <param name="mcDeviceIds">Ids of devices to get positions for.</param>
    /// <param name="token">Cancellation Token.</param>
    /// <returns>List of indoor positions.</returns>
    Task<IReadOnlyList<IndoorPosition>> GetAllLastKnownIndoorPositions(IEnumerable<string> mcDeviceIds, CancellationToken token);

    /// <summary>
    /// Inserts or updates the last known position data provided.
    /// </summary>
    /// <param name="items">Position data points to insert or update.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>True if the operation succeeds, false otherwise (always true since exception will be thrown if failure occurs).</returns>
    Task<bool> ProcessNewData(IEnumerable<LastKnownPosition> items, CancellationToken cancellationToken);

    /// <summary>
    /// Clears out expired position data outside provided time interval in seconds, i.e. entries that were last updated before the interval expires.
    /// </summary>
    /// <param name="intervalSeconds">Time interval in seconds before data is considered expired.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The number of deleted last known position rows.</returns>
    Task<int> DeleteExpiredData(int intervalSeconds, CancellationToken token);
}
