using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

/// <summary>
///  Loading the offline historical position data from the database for the live view.
/// </summary>
public interface ILiveViewPositionRepository
{
    /// <summary>
    /// Gets the offline position data of the session up to the given date.
    /// </summary>
    /// <param name="sessionId">The session id.</param>
    /// <param name="toDate">Time range end.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IReadOnlyCollection<OfflineDevicePositionData>> GetOfflinePositionData(int sessionId, DateTime toDate, CancellationToken token = default);

    /// <summary>
    /// Gets the offline position data of the session within the time range.
    /// </summary>
    /// <param name="sessionId">The session id.</param>
    /// <param name="startTime">Time range start.</param>
    /// <param name="endTime">Time range end.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IReadOnlyCollection<OfflineDevicePositionData>> GetOfflinePositionData(int sessionId, DateTime startTime, DateTime endTime, CancellationToken token = default);
}
