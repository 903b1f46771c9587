namespace Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;

/// <summary>
/// Defines a contract for the McConnection table.
/// </summary>
public interface IMcConnectionDataProvider
{
    /// <summary>
    /// Gets all the McConnections.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<ICollection<McConnectionInfo>> GetAllMcConnections(CancellationToken cancellationToken);

    /// <summary>
    /// Gets a single McConnection by its installation id.
    /// </summary>
    /// <param name="mcInstallationId">McConnection installationId.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<int?> GetMcConnectionIdByMcInstallationId(Guid mcInstallationId, CancellationToken cancellationToken);
}
