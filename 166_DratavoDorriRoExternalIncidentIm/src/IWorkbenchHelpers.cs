using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;
using System.Security.Claims;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

/// <summary>
/// Defines a helper class for common workbench tasks
/// </summary>
public interface IWorkbenchHelpers
{
    /// <summary>
    /// Throws a UnauthorizedAccessException if a user identity and/or dorriro session is missing
    /// </summary>
    /// <param name="identity">User identity</param>
    /// <param name="userId">Returns the userId</param>
    /// <param name="dorriroSessionId">Returns the dorriroSessionId. If not found this will return Guid.Default</param>
    void CheckUserClaims(ClaimsIdentity identity, out Guid userId, out Guid dorriroSessionId);

    /// <summary>
    /// Creates a workbench session and then save to DB. Throws an exception when failure.
    /// </summary>
    /// <param name="externalSessionDetails">External session details</param>
    /// <param name="identity">User identity</param>
    /// <param name="workbenchId">Workbench reference Id</param>
    /// <param name="externalUrl">External URL associated with the session.</param>
    /// <returns>Created workbench session</returns>
    Task<WorkbenchSession> CreateWorkbenchSessionThrowing(ExternalSessionDetails externalSessionDetails, ClaimsIdentity identity, Guid workbenchId, string? externalUrl = null);

    /// <summary>
    /// Retrieves the external incident server record by type and URL.
    /// </summary>
    /// <param name="serverType">The type of integration to look up.</param>
    /// <param name="externalUrl">The external URL to match against the server hostname.</param>
    /// <returns>The matching <see cref="ExternalIncidentServer"/>.</returns>
    Task<ExternalIncidentServer> GetServerRecordThrowing(IntegrationType serverType, Uri externalUrl);

    /// <summary>
    /// Reconcile work bench and its ticket.
    /// </summary>
    /// <param name="externalSessionDetails">Details from external session to reconcile</param>
    /// <param name="server">Server the session originated from</param>
    /// <param name="identity">User in context</param>
    /// <param name="reconcileMode">Reconcilie mode</param>
    /// <param name="ticketReferenceId">Optional ticket reference id; used for reconciling when mode is Ticket</param>
    Task<ReconcileWorkbenchResult> UpsertWorkbenchThrowing(ExternalSessionDetails externalSessionDetails, ExternalIncidentServer server,
                                                    ClaimsIdentity identity, ReconcileMode reconcileMode, Guid? ticketReferenceId = null);

    /// <summary>
    /// Ensures the sync lock of a ticket for a user.
    /// </summary>
    /// <param name="ticketId">The ticket id</param>
    /// <param name="userId">The user id</param>
    Task EnsureTicketSyncLockThrowing(int ticketId, Guid userId);

    /// <summary>
    /// Checks if the external integration is enabled and has proper sync settings
    /// </summary>
    ExternalIncidentSyncSettings ValidateSyncEnabledThrowing();

    /// <summary>
    /// Checks if the user in claims identity has admin privileges
    /// </summary>
    /// <param name="identity">User in context</param>
    /// <param name="serverRecord">Optional server record to compare the session report url. Required for BMC Helix</param>
    Task<bool> CheckWorkbenchPermissionsThrowing(ClaimsIdentity identity, ExternalIncidentServer serverRecord);

    /// <summary>
    /// Gets the <see cref="ExternalIncidentServer"/> of <paramref name="ticketGroup"/>
    /// </summary>
    /// <param name="ticketGroup">The ticket group Id</param>
    Task<ExternalIncidentServer> GetServerByTicketGroup(int ticketGroup);

    /// <summary>
    /// Gets the corresponding device model for each id in <paramref name="mcDeviceIds"/>
    /// </summary>
    /// <param name="claimsIdentity">Client's claims identity</param>
    /// <param name="mcDeviceIds">Enumerable of ids</param>
    /// <returns>Enumerable of corresponding DeviceModels</returns>
    Task<IEnumerable<DeviceModel>> GetDeviceInfo(ClaimsIdentity claimsIdentity, IEnumerable<string> mcDeviceIds);

    /// <summary>
    /// Gets devices associated with a ticket filtered by their mcDeviceIds. sorted by expiration time in descending order
    /// </summary>
    /// <param name="ticketId">The ticket id</param>
    /// <param name="filter">The device ids to filter by</param>
    /// <param name="workbenchReferenceId">The workbench ReferenceId requesting information.</param>
    Task<AssociatedDevice[]> GetAssociatedDevicesFiltered(int ticketId, IReadOnlySet<string> filter, Guid workbenchReferenceId);

    /// <summary>
    /// Checks if the user in the claims identity has the specified access rights for a specific ticket group.
    /// </summary>
    /// <param name="identity">User's claims identity</param>
    /// <param name="ticketGroup">The ticket group id</param>
    /// <param name="requiredPermissions">Array of required access rights strings to check</param>
    /// <returns>Boolean indicating if the user has the required permissions or not</returns>
    Task<bool> HasAccess(ClaimsIdentity identity, int ticketGroup, params string[] requiredPermissions);
}
