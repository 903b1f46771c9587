using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Service.Contracts.Activity;

using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.ExternalIncident
{
    /// <summary>
    /// Contract between a help-desk session in an external ticketing system and the workbench;
    /// implementations carry the rules, so only what the signatures show is fixed here.
    /// </summary>
    public interface IWorkbenchService
    {
        /// <summary>
        /// A session is found by three ids together: the user, the DorriRo session and the
        /// reference id of the external session.
        /// </summary>
        Task<WorkbenchSession> GetWorkbenchSession(System.Guid userId, System.Guid dorriroSessionId, System.Guid sessionReferenceId);

        /// <summary>
        /// Create but if it already exists, will simply update the WorkbenchSessionConnectionModel
        /// </summary>
        /// <param name="type">The external system type</param>
        /// <param name="identity">User's identity</param>
        /// <param name="externalSessionId">External session Id</param>
        /// <param name="externalUrl">url of the workbench that was used to create session on DorriRo</param>
        Task<WorkbenchSessionCreationResult> CreateOrGetWorkbench(
            IntegrationType type,
            ClaimsIdentity identity,
            string externalSessionId,
            System.Uri externalUrl);

        /// <param name="referenceId">Session id from external system</param>
        Task<ActivityModel> CreateActivity(ClaimsIdentity identity, System.Guid referenceId, ActivityModel activity);

        /// <summary>
        /// Passing no permissions yields an empty array, so only the access check without extra
        /// permissions applies.
        /// </summary>
        Task<bool> HasAccess(ClaimsIdentity identity, System.Guid referenceId, params string[] requiredPermissions);

        /// <summary>
        /// Returns a count as an int; the signature does not say whether zero means nothing was
        /// removed.
        /// </summary>
        Task<int> DeleteActivitySyncing(WorkbenchSession session, System.Guid activityId);

        /// <summary>
        /// Null when the session has no recorded sync time.
        /// </summary>
        Task<System.DateTime?> GetWorkbenchLastSyncTime(WorkbenchSession session);
        /// <summary>
        /// The watermark goes with the sync so a stale value can be told apart; SyncFailReason has
        /// WatermarkOutdated for that case.
        /// </summary>
        Task<BulkSyncResult> SyncActivities(WorkbenchSession session, IReadOnlySet<System.Guid> activityIdsFilter, int watermark);
        Task<IReadOnlyCollection<SyncStatusResult>> GetActivityStatus(WorkbenchSession session);

        /// <summary>
        /// Unlike activity sync, device sync also takes the caller's identity, matching the
        /// DeviceSyncPermissionMissing fail reason.
        /// </summary>
        Task<BulkSyncResult> SyncAssociatedDevices(ClaimsIdentity claimsIdentity, WorkbenchSession session, IReadOnlySet<string> deviceIdsFilter, int watermark);

        Task<int> DisassociateDeviceSyncing(WorkbenchSession session, string deviceId);

        Task<IReadOnlyCollection<SyncStatusResult>> GetDeviceStatus(ClaimsIdentity claimsIdentity, WorkbenchSession session);
        Task<WorkbenchWatermark> GetWatermark(System.Guid userId, System.Guid dorriroSessionId, System.Guid sessionReferenceId);
        Task<WorkbenchWatermark> UpdateWatermark(System.Guid userId, System.Guid dorriroSessionId, System.Guid sessionReferenceId);
        Task UpdateWorkbenchWithExternalDevices(System.Guid userId, WorkbenchSession session);
        Task UpdateWorkbenchSessionExternalWatermark(WorkbenchSession session);
        /// <summary>
        /// Checks a caller's watermark against the one stored for the ticket reference before work
        /// relies on it.
        /// </summary>
        Task<bool> CheckWatermark(System.Guid ticketReferenceId, int watermark);
        Task<IntegrationType> GetServerType(System.Guid workbenchSessionReferenceId, ClaimsIdentity identity);
    }
}
