namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;

/// <summary>
/// A service to filter out events of unknown floors.
/// </summary>
public interface IValidFloorEventFilter
{
    /// <summary>
    /// Resolves a floor internal Id using a floor's incoming id.
    /// </summary>
    /// <param name="incomingId">The floor's incoming id</param>
    /// <param name="dataProviderId">The Id of the data provider</param>
    /// <param name="token">A cancellation token</param>
    /// <returns>The internal floor's id or default value if it doesn't exist.</returns>
    public Task<Guid?> GetFloorInternalId(string incomingId, Guid dataProviderId, CancellationToken token = default);
}
