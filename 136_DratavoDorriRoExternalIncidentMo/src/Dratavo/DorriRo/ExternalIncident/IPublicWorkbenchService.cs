/*
 * Declares the asynchronous contract for workbench work driven by an external incident
 * integration. Every member except GetLaunchActionTypeThrowing is asynchronous and takes the
 * caller's ClaimsIdentity. Most members address a workbench by Guid, in which activities, devices
 * and attachments are read, upserted, associated or deleted. Five members take a setSynced flag
 * that defaults to true, so callers that omit it pass true.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident;

public interface IPublicWorkbenchService
{
    Task<WorkbenchLaunchUrlResult> ExternalCreateOrGetWorkbench(IntegrationType type, ClaimsIdentity identity, WorkbenchLaunchUrlRequest launchUrlRequest);

    /// <summary>
    /// This is the only synchronous member and the only one without an identity; it maps a string
    /// to a WorkbenchActionType.
    /// </summary>
    WorkbenchActionType GetLaunchActionTypeThrowing(string actionType);

    Task<int> DeleteExternalActivities(ClaimsIdentity identity, IReadOnlyCollection<Guid> activityReferenceIds, Guid workbenchId);

    Task<ExternalExportResult> ExportExternalWorkbench(ClaimsIdentity identity, Guid workbenchId, SyncMode syncMode);

    Task<DevicesAssociationResult> AssociateExternalDevices(ClaimsIdentity identity, Guid workbenchId, IEnumerable<string> mcDeviceIds, bool setSynced = true);

    Task<DevicesAssociationResult> DisassociateExternalDevices(ClaimsIdentity identity, Guid workbenchId, IEnumerable<string> mcDeviceIds);

    Task<IReadOnlyCollection<ExternalDeviceModel>> GetExternalDevices(ClaimsIdentity identity, Guid workbenchId, IReadOnlyCollection<string> mcDeviceIds, bool setSynced = true);

    /// <summary>
    /// Takes a launch id rather than a workbench id, and returns the session reference id, action
    /// type, action parameter and watermark.
    /// </summary>
    Task<WorkbenchSessionCreationResult> ExternalCreateLaunchSession(Guid launchId, ClaimsIdentity identity);

    Task<IReadOnlyCollection<ActivityEntity>> CreateUpdateExternalActivities(ClaimsIdentity identity, Guid workbenchId, IReadOnlyList<ExternalActivityUpsertRequest> requests, bool setSynced = true);

    Task<IReadOnlyCollection<ActivityEntity>> GetExternalActivities(ClaimsIdentity identity, Guid workbenchId, IReadOnlyCollection<Guid> activityReferenceIds, bool setSynced = true);

    Task<Attachment?> GetSingleAttachment(ClaimsIdentity identity, Guid activityId, Guid workbenchId);

    Task<WorkbenchData> GetWorkbenchData(Guid workbenchId, ClaimsIdentity identity, SyncMode syncMode, ExternalIncidentSyncSettings syncConfig, bool setSynced = true);
}
