/*
 * Exposes the external-incident workbench operations to integration clients: launching a workbench
 * from an external ticket, reading, creating and deleting activities, associating devices, and
 * exporting workbench data for sync. A launch takes two calls. ExternalCreateOrGetWorkbench
 * upserts the workbench and stores a launch entry in the distributed cache under a new GUID, and
 * ExternalCreateLaunchSession consumes that entry to open a session. Most public methods first
 * require the feature to be enabled, then check that the caller's client_id matches the
 * workbench's active server and that the caller holds the needed permissions on the workbench's
 * group. They then resolve the workbench to its ticket id before reading or writing through the
 * ticket service. Read paths can mark the returned activities and devices as synchronized, and
 * writes that change data move the workbench watermark forward.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Transactions;
using log4net;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using Dratavo.DorriRo.ExternalIncident.Implementation.Providers;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Framework.Client;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Ticket.Model;
#nullable disable

namespace Dratavo.DorriRo.ExternalIncident.Implementation
{
    /// <summary>
    /// Implements IPublicWorkbenchService on top of injected collaborators; every field is readonly
    /// and set once in the constructor, so no mutable state lives in the instance itself.
    /// </summary>
    internal class PublicWorkbenchService : IPublicWorkbenchService
    {
        private const int readCommittedIsolationIndex = 1;
        private const int serializableIsolationIndex = 2;
        /// <summary>
        /// Ticket-level store used for activity lookups and writes, sync-status updates, device
        /// disassociation, device snapshots and attachments, always addressed by the integer ticket
        /// id resolved from a workbench.
        /// </summary>
        private readonly Dratavo.DorriRo.Service.Ticket.IXSightTicketService dorriroTicketService;
        private readonly IExternalIncidentConfigurationService externalIncidentConfigurationService;
        /// <summary>
        /// Holds the short-lived launch entries between the two launch calls, keyed by the launch
        /// GUID's default string form.
        /// </summary>
        private readonly IDistributedCache distributedCache;
        private readonly IWorkbenchProvider workbenchProvider;
        /// <summary>
        /// Shared helpers for claim checks, server lookup, workbench upsert, the ticket sync lock,
        /// device info and permission checks.
        /// </summary>
        private readonly IWorkbenchHelpers workbenchHelpers;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PublicWorkbenchService));

        public PublicWorkbenchService(
            IWorkbenchProvider workbenchProvider,
            Dratavo.DorriRo.Service.Ticket.IXSightTicketService dorriRoTicketService,
            IExternalIncidentConfigurationService externalIncidentConfigurationService,
            IDistributedCache distributedCache,
            IWorkbenchHelpers workbenchHelpers)
        {
            this.dorriroTicketService = dorriRoTicketService;
            this.externalIncidentConfigurationService = externalIncidentConfigurationService;
            this.distributedCache = distributedCache;
            this.workbenchProvider = workbenchProvider;
            this.workbenchHelpers = workbenchHelpers;
        }

        /// <summary>
        /// Converts the raw action string with the same extension used when
        /// ExternalCreateOrGetWorkbench builds a launch entry, so both paths map strings to action
        /// types the same way.
        /// </summary>
        public WorkbenchActionType GetLaunchActionTypeThrowing(string? actionType)
            => actionType.ToWorkbenchActionType();

        /// <summary>
        /// Second launch step. Redeems a launch id issued by ExternalCreateOrGetWorkbench for a
        /// workbench session and returns the session reference, the watermark and the launch action
        /// stored with the id.
        /// </summary>
        public async Task<WorkbenchSessionCreationResult> ExternalCreateLaunchSession(Guid launchId, ClaimsIdentity identity)
        {
            // Claim validation runs before the launch id or feature flag is examined, so bad
            // claims fail first; the userId and clientId it yields are not used further in this
            // method.
            workbenchHelpers.CheckUserClaims(identity, out var userId, out var clientId);

            if (launchId == Guid.Empty)
            {
                Logger.WarnFormat("Invalid {0}", launchId);
                throw new ArgumentException(nameof(launchId));
            }
            externalIncidentConfigurationService.EnsureFeatureEnabled();

            // The key is launchId.ToString(), the same form ExternalCreateOrGetWorkbench writes,
            // so any GUID formatting change must be made in both places.
            var workbench = await distributedCache.GetClassAsync<LaunchCacheEntry>(launchId.ToString());

            // An id that was never issued, has been evicted by the cache's sliding expiry, or was
            // already redeemed all end here with the same message-less SecurityException.
            if (workbench == null)
            {
                Logger.WarnFormat("LaunchId {0} does not exist, expired or used", launchId);
                throw new SecurityException();
            }

            // The entry is removed before the expiry check and before the session is created, so a
            // later call with the same id finds nothing, even if this call goes on to throw.
            await distributedCache.RemoveAsync(launchId.ToString());
            // The stored ExpirationTime is one minute after issue, while the cache entry slides
            // for two minutes. Example: issued at t and redeemed at t plus 90 seconds, the entry
            // can still be cached but is rejected here.
            if (workbench.ExpirationTime < DateTime.UtcNow)
            {
                Logger.WarnFormat("LaunchId {0} expired", launchId);
                throw new SecurityException();
            }
            // The placeholder session-details record serves as the details template; the workbench
            // id and external ticket URL come from the cached entry, and the caller comes from
            // identity.
            var session = await workbenchHelpers.CreateWorkbenchSessionThrowing(
                ExternalIncidentConstants.ExternalSessionDetailsPlaceholder,
                identity,
                workbench.WorkbenchId,
                workbench.ExternalTicketUrl);
            if (session == null)
            {
                throw new InvalidOperationException($"Failed to launch session with id {launchId}");
            }

            // The watermark is read by the session's ticket reference id; the action type and
            // parameter replay what the caller asked for when the launch id was issued.
            var result = new WorkbenchSessionCreationResult
            {
                SessionReferenceId = session.ReferenceId,
                Watermark = await workbenchProvider.GetWatermark(session.TicketReferenceId),
                WorkbenchActionType = workbench.WorkbenchActionType,
                WorkbenchActionParameter = workbench.WorkbenchActionParameter,
            };

            return result;
        }

        /// <summary>
        /// First launch step. Validates the request, upserts the workbench for the external ticket
        /// on the matching server, and issues a launch id that the caller redeems through
        /// ExternalCreateLaunchSession.
        /// </summary>
        public async Task<WorkbenchLaunchUrlResult> ExternalCreateOrGetWorkbench(IntegrationType type, ClaimsIdentity identity, WorkbenchLaunchUrlRequest launchUrlRequest)
        {
            // Only the ExternalIncidents integration is accepted; the exception message is the
            // literal text "IntegrationType", not the value passed.
            if (type != IntegrationType.ExternalIncidents)
            {
                throw new ArgumentException(nameof(IntegrationType));
            }

            externalIncidentConfigurationService.EnsureFeatureEnabled();

            // With no ReconcileConfig the device list is reconciled as ReplaceOrAdd; when one is
            // given, its Mode is converted with the ToReconcileMode extension.
            var reconcileMode = launchUrlRequest.ReconcileConfig != null
                ? launchUrlRequest.ReconcileConfig.Mode.ToReconcileMode()
                : ReconcileMode.ReplaceOrAdd;

            // A missing config and a config without ids both give an empty device list.
            var mcDeviceIds = launchUrlRequest.ReconcileConfig?.McDeviceIds ?? [];

            Uri externalTenantUri;
            // Any failure to build the Uri, including a null string, is rethrown as a plain
            // ArgumentException, and the original exception is not attached.
            try
            {
                externalTenantUri = new Uri(launchUrlRequest.ExternalTenantUrl);
            }
            catch (Exception)
            {
                throw new ArgumentException("Invalid ExternalTenantUrl");
            }

            // The server record found for this integration type and tenant URL is passed to the
            // upsert and supplies the Url written to the log below.
            var server = await workbenchHelpers.GetServerRecordThrowing(type, externalTenantUri);

            // The with expression copies the placeholder record, so the shared constant is left as
            // it is while the ticket name, ticket id and devices are set for this request only.
            var workbench = ExternalIncidentConstants.ExternalSessionDetailsPlaceholder with
            {
                ExternalTicketName = launchUrlRequest.ExternalTicket?.ExternalTicketName,
                ExternalTicketId = launchUrlRequest.ExternalTicket?.ExternalTicketId,
                AssociatedDevices = mcDeviceIds,
            };

            // The request's WorkbenchId is passed through to the helper; the WorkbenchId and
            // ReconcileResult it returns are what the caller receives.
            var updateResult = await workbenchHelpers.UpsertWorkbenchThrowing(
                workbench,
                server,
                identity,
                reconcileMode,
                launchUrlRequest.WorkbenchId);

            // A fresh GUID becomes the cache key that the caller must present to
            // ExternalCreateLaunchSession.
            var launchId = Guid.NewGuid();

            // UTC now plus one minute. The caller receives it as ExpiresAt, and
            // ExternalCreateLaunchSession compares against it when the id is redeemed.
            var expirationTime = DateTime.UtcNow;
            expirationTime = expirationTime.AddMinutes(1);
            // The cache entry has a two-minute sliding expiration, longer than the one-minute
            // ExpirationTime, so the stored time is the stricter limit. When the request has no
            // LaunchAction, the action type falls back to Unknown and the parameter is null.
            await distributedCache.SetClassAsync(
                launchId.ToString(),
                new LaunchCacheEntry
                {
                    ExpirationTime = expirationTime,
                    ExternalTicketUrl = launchUrlRequest.ExternalTicket?.ExternalTicketUrl,
                    WorkbenchId = updateResult.WorkbenchId,
                    WorkbenchActionType = launchUrlRequest.LaunchAction?.Type.ToWorkbenchActionType() ??
                                          WorkbenchActionType.Unknown,
                    WorkbenchActionParameter = launchUrlRequest.LaunchAction?.Target,
                },
                new DistributedCacheEntryOptions
                {
                    SlidingExpiration = TimeSpan.FromMinutes(2),
                });

            Logger.InfoFormat(
                "Mapped external ticket {0} ({1}) from {2} to workbench {3}.",
                launchUrlRequest.ExternalTicket?.ExternalTicketId,
                launchUrlRequest.ExternalTicket?.ExternalTicketName,
                server.Url, updateResult.WorkbenchId);

            var response = new WorkbenchLaunchUrlResult
            {
                LaunchId = launchId,
                ExpiresAt = expirationTime,
                WorkbenchId = updateResult.WorkbenchId,
                DeviceReconcileResult = updateResult.ReconcileResult
            };

            return response;
        }

        /// <summary>
        /// Returns the workbench ticket's activities, optionally narrowed to the given reference
        /// ids, and by default marks them synchronized and moves the watermark.
        /// </summary>
        public async Task<IReadOnlyCollection<ActivityEntity>> GetExternalActivities(
            ClaimsIdentity identity,
            Guid workbenchId,
            IReadOnlyCollection<Guid> activityReferenceIds,
            bool setSynced = true)
        {
            externalIncidentConfigurationService.EnsureFeatureEnabled();
            await ValidateWorkbenchAccessThrowing(workbenchId, identity);
            // No extra permissions are passed, so only EiViewWorkbench is required for this read.
            await HasPermissionsThrowing(identity, workbenchId);

            if (workbenchId == Guid.Empty)
            {
                throw new ArgumentException(nameof(workbenchId));
            }

            // Each workbench maps to an integer ticket id; a null result means the workbench has
            // no ticket and the call stops here.
            var ticketId = await workbenchProvider.GetTicketIdByWorkbenchId(workbenchId);
            if (!ticketId.HasValue)
            {
                throw new InvalidOperationException($"{workbenchId} could not be fetched.");
            }

            Logger.InfoFormat("Getting activities for workbench {0}", workbenchId);

            // SyncMode.All with no sync config applies no filtering, so every activity returned by
            // the reference-id lookup comes back, whether or not it was synced before.
            var activityEntities = await FetchFilteredActivities(
                ticketId.Value,
                activityReferenceIds,
                syncMode: SyncMode.All,
                setSynced: setSynced);

            // The watermark moves only when setSynced is on and at least one activity was returned
            // and marked.
            if (setSynced && activityEntities.Length > 0)
            {
                await workbenchProvider.UpdateWatermark(workbenchId);
            }

            return activityEntities.ToList();
        }

        /// <summary>
        /// Creates or updates each requested note or device-snapshot activity on the workbench's
        /// ticket, each in its own transaction scope, then re-reads and returns the saved
        /// activities.
        /// </summary>
        public async Task<IReadOnlyCollection<ActivityEntity>> CreateUpdateExternalActivities(
            ClaimsIdentity identity,
            Guid workbenchId,
            IReadOnlyList<ExternalActivityUpsertRequest> requests,
            bool setSynced = true)
        {
            externalIncidentConfigurationService.EnsureFeatureEnabled();

            // Resolves the acting user (see ValidateCallerPermissionsAndGetUserIdentity); that
            // user id is passed to the sync-lock check and to the activity write.
            var (userId, clientId) = await ValidateCallerPermissionsAndGetUserIdentity(identity, workbenchId);

            // If any request is a note, EiCreateEditNote is required on top of
            // EiCreateEditActivity. Types are trimmed and compared case-insensitively, as in
            // ValidateRequests. Example: types "devicesnapshot" and " Note " together require both
            // permissions.
            var requiredPermissions = requests.Any(r => r.Type.Trim().Equals("note", StringComparison.OrdinalIgnoreCase))
                ? new[] { "EiCreateEditActivity", "EiCreateEditNote" }
                : new[] { "EiCreateEditActivity" };

            await ValidateWorkbenchAccessThrowing(workbenchId, identity);
            await HasPermissionsThrowing(identity, workbenchId, requiredPermissions);

            // Every request is validated before any is written, so one bad request rejects the
            // whole batch with a FormatException and nothing is saved.
            ValidateRequests(requests);

            if (workbenchId == Guid.Empty)
            {
                throw new ArgumentException(nameof(workbenchId));
            }

            if (requests == null)
            {
                throw new ArgumentNullException(nameof(requests));
            }

            var ticketId = await workbenchProvider.GetTicketIdByWorkbenchId(workbenchId);
            if (!ticketId.HasValue)
            {
                throw new InvalidOperationException($"{workbenchId} could not be fetched.");
            }

            var updatedReferenceIds = new List<Guid>();
            // Requests are written in order, each in its own scope. Unless an ambient transaction
            // encloses the call, requests saved before a failing one stay committed.
            foreach (var request in requests)
            {
                //existing activity
                ActivityEntity? existing = null;
                // A null or empty reference id means create. Otherwise the stored activity is
                // looked up so its ActivityId can be reused; if none is found, existing stays null
                // and the request's reference id still goes into the model.
                if (request.ActivityReferenceId.HasValue
                    && request.ActivityReferenceId.Value != Guid.Empty)
                {
                    existing = (await dorriroTicketService
                        .GetActivitiesByReferenceIds(ticketId.Value, [request.ActivityReferenceId.Value]))
                        .FirstOrDefault();
                }

                // Mapping runs before this request's scope opens, so for snapshots the
                // CreateDeviceSnapshot call happens outside the per-request transaction.
                var activityModel = await MapToActivityModel(request, ticketId.Value, identity, existing);
                // ReadCommitted, with async flow enabled so the ambient transaction follows the
                // awaits that come after it in this iteration.
                using var scope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted },
                    TransactionScopeAsyncFlowOption.Enabled);

                // The ticket sync lock is checked inside the transaction before the write. If it
                // throws, the scope is disposed without Complete and this request's work is rolled
                // back.
                await workbenchHelpers.EnsureTicketSyncLockThrowing(ticketId.Value, userId);
                var saved = await dorriroTicketService.CreateOrUpdateActivity(userId, ticketId.Value, activityModel);
                updatedReferenceIds.Add(saved.ReferenceId);
                // Complete only marks the work to commit; the commit happens when the using scope
                // is disposed at the end of the iteration.
                scope.Complete();
            }

            // The saved activities are re-read in one call by the reference ids collected above,
            // so the returned entities reflect the stored state.
            var updated = await dorriroTicketService
                .GetActivitiesByReferenceIds(ticketId.Value, updatedReferenceIds);

            if (updated == null)
            {
                throw new InvalidOperationException("Activities could not be fetched.");
            }

            // Sync status is set for all saved activities only after every write has finished.
            if (setSynced)
            {
                await dorriroTicketService.UpdateActivitySyncStatus(updatedReferenceIds, SyncStatus.Synchronized);
            }

            // Unlike the read paths, the watermark moves unconditionally here, including when the
            // request list is empty.
            await workbenchProvider.UpdateWatermark(workbenchId);

            return updated.ToList();
        }

        /// <summary>
        /// Deletes activities on the workbench's ticket by reference id. Returns 0 without writing
        /// when none of the ids are found; otherwise returns the value from UpdateWatermark.
        /// </summary>
        public async Task<int> DeleteExternalActivities(
            ClaimsIdentity identity,
            IReadOnlyCollection<Guid> activityReferenceIds,
            Guid workbenchId)
        {
            externalIncidentConfigurationService.EnsureFeatureEnabled();

            var (userId, clientId) = await ValidateCallerPermissionsAndGetUserIdentity(identity, workbenchId);

            await ValidateWorkbenchAccessThrowing(workbenchId, identity);
            // Requires EiDeleteActivity together with the EiViewWorkbench permission that
            // HasPermissionsThrowing always adds.
            await HasPermissionsThrowing(identity, workbenchId, ["EiDeleteActivity"]);

            Logger.InfoFormat("Removing activities [{0}] from workbench {1}",
                string.Join(",", activityReferenceIds), workbenchId);

            var ticketId = await workbenchProvider.GetTicketIdByWorkbenchId(workbenchId);
            if (!ticketId.HasValue)
            {
                throw new InvalidOperationException($"{workbenchId} could not be fetched.");
            }

            // The lookup is scoped to this workbench's ticket; ids not found are left out, and
            // only the activities that are found get deleted.
            var activities = await dorriroTicketService.GetActivitiesByReferenceIds(ticketId.Value, activityReferenceIds);

            if (activities == null || !activities.Any())
            {
                Logger.Warn("No activities found for the given IDs.");
                return 0;
            }

            // The delete call takes internal ActivityIds, so the reference ids are translated
            // through the fetched entities.
            var activityIds = activities.Select(a => a.ActivityId).ToList();

            // The lock check, delete and watermark update share one ReadCommitted scope, so the
            // delete is committed only if all three complete.
            using var scope = new TransactionScope(TransactionScopeOption.Required,
                new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted },
                TransactionScopeAsyncFlowOption.Enabled);

            await workbenchHelpers.EnsureTicketSyncLockThrowing(ticketId.Value, userId);
            await dorriroTicketService.DeleteActivities(userId, activityIds);
            var result = await workbenchProvider.UpdateWatermark(workbenchId);
            scope.Complete();
            // The int returned comes from UpdateWatermark, not from DeleteActivities.
            return result;
        }

        /// <summary>
        /// Links the accessible subset of the requested devices to the workbench and reports which
        /// were added, which were left unchanged and which could not be accessed.
        /// </summary>
        public async Task<DevicesAssociationResult> AssociateExternalDevices(
            ClaimsIdentity identity,
            Guid workbenchId,
            IEnumerable<string> mcDeviceIds,
            bool setSynced = true)
        {
            externalIncidentConfigurationService.EnsureFeatureEnabled();

            // The acting user is resolved before the access checks here, while
            // DisassociateExternalDevices resolves it after them; in both methods this happens
            // before any write.
            var (userId, _) = await ValidateCallerPermissionsAndGetUserIdentity(identity, workbenchId);

            await ValidateWorkbenchAccessThrowing(workbenchId, identity);
            await HasPermissionsThrowing(identity, workbenchId, ["EiManageDeviceAssociations"]);

            // A device counts as accessible only if GetDeviceInfo returns it for this caller (see
            // GetDeviceAccessibilities).
            var accessibilities = await GetDeviceAccessibilities(identity, mcDeviceIds);
            // With nothing accessible, nothing is written and the watermark is left alone; every
            // requested id is reported as not accessible.
            if (!accessibilities.AccessibleMcDeviceIds.Any())
            {
                return new DevicesAssociationResult
                {
                    Updated = [],
                    NotUpdated = [],
                    NotAccessible = accessibilities.InaccessibleMcDeviceIds
                };
            }

            // ReplaceOrAdd is fixed for this call; setSynced is passed through so the provider can
            // mark the synced devices itself.
            var result = await workbenchProvider.SyncDevices(
                userId,
                workbenchId,
                accessibilities.AccessibleMcDeviceIds,
                ReconcileMode.ReplaceOrAdd,
                setSynced);

            // The watermark moves only when the provider actually added at least one device.
            if (result.Added.Count > 0)
            {
                await workbenchProvider.UpdateWatermark(workbenchId);
            }

            // Devices the provider failed to sync are reported together with those the caller
            // cannot access.
            var nonAccessibleMcDeviceIds = result.Failed.Concat(accessibilities.InaccessibleMcDeviceIds);

            // NotUpdated holds each requested id that was neither added nor reported as not
            // accessible. Example: requested a, b and c with c inaccessible; the provider adds a
            // and fails none, giving Updated a, NotUpdated b, NotAccessible c.
            return new DevicesAssociationResult
            {
                Updated = result.Added,
                NotUpdated = mcDeviceIds
                    .Where(id => !result.Added.Concat(nonAccessibleMcDeviceIds).Contains(id))
                    .ToArray(),
                NotAccessible = nonAccessibleMcDeviceIds.ToArray()
            };
        }

        /// <summary>
        /// Removes the accessible subset of the requested devices from the workbench's ticket
        /// through the ticket service and merges the locally found inaccessible ids into its
        /// result.
        /// </summary>
        public async Task<DevicesAssociationResult> DisassociateExternalDevices(
            ClaimsIdentity identity,
            Guid workbenchId,
            IEnumerable<string> mcDeviceIds)
        {
            externalIncidentConfigurationService.EnsureFeatureEnabled();

            await ValidateWorkbenchAccessThrowing(workbenchId, identity);
            await HasPermissionsThrowing(identity, workbenchId, ["EiManageDeviceAssociations"]);

            // The acting user is resolved only after both access checks pass.
            var (userId, _) = await ValidateCallerPermissionsAndGetUserIdentity(identity, workbenchId);
            var accessibilities = await GetDeviceAccessibilities(identity, mcDeviceIds);

            if (!accessibilities.AccessibleMcDeviceIds.Any())
            {
                return new DevicesAssociationResult
                {
                    Updated = [],
                    NotUpdated = [],
                    NotAccessible = accessibilities.InaccessibleMcDeviceIds
                };
            }

            // A workbench without a ticket is reported here as an ExternalServerNotFound business
            // exception, while the other methods throw InvalidOperationException in that case.
            var ticketId = await workbenchProvider.GetTicketIdByWorkbenchId(workbenchId)
                           ?? throw ExternalIncidentBusinessLogicException.ExternalServerNotFound();

            var result = await dorriroTicketService.DisassociateDevices(
                userId,
                ticketId,
                accessibilities.AccessibleMcDeviceIds);

            if (result.Updated.Count > 0)
            {
                await workbenchProvider.UpdateWatermark(workbenchId);
            }

            // The with expression keeps Updated and NotUpdated from the ticket service and appends
            // the inaccessible ids found here after the service's own NotAccessible entries.
            return result with
            {
                NotAccessible = result.NotAccessible
                    .Concat(accessibilities.InaccessibleMcDeviceIds)
                    .ToArray()
            };
        }

        /// <summary>
        /// Returns the workbench's associated devices as external models, optionally narrowed to
        /// the given ids, and by default marks the exported ones synchronized.
        /// </summary>
        public async Task<IReadOnlyCollection<ExternalDeviceModel>> GetExternalDevices(
            ClaimsIdentity identity,
            Guid workbenchId,
            IReadOnlyCollection<string> mcDeviceIds,
            bool setSynced = true)
        {
            externalIncidentConfigurationService.EnsureFeatureEnabled();
            await ValidateWorkbenchAccessThrowing(workbenchId, identity);
            await HasPermissionsThrowing(identity, workbenchId);

            var ticketId = await workbenchProvider.GetTicketIdByWorkbenchId(workbenchId);
            if (!ticketId.HasValue)
            {
                throw new InvalidOperationException($"{workbenchId} could not be fetched.");
            }

            Logger.InfoFormat("Getting activities for workbench {0}", workbenchId);

            // ToHashSet uses the default case-sensitive comparer for narrowing. A null collection
            // passes null, and an empty one becomes an empty set; in both cases no narrowing is
            // applied.
            var deviceModels = await FetchFilteredDevices(
                ticketId.Value,
                workbenchId,
                identity: identity,
                syncMode: SyncMode.All,
                setSynced: setSynced,
                mcDeviceIds: mcDeviceIds?.ToHashSet());

            // The watermark moves when setSynced is on and at least one device model is returned.
            if (setSynced && deviceModels.Any())
            {
                await workbenchProvider.UpdateWatermark(workbenchId);
            }

            return deviceModels;
        }

        /// <summary>
        /// Exports the devices and activities selected by the sync mode and settings, computes
        /// whether anything is still out of sync, and records the sync time. Failures while
        /// gathering are reported as a Failed summary instead of being thrown.
        /// </summary>
        public async Task<ExternalExportResult> ExportExternalWorkbench(ClaimsIdentity identity, Guid workbenchId,
            SyncMode syncMode)
        {
            externalIncidentConfigurationService.EnsureFeatureEnabled();
            // The returned sync settings drive both the per-type filtering in GetWorkbenchData and
            // the status computed below.
            var syncConfig = workbenchHelpers.ValidateSyncEnabledThrowing();
            await ValidateWorkbenchAccessThrowing(workbenchId, identity);
            await HasPermissionsThrowing(identity, workbenchId, ["EiSyncWorkbench"]);
            // Read before the export, so the summary reports the previous sync time rather than
            // the one recorded in this call.
            var lastSyncTime = await workbenchProvider.GetWorkbenchLastSyncTime(workbenchId);

            ActivityEntity[] activityEntities;
            ExternalDeviceModel[] deviceModels;
            WorkbenchSyncSummary summary;
            // Any exception in gathering, status computation or recording the sync time is caught,
            // and the caller receives empty lists with SyncStatus Failed and the earlier
            // LastSyncTime.
            try
            {
                // setSynced takes its default of true here, so the items fetched are marked
                // synchronized both in storage and in memory before the status is computed.
                var workbenchData = await GetWorkbenchData(workbenchId, identity, syncMode, syncConfig);
                deviceModels = workbenchData.DeviceModels.ToArray();
                activityEntities = workbenchData.ActivityEntities.ToArray();
                // The status is computed on the in-memory entities after the fetch has already
                // updated their sync flags.
                var syncStatus = GetWorkbenchSyncState(deviceModels, activityEntities, syncConfig);

                summary = new WorkbenchSyncSummary
                {
                    WorkbenchId = workbenchId,
                    LastSyncTime = lastSyncTime,
                    SyncStatus = syncStatus
                };
                // The last sync time is recorded only after the data was gathered and the status
                // computed without error.
                await workbenchProvider.UpdateWorkbenchLastSyncTime(workbenchId);
            }
            catch (Exception)
            {
                activityEntities = [];
                deviceModels = [];
                summary = new WorkbenchSyncSummary
                {
                    WorkbenchId = workbenchId,
                    LastSyncTime = lastSyncTime,
                    SyncStatus = WorkbenchSyncStatus.Failed
                };
            }

            return new ExternalExportResult()
            {
                Devices = deviceModels,
                Activities = activityEntities,
                Summary = summary
            };
        }

        /// <summary>
        /// Fetches the filtered devices and activities for the workbench's ticket in one call,
        /// applying the sync mode and per-type sync options, and moves the watermark when setSynced
        /// is on.
        /// </summary>
        public async Task<WorkbenchData> GetWorkbenchData(Guid workbenchId, ClaimsIdentity identity, SyncMode syncMode,
            ExternalIncidentSyncSettings? syncConfig, bool setSynced = true)
        {
            externalIncidentConfigurationService.EnsureFeatureEnabled();
            await ValidateWorkbenchAccessThrowing(workbenchId, identity);
            await HasPermissionsThrowing(identity, workbenchId);
            var ticketId = await workbenchProvider.GetTicketIdByWorkbenchId(workbenchId);
            if (!ticketId.HasValue)
            {
                throw new InvalidOperationException($"{workbenchId} could not be fetched.");
            }

            // Devices are fetched and marked before activities; each fetch marks only its own
            // items, so a failure in the activity fetch leaves the device marks in place.
            var deviceModels = await FetchFilteredDevices(
                ticketId.Value,
                workbenchId,
                identity: identity,
                syncMode: syncMode,
                setSynced: setSynced,
                syncConfig: syncConfig);
            var activities = await FetchFilteredActivities(
                ticketId.Value,
                syncMode: syncMode,
                setSynced: setSynced,
                syncConfig: syncConfig);
            if (setSynced)
            {
                // The watermark moves when there is at least one device model or activity, and
                // also when the device collection is null.
                if ((deviceModels == null || deviceModels.Count != 0) || (activities.Length != 0))
                {
                    await workbenchProvider.UpdateWatermark(workbenchId);
                }
            }
            return new WorkbenchData
            {
                DeviceModels = deviceModels,
                ActivityEntities = activities
            };
        }

        /// <summary>
        /// Returns the attachment of one activity on the workbench's ticket, throwing
        /// ArgumentException when the ticket, activity or attachment is not found.
        /// </summary>
        public async Task<Attachment> GetSingleAttachment(ClaimsIdentity identity, Guid activityId, Guid workbenchId)
        {
            externalIncidentConfigurationService.EnsureFeatureEnabled();

            await ValidateWorkbenchAccessThrowing(workbenchId, identity);
            await HasPermissionsThrowing(identity, workbenchId);

            var ticketId = await workbenchProvider.GetTicketIdByWorkbenchId(workbenchId);
            if (!ticketId.HasValue)
            {
                throw new ArgumentException("Ticket not found", nameof(workbenchId));
            }

            // activityId is used as a reference id for this lookup, not as the internal
            // ActivityId.
            var activity = (await dorriroTicketService
                    .GetActivitiesByReferenceIds(ticketId.Value, [activityId]))
                .FirstOrDefault();

            if (activity == null)
            {
                throw new ArgumentException("Activity not found", nameof(activityId));
            }

            // The result is keyed by id and looked up with the requested activityId; if there is
            // no entry, the activity has no attachment to return.
            var attachmentsResult = dorriroTicketService.GetActivityAttachments([activity], true);
            if (!attachmentsResult.TryGetValue(activityId, out var attachment))
            {
                throw new ArgumentException("Attachment not found", "activity");
            }

            return attachment;
        }

        #region PrivateMethods

        /// <summary>
        /// Maps a workbench to its permission group id. An empty id throws; a workbench with no
        /// group is logged and returns null, and the caller decides what that means.
        /// </summary>
        private async Task<int?> TryGetGroupId(Guid workbenchId)
        {
            if (workbenchId == Guid.Empty)
            {
                throw new ArgumentException(nameof(workbenchId));
            }

            var groupId = await workbenchProvider.GetGroupIdByWorkbenchId(workbenchId);

            if (!groupId.HasValue)
            {
                Logger.WarnFormat(CultureInfo.InvariantCulture,
                    "Ticket group for Reference Id {0} not found.",
                    workbenchId);
                return null;
            }

            return groupId;
        }

        /// <summary>
        /// Confirms that the caller's client is the one configured on the workbench's active
        /// server. A missing server, a missing client_id claim and a mismatch all throw
        /// SecurityException, and only the missing server carries a message.
        /// </summary>
        private async Task ValidateWorkbenchAccessThrowing(Guid workbenchId, ClaimsIdentity identity)
        {
            if (workbenchId == Guid.Empty)
            {
                throw new ArgumentException("Workbench ID cannot be empty.", nameof(workbenchId));
            }

            var server = await GetActiveServerByWorkbenchId(workbenchId);
            if (server == null)
            {
                throw new SecurityException("Authorization server not found.");
            }

            // Only the first client_id claim is considered, even if the identity carries several.
            var clientId = identity.Claims.FirstOrDefault(c => c.Type == "client_id")
                ?.Value;
            if (string.IsNullOrEmpty(clientId))
            {
                throw new SecurityException();
            }

            // Case-insensitive comparison. Example: a claim of "abc" matches a configured
            // CustomApiClientId of "ABC".
            if (!string.Equals(
                    server.CustomApiClientId,
                    clientId,
                    StringComparison.OrdinalIgnoreCase))
            {
                throw new SecurityException();
            }
        }

        /// <summary>
        /// Chooses the acting user. When the identity has exactly one scope claim and its value is
        /// "mcp_scope", the server's UpdateUserId is used and clientId is Guid.Empty; in every
        /// other case, including a second scope claim, user and client come from CheckUserClaims.
        /// </summary>
        private async Task<(Guid userId, Guid clientId)> ValidateCallerPermissionsAndGetUserIdentity(ClaimsIdentity identity,
            Guid workbenchId)
        {
            var scopeClaims = identity.Claims.Where(c => c.Type == "scope").ToArray();

            if (scopeClaims.Length == 1 && scopeClaims[0].Value == "mcp_scope")
            {
                var server = await GetActiveServerByWorkbenchId(workbenchId);

                if (server == null)
                {
                    throw new SecurityException("Authorization server not found.");
                }

                return (server.UpdateUserId, Guid.Empty);
            }

            workbenchHelpers.CheckUserClaims(identity, out var userId, out var clientId);
            return (userId, clientId);
        }

        /// <summary>
        /// EiViewWorkbench is always added, and every listed permission is checked against the
        /// workbench's group through HasAccess. A workbench with no group throws NotFoundException
        /// instead of SecurityException.
        /// </summary>
        private async Task HasPermissionsThrowing(ClaimsIdentity identity, Guid workbenchId, params string[] requiredPermissions)
        {
            var groupId = await TryGetGroupId(workbenchId);
            if (!groupId.HasValue)
            {
                throw new NotFoundException();
            }

            var allPermissions = requiredPermissions.Concat(["EiViewWorkbench"]).ToArray();
            var hasPermissions = await workbenchHelpers.HasAccess(identity, groupId.Value, allPermissions);

            if (!hasPermissions)
            {
                var userId = Guid.Parse(identity.Claims.First(claim => claim.Type == "UserId").Value);
                Logger.WarnFormat("User {0} does not have the required permissions {1}", userId, string.Join(",", allPermissions));
                throw new SecurityException();
            }
        }

        /// <summary>
        /// Splits the requested device ids into those GetDeviceInfo returns for this caller and the
        /// rest, and logs the rest.
        /// </summary>
        private async Task<DeviceAccessibilities> GetDeviceAccessibilities(ClaimsIdentity identity,
            IEnumerable<string> mcDeviceIds)
        {
            var requestedIds = mcDeviceIds.ToList();
            var deviceInfo = await workbenchHelpers.GetDeviceInfo(identity, mcDeviceIds);
            var availableIds = deviceInfo.Select(d => d.McDeviceId).ToArray();
            // Except is set-based and ordinal, so duplicates collapse and case matters. Example:
            // requesting a, a and b when info returns only a gives inaccessible b.
            var nonAccessibleIds = requestedIds.Except(availableIds).ToArray();
            if (!nonAccessibleIds.IsNullOrEmpty())
            {
                var userId = identity.Claims.FirstOrDefault(claim => claim.Type == "UserId")?.Value;
                Logger.WarnFormat(
                    CultureInfo.InvariantCulture,
                    "User {0} does not have permissions to access devices {1}.",
                    userId,
                    string.Join(",", nonAccessibleIds));
            }

            return new DeviceAccessibilities
            {
                AccessibleMcDeviceIds = availableIds,
                InaccessibleMcDeviceIds = nonAccessibleIds
            };
        }

        /// <summary>
        /// Builds a note or snapshot model. ActivityId comes from the existing entity, so an update
        /// targets the stored activity and null means create. ReferenceId is taken from the
        /// existing entity, then from the request, then Guid.Empty.
        /// </summary>
        private async Task<ActivityModel> MapToActivityModel(
            ExternalActivityUpsertRequest request,
            int ticketId,
            ClaimsIdentity identity,
            ActivityEntity? existing)
        {
            var type = request.Type.Trim();
            var referenceId = existing?.ReferenceId
                              ?? request.ActivityReferenceId
                              ?? Guid.Empty;

            if (type.Equals("note", StringComparison.OrdinalIgnoreCase))
            {
                // The note text is the trimmed description, or empty when null; ValidateRequests
                // already requires a non-blank description for notes.
                var description = request.Description?.Trim();

                return new NoteActivityModel
                {
                    ActivityId = existing?.ActivityId,
                    ReferenceId = referenceId,
                    ActivityType = "note",
                    NoteText = description ?? string.Empty,
                    Description = description,
                };
            }

            if (type.Equals("devicesnapshot", StringComparison.OrdinalIgnoreCase))
            {
                // A new snapshot of the device is captured now, even when an existing activity is
                // being updated; its sections are serialized to JSON as Details, and the
                // connection name is fixed to "Default".
                var snapshot = await dorriroTicketService.CreateDeviceSnapshot(request.DeviceId, ticketId, identity);
                return new SnapshotActivityModel
                {
                    ActivityId = existing?.ActivityId,
                    ReferenceId = referenceId,
                    ActivityType = "devicesnapshot",
                    DeviceId = request.DeviceId?.Trim(),
                    DeviceName = snapshot.DeviceName?.Trim(),
                    SnapshotDate = snapshot.SnapshotDate,
                    McConnectionId = snapshot.McConnectionId,
                    McConnectionName = "Default",
                    CaptureTypes = DeviceCaptureActivityTypes.ExternalIncidents,
                    Details = JsonConvert.SerializeObject(snapshot.Sections),
                    Description = request.Description?.Trim(),
                };
            }

            // Any other type is rejected; ValidateRequests rejects the same types earlier in
            // CreateUpdateExternalActivities.
            throw new ArgumentException("Type not supported");
        }

        /// <summary>
        /// Loads the ticket's activities, filters them by sync settings and mode, and when
        /// setSynced is on marks the remaining ones synchronized in storage and in the returned
        /// objects.
        /// </summary>
        private async Task<ActivityEntity[]> FetchFilteredActivities(
            int ticketId,
            IReadOnlyCollection<Guid>? activityReferenceIds = null,
            SyncMode syncMode = SyncMode.All,
            bool setSynced = true,
            ExternalIncidentSyncSettings? syncConfig = null)
        {
            var activityEntities = (await dorriroTicketService
                    .GetActivitiesByReferenceIds(ticketId, activityReferenceIds))
                .ToArray();

            activityEntities = FilterBySyncConfigurationAndMode(activityEntities, syncConfig, syncMode);

            if (setSynced && activityEntities.Length > 0)
            {
                // Storage is updated, but the entities loaded above still carry their old status,
                // so the loop sets them to match what was just written before they are returned.
                await dorriroTicketService.UpdateActivitySyncStatus(activityEntities.Select(a => a.ReferenceId), SyncStatus.Synchronized);
                //fixup
                foreach (var activity in activityEntities)
                {
                    activity.SyncStatus = SyncStatus.Synchronized;
                }
            }

            return activityEntities;
        }

        /// <summary>
        /// Loads the workbench's associated devices, narrows them by id, filters them by sync
        /// settings and mode, and maps the ones GetDeviceInfo returns into external models, marking
        /// those exported devices synced when requested.
        /// </summary>
        private async Task<IReadOnlyCollection<ExternalDeviceModel>> FetchFilteredDevices(
            int ticketId,
            Guid workbenchId,
            ClaimsIdentity? identity = null,
            SyncMode syncMode = SyncMode.All,
            bool setSynced = true,
            IReadOnlySet<string>? mcDeviceIds = null,
            ExternalIncidentSyncSettings? syncConfig = null)
        {
            var associatedDevices = (await workbenchHelpers.GetAssociatedDevicesFiltered(
                    ticketId,
                    null,
                    workbenchId))
                .ToArray();

            if (mcDeviceIds != null)
            {
                // An empty set is treated like null. Example: passing no ids returns all
                // associated devices rather than none.
                if (mcDeviceIds is { Count: > 0 })
                {
                    associatedDevices = associatedDevices.Where(d => mcDeviceIds.Contains(d.McDeviceId)).ToArray();
                }
            }
            var filteredDevices = FilterBySyncConfigurationAndMode(associatedDevices, syncConfig, syncMode);

            // Device info is requested only for the filtered devices and the caller's identity;
            // only devices it returns count as exported.
            var devicesInformation =
                (await workbenchHelpers.GetDeviceInfo(identity, filteredDevices.Select(d => d.McDeviceId)))
                .ToArray();

            // Blank ids are dropped, and the set ignores case when matching associated devices
            // below.
            var exportedMcIds =
                devicesInformation
                    .Select(d => d.McDeviceId)
                    .Where(id => !string.IsNullOrEmpty(id))
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

            //only mark the devices that were downloaded as existing in dorriro so that changes aren't incorrectly marked synced
            var archivedDevices = associatedDevices.Where(a => exportedMcIds.Contains(a.McDeviceId)).ToArray();

            // The exported devices are drawn from the id-narrowed list, not the sync-filtered one,
            // and are marked by internal DeviceId on this ticket.
            if (setSynced && archivedDevices.Length > 0)
            {
                await dorriroTicketService.UpdateTicketDeviceSyncStatus(ticketId, archivedDevices.Select(d => d.DeviceId), SyncStatus.Synchronized);
                //fixup
                foreach (var device in archivedDevices)
                {
                    device.SyncStatus = SyncStatus.Synchronized;
                }
            }

            // The mapper receives the info for the exported devices together with all id-narrowed
            // associated devices.
            return ExternalDeviceModelMapper.Map(devicesInformation, associatedDevices);
        }

        /// <summary>
        /// Looks up the active server configured for the workbench; logs a warning and returns null
        /// when none is found, so callers decide whether to throw.
        /// </summary>
        private async Task<ExternalIncidentServer?> GetActiveServerByWorkbenchId(Guid workbenchReferenceId)
        {
            var server = await externalIncidentConfigurationService
                .GetActiveByWorkbenchId(workbenchReferenceId);

            if (server == null)
            {
                Logger.WarnFormat(CultureInfo.InvariantCulture,
                    "Server for Reference Id {0} not found.",
                    workbenchReferenceId);
                return null;
            }

            return server;
        }

        /// <summary>
        /// Rejects the first request whose trimmed Type is blank or is not note or devicesnapshot
        /// (case-insensitive), a note without a non-blank Description, or a snapshot without a
        /// non-blank DeviceId. Example: Type "Note" with Description "  " fails.
        /// </summary>
        private static void ValidateRequests(IEnumerable<ExternalActivityUpsertRequest> requests)
        {
            foreach (var request in requests)
            {
                if (string.IsNullOrWhiteSpace(request.Type))
                {
                    throw new FormatException("Invalid Type in one or more requests.");
                }

                var type = request.Type.Trim();

                var isNote = type.Equals("note", StringComparison.OrdinalIgnoreCase);
                var isSnapshot = type.Equals("devicesnapshot", StringComparison.OrdinalIgnoreCase);

                if (!isNote && !isSnapshot)
                {
                    throw new FormatException("Only Note or Snapshot activities are supported.");
                }

                if (isNote && string.IsNullOrWhiteSpace(request.Description))
                {
                    throw new FormatException("Description is required for Note activity.");
                }

                if (isSnapshot && string.IsNullOrWhiteSpace(request.DeviceId))
                {
                    throw new FormatException("DeviceId is required for Snapshot activity.");
                }
            }
        }

        #endregion

        #region Export API methods

        /// <summary>
        /// Outdated when any unsynced device exists while the "devices" option is missing or true,
        /// or any unsynced activity exists whose type option is present and true; otherwise InSync.
        /// Example: with devices false and note true, an unsynced note gives Outdated, while an
        /// unsynced device alone gives InSync.
        /// </summary>
        private static WorkbenchSyncStatus GetWorkbenchSyncState(
            IReadOnlyCollection<ExternalDeviceModel> deviceModels,
            IReadOnlyCollection<ActivityEntity> activityEntities,
            ExternalIncidentSyncSettings syncConfig) =>
            (deviceModels.Any(e => (syncConfig.IndividualSyncOptions.TryGetValue("devices", out var t) ? t : true) && e.SyncStatus != SyncStatus.Synchronized) ||
            activityEntities.Any(e => syncConfig.IndividualSyncOptions.TryGetValue(e.ActivityType, out var t) && t && e.SyncStatus != SyncStatus.Synchronized))
                ? WorkbenchSyncStatus.Outdated
                : WorkbenchSyncStatus.InSync;

        /// <summary>
        /// Returns nothing when the settings explicitly disable "devices"; a missing option keeps
        /// devices. Any mode other than All keeps only devices not yet synchronized.
        /// </summary>
        private static AssociatedDevice[] FilterBySyncConfigurationAndMode(
            AssociatedDevice[] devices,
            ExternalIncidentSyncSettings? syncConfig,
            SyncMode syncMode)
        {
            if (syncConfig != null && syncConfig.IndividualSyncOptions.TryGetValue("devices", out var tracked) && !tracked)
            {
                return [];
            }
            if (syncMode != SyncMode.All)
            {
                return devices.Where(d => d.SyncStatus != SyncStatus.Synchronized).ToArray();
            }

            return devices;
        }

        /// <summary>
        /// With settings present, only activity types whose option exists and is true are kept;
        /// without settings, all types are kept. Any mode other than All then drops synchronized
        /// activities.
        /// </summary>
        private static ActivityEntity[] FilterBySyncConfigurationAndMode(
            ActivityEntity[] activities,
            ExternalIncidentSyncSettings? syncConfig,
            SyncMode syncMode)
        {
            var syncActivities = activities.AsEnumerable();
            if (syncConfig != null)
            {
                syncActivities = activities.Where(e =>
                    syncConfig.IndividualSyncOptions.TryGetValue(e.ActivityType, out var t) && t);
            }
            if (syncMode != SyncMode.All) 
            {
                return syncActivities.Where(a => a.SyncStatus != SyncStatus.Synchronized).ToArray();
            }
            return syncActivities.ToArray();
        }

        #endregion
    }
}
