namespace Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position.Connections;

/// <summary>
/// Service for DRATAVO MobiControl connection IDs.
/// </summary>
public interface IMobiControlConnectionService
{
    /// <summary>
    /// Gets the DRATAVO MobiControl connection ID for the provided installation ID.
    /// </summary>
    /// <param name="mcInstallationId">The installation ID.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The connection ID.</returns>
    Task<int?> GetMcConnectionId(Guid mcInstallationId, CancellationToken token);
}
