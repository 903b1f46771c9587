namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
///     Represents an entry in the launch cache which contains the external service URL for the workbench along with the
///     workbench action to perform upon open.
/// </summary>
/// <param name="WorkbenchId">The ID of the workbench.</param>
/// <param name="ExternalTicketUrl">The URL of the external service.</param>
/// <param name="ExpirationTime">The time until which the entry is valid.</param>
/// <param name="WorkbenchActionType">The type of workbench action to perform upon open.</param>
/// <param name="WorkbenchActionParameter">
///     The parameter that is passed to the workbench action. Acceptable values depends on
///     <paramref name="WorkbenchActionType"/>.
/// </param>
public record LaunchCacheEntry
{
    public required Guid WorkbenchId { get; init; }
    /// <summary>
    /// Unlike the other members, the URL and parameter are optional and may be null; the entry
    /// should be treated as invalid once ExpirationTime has passed.
    /// </summary>
    public string ExternalTicketUrl { get; init; }
    public required DateTime ExpirationTime { get; init; }
    /// <summary>
    /// Decides which values WorkbenchActionParameter may hold.
    /// </summary>
    public required WorkbenchActionType WorkbenchActionType { get; init; }
    public string WorkbenchActionParameter { get; init; }
}
