namespace Dratavo.DorriRo.LocationService.Database.Access.DbVersions;

/// <summary>
/// Repository for operations handling for the Schemaversion table.
/// </summary>
public interface ISchemaVersionRepository
{
    /// <summary>
    /// Get the current database version.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<string> GetDbVersion(CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the start marker.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task RemoveStartMarker(CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds the start marker.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task AddStartMarker(CancellationToken cancellationToken = default);
}
