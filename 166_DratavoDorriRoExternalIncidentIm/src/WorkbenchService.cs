/*
 * Links a local ticket to an incident on an external incident server through workbench sessions,
 * and synchronizes that ticket's activities and associated devices with the remote incident. A
 * session is created from an external session id only after the server, the application version
 * and the age of the external request are checked; the workbench and the session are then written
 * inside one ReadCommitted transaction. Later calls find the session by reference id through the
 * shared memory cache, which returns it only to its owning user and DorriRo session. Sync calls
 * check the feature switch, the sync settings and the local watermark, push through an
 * IWorkbenchIntegration picked by server type, record the synced status and bump the watermark.
 * Status calls compare local items with remote records matched by id, ignoring case, and several
 * operations skip remote calls for Standalone servers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Transactions;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.ExternalIncident.Implementation.Providers;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Framework.Core.Comparers;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident.Implementation
{
    /// <summary>
    /// Its only state is the injected dependencies; the memory cache is shared with anything else
    /// that uses the same IMemoryCache instance, and session entries are written to it under their
    /// reference id.
    /// </summary>
    internal class WorkbenchService : IWorkbenchService
    {
        /// <summary>
        /// Sliding expiration: a cached session that is not read for 60 minutes is evicted, and
        /// each read starts the 60 minutes again.
        /// </summary>
        private const int WorkbenchCacheSlidingWindowMinutes = 60;

        /// <summary>
        /// Activity type ids that get special handling: ActivityIsInSync compares only the
        /// description for them, and PushActivityAttachments never counts their remote attachment
        /// as already present.
        /// </summary>
        private const int ServiceNowDeviceLogTypeId = 7;
        private const int ServiceNowAttachedFileTypeId = 1;
        private const int ServiceNowEnteredInDratavoDorriRo = 10;

        private static readonly ILog Log = LogManager.GetLogger(typeof(WorkbenchService));

        private readonly IServiceNowService _serviceNowService;
        private readonly IXSightTicketService _ticketService;
        private readonly IExternalIncidentConfigurationService _externalIncidentConfigurationService;
        /// <summary>
        /// Holds WorkbenchSession values keyed by session reference id (a Guid);
        /// CreateOrGetWorkbench also looks up the external session id string in it.
        /// </summary>
        private readonly IMemoryCache _workbenchCache;
        private readonly IWorkbenchProvider _provider;
        private readonly IWorkbenchHelpers _helpers;
        /// <summary>
        /// Produces the IWorkbenchIntegration for a server type; GetWorkbenchIntegration asks it
        /// again on every call instead of keeping the instance.
        /// </summary>
        private readonly IWorkbenchIntegrationFactory _workbenchIntegrationFactory;

        public WorkbenchService(
            IWorkbenchProvider workbenchProvider,
            IServiceNowService serviceNowService,
            IXSightTicketService dorriRoTicketService,
            IExternalIncidentConfigurationService externalIncidentConfigurationService,
            IMemoryCache memoryCache,
            IWorkbenchIntegrationFactory workbenchIntegrationFactory,
            IWorkbenchHelpers workbenchHelpers)
        {
            _serviceNowService = serviceNowService;
            _ticketService = dorriRoTicketService;
            _externalIncidentConfigurationService = externalIncidentConfigurationService;
            _workbenchCache = memoryCache;
            _provider = workbenchProvider;
            _workbenchIntegrationFactory = workbenchIntegrationFactory;
            _helpers = workbenchHelpers;
        }

        /// <summary>
        /// The three ids are checked before the feature switch, so an empty id is reported even
        /// when the feature is off. The task can complete with null when the session belongs to
        /// another user or DorriRo session, and callers turn that null into an exception.
        /// </summary>
        public Task<WorkbenchSession> GetWorkbenchSession(Guid userId, Guid dorriroSessionId, Guid sessionReferenceId)
        {
            if (userId == Guid.Empty)
            {
                throw new ArgumentException(nameof(userId));
            }

            if (dorriroSessionId == Guid.Empty)
            {
                throw new ArgumentException(nameof(dorriroSessionId));
            }

            if (sessionReferenceId == Guid.Empty)
            {
                throw new ArgumentException(nameof(sessionReferenceId));
            }

            _externalIncidentConfigurationService.EnsureFeatureEnabled();

            // The inner task is returned without being awaited, so any exception from the cache
            // lookup or the provider surfaces when the caller awaits it.
            return GetWorkbenchSessionByReferenceId(userId, dorriroSessionId, sessionReferenceId);
        }

        /// <summary>
        /// Only integration types other than Standalone can open a workbench from an external
        /// session. The steps run in a fixed order: reject reuse, check the feature, resolve the
        /// server, check the version, fetch the external session, check its age, then write inside
        /// the transaction.
        /// </summary>
        public async Task<WorkbenchSessionCreationResult> CreateOrGetWorkbench(
            IntegrationType type,
            ClaimsIdentity identity,
            string externalSessionId,
            Uri externalUrl)
        {
            if (type == IntegrationType.Standalone)
            {
                throw new ArgumentException(nameof(type));
            }

            ArgumentException.ThrowIfNullOrEmpty(externalSessionId);

            // Any cache entry under this external session id counts as reuse and throws
            // ExternalSessionReused; the cached value itself is never inspected.
            if (_workbenchCache.TryGetValue(externalSessionId, out WorkbenchSession? existingSession))
            {
                throw ExternalIncidentBusinessLogicException.ExternalSessionReused(externalSessionId);
            }

            _externalIncidentConfigurationService.EnsureFeatureEnabled();

            // The integration is chosen from the ServerType stored on the resolved server record,
            // not from the type argument.
            ExternalIncidentServer externalServer = await _helpers.GetServerRecordThrowing(type, externalUrl).ConfigureAwait(false);
            IWorkbenchIntegration workbenchIntegration = GetWorkbenchIntegration(externalServer.ServerType);

            // The version check runs before the external session is fetched, so an outdated
            // application is rejected without reading the external session.
            await EnsureSupportedVersion(externalServer).ConfigureAwait(false);

            ExternalSessionDetails externalSessionDetails = await workbenchIntegration
                .FetchExternalSession(externalServer, externalSessionId).ConfigureAwait(false);

            // The external request time must be at most 10 minutes old. With RequestTime 12:00:00
            // UTC and a current time of 12:10:30, elapsed is 10.5 minutes and the call throws
            // ExternalSessionExpired; at exactly 10 minutes it passes. A RequestTime in the future
            // gives a negative span and also passes.
            TimeSpan requestSignatureElapsedTime = DateTime.UtcNow - externalSessionDetails.RequestTime;
            if (requestSignatureElapsedTime.TotalMinutes > 10)
            {
                throw ExternalIncidentBusinessLogicException.ExternalSessionExpired(externalSessionId, externalSessionDetails.RequestTime, DateTime.UtcNow);
            }

            Log.InfoFormat("Resolved session {0} from {1}", externalSessionId, externalServer.Url.Authority);

            // The scope uses async flow because it spans several awaits. Every enlisted write
            // below, the workbench upsert, the session creation and the watermark read, commits
            // only if Complete is reached, and disposal rolls it back otherwise.
            TransactionOptions transactionOptions = new TransactionOptions
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
            };

            using TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled);

            // The workbench is reconciled in External mode first because the session created next
            // needs its WorkbenchId.
            ReconcileWorkbenchResult reconcileWorkbenchResult = await _helpers.UpsertWorkbenchThrowing(
                externalSessionDetails,
                externalServer,
                identity,
                reconcileMode: ReconcileMode.External)
                .ConfigureAwait(false);

            // The session's external URL is built from the host of the caller's externalUrl and
            // the external ticket id.
            WorkbenchSession workbenchSession = await _helpers.CreateWorkbenchSessionThrowing(
                externalSessionDetails,
                identity,
                reconcileWorkbenchResult.WorkbenchId,
                workbenchIntegration.BuildExternalUrl(externalUrl.Host, externalSessionDetails.ExternalTicketId))
                .ConfigureAwait(false);

            // The watermark returned here is the value the caller must pass back to later sync
            // calls such as SyncActivities, which reject any other value.
            WorkbenchSessionCreationResult result = new WorkbenchSessionCreationResult
            {
                SessionReferenceId = workbenchSession.ReferenceId,
                WorkbenchActionType = externalSessionDetails.Action,
                WorkbenchActionParameter = externalSessionDetails.ActionParameter,
                Watermark = await _provider.GetWatermark(workbenchSession.TicketReferenceId).ConfigureAwait(false)
            };

            Log.InfoFormat("Workbench Session ReferenceId {0} mapped to incident {1} ({2}) on {3}. Action {4} Parameter {5}, Watermark {6}",
                workbenchSession.ReferenceId,
                externalSessionDetails.ExternalTicketId,
                externalSessionDetails.ExternalTicketName,
                externalServer.Url,
                externalSessionDetails.Action,
                externalSessionDetails.ActionParameter,
                result.Watermark);

            // Complete is the last step before returning, so a failure in logging or anything
            // earlier still rolls the transaction back.
            transactionScope.Complete();

            return result;
        }

        /// <summary>
        /// First throws if either claim is missing and Guid.Parse throws if its value is not a
        /// GUID, so malformed identities fail before the empty-id checks. An empty reference id or
        /// a null activity throws ArgumentException or ArgumentNullException.
        /// </summary>
        public async Task<ActivityModel> CreateActivity(ClaimsIdentity identity, Guid referenceId, ActivityModel activity)
        {
            Guid userId = Guid.Parse(identity.Claims.First(claim => claim.Type == ClaimTypes.UserId).Value);
            Guid dorriroSessionId = Guid.Parse(identity.Claims.First(claim => claim.Type == ClaimTypes.DorriRoSessionId).Value);

            if (userId == Guid.Empty)
            {
                throw new ArgumentException(nameof(userId));
            }

            if (dorriroSessionId == Guid.Empty)
            {
                throw new ArgumentException(nameof(dorriroSessionId));
            }

            if (referenceId == Guid.Empty)
            {
                throw new ArgumentException(nameof(referenceId));
            }

            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            // A null session means the reference id is unknown or belongs to another user or
            // DorriRo session; both are reported as a security failure rather than a missing item.
            WorkbenchSession workbenchSession = await GetWorkbenchSession(userId, dorriroSessionId, referenceId)
                .ConfigureAwait(false) ?? throw new SecurityException();

            // Two permissions are required on the session's ticket group: view-workbench, plus
            // create/edit-note when ActivityType is exactly "note" (ordinal, case-sensitive),
            // otherwise create/edit-activity.
            if (!await _helpers.HasAccess(identity, workbenchSession.TicketGroup,
                CommonPermissions.EiViewWorkbench,
                activity.ActivityType == "note"
                    ? CommonPermissions.EiCreateEditNote
                    : CommonPermissions.EiCreateEditActivity)
                .ConfigureAwait(false))
            {
                Log.WarnFormat("User {0} does not have the following permissions {1}, {2}, {3}", userId, CommonPermissions.AccessEI, CommonPermissions.EiViewWorkbench, activity.ActivityType == "note" ? CommonPermissions.EiCreateEditNote : CommonPermissions.EiCreateEditActivity);
                throw new SecurityException();
            }

            // Any ExternalUserId the caller set on the activity is replaced by the one stored on
            // the session.
            activity.ExternalUserId = workbenchSession.ExternalUserId;

            return await _ticketService.CreateOrUpdateActivity(
                workbenchSession.UserId,
                workbenchSession.TicketId,
                activity).ConfigureAwait(false);
        }

        /// <summary>
        /// Ownership failures throw SecurityException instead of returning false; only the
        /// permission check itself yields false. The requiredPermissions array is passed on
        /// unchanged, so an empty array leaves the outcome to _helpers.HasAccess.
        /// </summary>
        public async Task<bool> HasAccess(ClaimsIdentity identity, Guid referenceId, params string[] requiredPermissions)
        {
            Guid userId = Guid.Parse(identity.Claims.First(claim => claim.Type == ClaimTypes.UserId).Value);
            Guid dorriroSessionId = Guid.Parse(identity.Claims.First(claim => claim.Type == ClaimTypes.DorriRoSessionId).Value);

            if (userId == Guid.Empty)
            {
                throw new ArgumentException(nameof(userId));
            }

            if (dorriroSessionId == Guid.Empty)
            {
                throw new ArgumentException(nameof(dorriroSessionId));
            }

            if (referenceId == Guid.Empty)
            {
                throw new ArgumentException(nameof(referenceId));
            }

            WorkbenchSession workbenchSession = await GetWorkbenchSession(userId, dorriroSessionId, referenceId).ConfigureAwait(false)
                ?? throw new SecurityException();

            return await _helpers.HasAccess(identity, workbenchSession.TicketGroup, requiredPermissions)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// activityId is a reference id, looked up only among the session ticket's activities, so
        /// an id from another ticket throws ItemNotAssociated. The local delete uses the activity's
        /// database ActivityId, and the method returns the new watermark.
        /// </summary>
        public async Task<int> DeleteActivitySyncing(WorkbenchSession session, Guid activityId)
        {
            ArgumentNullException.ThrowIfNull(session);
            _externalIncidentConfigurationService.EnsureFeatureEnabled();

            ExternalIncidentServer externalServer = await _helpers.GetServerByTicketGroup(session.TicketGroup);

            IEnumerable<ActivityEntity> activities = await _ticketService.GetActivitiesByReferenceIds(session.TicketId, new[] { activityId });
            ActivityEntity activity = activities.FirstOrDefault() ?? throw ExternalIncidentBusinessLogicException.ItemNotAssociated(session.ReferenceId, string.Join(",", activityId));

            Log.InfoFormat("Removing activity {0} from workbench {1} (ticket {2})", activity.ReferenceId, session.ReferenceId, session.TicketId);

            // The remote deletion is sent only for non-Standalone servers and only if the activity
            // was ever synced (SyncStatus other than None). It runs before the local delete, so if
            // the push throws, the local activity stays.
            if (externalServer.ServerType != IntegrationType.Standalone && activity.SyncStatus != SyncStatus.None)
            {
                await GetWorkbenchIntegration(externalServer.ServerType).PushActivityDeletionAsync(externalServer, session.ExternalTicketId, activity, session.ExternalSessionId);
            }

            await _ticketService.DeleteActivities(session.UserId, new[] { activity.ActivityId });

            // The watermark is bumped after the delete so that clients holding the old value fail
            // their next watermark check.
            return await _provider.UpdateWatermark(session.TicketReferenceId).ConfigureAwait(false);
        }

        /// <summary>
        /// A null activityIdsFilter means every activity on the ticket; a non-null empty set
        /// returns success at once, before the watermark is even checked.
        /// </summary>
        public async Task<BulkSyncResult> SyncActivities(WorkbenchSession session, IReadOnlySet<Guid>? activityIdsFilter, int watermark)
        {
            ArgumentNullException.ThrowIfNull(session);

            _externalIncidentConfigurationService.EnsureFeatureEnabled();
            var syncConfig = _helpers.ValidateSyncEnabledThrowing();

            if (activityIdsFilter != null && activityIdsFilter.Count == 0)
            {
                return new BulkSyncResult { Success = true, SyncResults = Array.Empty<SyncResult>() };
            }

            // A stale watermark throws OutdatedWatermark. Example: the client read 5, another
            // change bumped it to 6, and a call with 5 is rejected.
            if (!await IsWatermarkCurrent(session.TicketReferenceId, watermark).ConfigureAwait(false))
            {
                throw ExternalIncidentBusinessLogicException.OutdatedWatermark(watermark);
            }

            ExternalIncidentServer externalServer = await _helpers.GetServerByTicketGroup(session.TicketGroup);

            var activitiesFromDorriRo = await _ticketService.GetActivitiesByReferenceIds(session.TicketId, activityIdsFilter)
                .ConfigureAwait(false);

            // Only activity types listed in IndividualSyncOptions with true are kept; a type
            // missing from the map is excluded here, unlike IsSyncEnabled in GetActivityStatus,
            // which treats a missing type as enabled.
            ActivityEntity[] activitiesToSync = [.. activitiesFromDorriRo
                .Where(activity => syncConfig.IndividualSyncOptions.TryGetValue(activity.ActivityType, out bool syncable) && syncable)];

            if (activitiesToSync.Length == 0)
            {
                return new BulkSyncResult { Success = true, SyncResults = Array.Empty<SyncResult>() };
            }

            TransactionOptions transactionOptions = new TransactionOptions
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted
            };

            using TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled);

            // The ticket sync lock is taken inside the transaction, before anything is pushed.
            await _helpers.EnsureTicketSyncLockThrowing(session.TicketId, session.UserId).ConfigureAwait(false);

            // Device log activities must have their zip name and size filled before the push,
            // since PushActivitiesAsync sends the activities as they are after this step.
            FillZipAttachmentDetails(activitiesToSync);

            BulkSyncResult activityResult = await GetWorkbenchIntegration(externalServer.ServerType).PushActivitiesAsync(
                externalServer,
                session.ExternalTicketId,
                activitiesToSync,
                syncConfig.SyncFiles,
                syncConfig.IndividualSyncOptions,
                session.ExternalSessionId).ConfigureAwait(false);

            // When SyncFiles is off, the attachment result stays an empty success, so it neither
            // fails the sync nor changes the merged per-item results.
            BulkSyncResult attachmentResult = new BulkSyncResult { Success = true, SyncResults = Array.Empty<SyncResult>() };

            if (syncConfig.SyncFiles)
            {
                attachmentResult = await PushActivityAttachments(externalServer, session, activitiesToSync, syncConfig.IndividualSyncOptions)
                    .ConfigureAwait(false);
            }

            // Merged per-item results succeed only when the activity push succeeded and any
            // attachment result with the same ItemId did too.
            SyncResult[] syncResults = MergeResults(activityResult.SyncResults, attachmentResult.SyncResults).ToArray();

            // When attachments failed, the error is AttachmentsFailed even if activities failed as
            // well; ActivitiesFailed is reported only when every attachment succeeded. Example:
            // activities fail and attachments succeed, giving ActivitiesFailed.
            SyncFailReason? error = null;
            if (!activityResult.Success || !attachmentResult.Success)
            {
                error = attachmentResult.Success ? SyncFailReason.ActivitiesFailed : SyncFailReason.AttachmentsFailed;
            }

            BulkSyncResult result = new BulkSyncResult
            {
                Success = activityResult.Success && attachmentResult.Success,
                Error = error,
                SyncResults = syncResults
            };

            // Successful ItemIds are matched against ReferenceId.ToString() ignoring case, so ids
            // returned in upper case still match. An activity whose attachment failed is not in
            // this set and keeps its old status.
            HashSet<string> associatedActivityRefIds = syncResults
                .Where(r => r.Success)
                .Select(r => r.ItemId)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // This is a lazy query; it is enumerated inside UpdateActivitySyncStatus.
            IEnumerable<Guid> syncedActivityIds = activitiesToSync
                .Where(a => associatedActivityRefIds.Contains(a.ReferenceId.ToString()))
                .Select(a => a.ReferenceId);

            Log.InfoFormat(CultureInfo.InvariantCulture, "Updating activities {0} in workbench {1} (ticket {2}) to status {3}",
                string.Join(",", associatedActivityRefIds), session.ReferenceId, session.TicketId, SyncStatus.Synced);

            await _ticketService.UpdateActivitySyncStatus(syncedActivityIds, SyncStatus.Synced).ConfigureAwait(false);

            // The watermark is bumped whether or not every item succeeded, and only then is the
            // transaction completed.
            await _provider.UpdateWatermark(session.TicketReferenceId).ConfigureAwait(false);

            transactionScope.Complete();

            return result;
        }

        /// <summary>
        /// Uses the raw sync settings, where a type missing from IndividualSyncOptions counts as
        /// enabled. Results list Skipped items first, then the compared items in local order.
        /// </summary>
        public async Task<IReadOnlyCollection<SyncStatusResult>> GetActivityStatus(WorkbenchSession session)
        {
            ArgumentNullException.ThrowIfNull(session);

            _externalIncidentConfigurationService.EnsureFeatureEnabled();
            var syncConfig = _externalIncidentConfigurationService.ConfigGetSyncSettings();

            ActivityEntity[] localActivities = (await _ticketService.GetActivitiesByReferenceIds(session.TicketId, null))
                .Where(activity => IsSyncEnabled(syncConfig.IndividualSyncOptions, activity.ActivityType))
                .ToArray();

            if (localActivities.Length == 0)
            {
                return Array.Empty<SyncStatusResult>();
            }

            // Determine which ones weren't synced
            ExternalIncidentServer externalServer = await _helpers.GetServerByTicketGroup(session.TicketGroup);

            // Standalone servers have no remote side, so each item's stored SyncStatus is mapped
            // directly by TicketSyncStatusToExternalSyncStatus.
            if (externalServer.ServerType == IntegrationType.Standalone)
            {
                return BuildSyncStatusCollection<ActivityEntity>(localActivities, getLocalSyncStatus: a => a.SyncStatus, getItemId: a => a.ReferenceId.ToString());
            }

            // Activities never synced (SyncStatus None) are reported as Skipped without being
            // looked up remotely.
            List<SyncStatusResult> result = localActivities
                .Where(a => a.SyncStatus == SyncStatus.None)
                .Select(a => new SyncStatusResult { Status = ExternalSyncStatus.Skipped, ItemId = a.ReferenceId.ToString() })
                .ToList();

            var syncedActivities = localActivities
                    .Where(a => a.SyncStatus != SyncStatus.None);

            // Obtain remote activities
            IReadOnlyCollection<ExternalActivityRecord> remoteActivitiesRaw = await GetWorkbenchIntegration(externalServer.ServerType)
                .GetRemoteActivitiesAsync(externalServer, session.ExternalTicketId);
            // Remote records are keyed by correlation id, ignoring case; two records whose ids
            // differ only in case make ToDictionary throw ArgumentException.
            var remoteActivities = remoteActivitiesRaw.ToDictionary(
                remoteActivity => remoteActivity.CorrelationId,
                remoteActivity => remoteActivity,
                StringComparer.OrdinalIgnoreCase);

            // Determine which local activities are missing remotely
            foreach (var localActivity in syncedActivities)
            {
                if (remoteActivities.TryGetValue(localActivity.ReferenceId.ToString(), out ExternalActivityRecord? remoteActivity))
                {
                    // The global SyncFiles setting, not the activity itself, decides whether a
                    // remote attachment is required for InSync.
                    bool hasAttachment = syncConfig.SyncFiles;
                    result.Add(new SyncStatusResult
                    {
                        Status = ActivityIsInSync(localActivity, remoteActivity, hasAttachment) ? ExternalSyncStatus.InSync : ExternalSyncStatus.OutOfSync,
                        ItemId = localActivity.ReferenceId.ToString()
                    });
                }
                else
                {
                    // A previously synced activity with no remote record of the same correlation
                    // id is reported as NotFound.
                    result.Add(
                        new SyncStatusResult
                        {
                            ItemId = localActivity.ReferenceId.ToString(),
                            Status = ExternalSyncStatus.NotFound
                        }
                    );
                }
            }

            return result;
        }

        /// <summary>
        /// Filter and watermark rules differ from SyncActivities: the watermark is checked first,
        /// an explicit false for "devices" returns an empty success, and a non-null empty filter
        /// returns Success false with no error and no items.
        /// </summary>
        public async Task<BulkSyncResult> SyncAssociatedDevices(ClaimsIdentity claimsIdentity, WorkbenchSession session,
            IReadOnlySet<string>? deviceIdsFilter, int watermark)
        {
            ArgumentNullException.ThrowIfNull(claimsIdentity);
            ArgumentNullException.ThrowIfNull(session);

            _externalIncidentConfigurationService.EnsureFeatureEnabled();
            var syncConfig = _helpers.ValidateSyncEnabledThrowing();

            // CheckWatermark itself throws OutdatedWatermark on a mismatch and otherwise returns
            // true.
            if (!await CheckWatermark(session.TicketReferenceId, watermark).ConfigureAwait(false))
            {
                throw ExternalIncidentBusinessLogicException.OutdatedWatermark(watermark);
            }

            // Only an explicit false disables device sync; a missing "devices" key lets the sync
            // go on.
            if (syncConfig.IndividualSyncOptions.TryGetValue("devices", out bool syncable) && !syncable)
            {
                return new BulkSyncResult { Success = true, SyncResults = Array.Empty<SyncResult>() };
            }


            if (deviceIdsFilter != null && deviceIdsFilter.Count == 0)
            {
                return new BulkSyncResult { Success = false, Error = null, SyncResults = Array.Empty<SyncResult>() };
            }

            ExternalIncidentServer externalServer = await _helpers.GetServerByTicketGroup(session.TicketGroup);

            if (session.ExternalTicketId == null)
            {
                Log.WarnFormat("Supported integration tickets should have external ticket id");
                throw new InvalidOperationException();
            }

            // The external incident watermark stored on the session must still match the remote
            // one; otherwise a Conflict result is returned instead of pushing over remote changes.
            // Standalone servers always pass this check.
            if (!await CheckExternalServerWatermark(externalServer, session.ExternalTicketId, session.ExternalWatermark))
            {
                return new BulkSyncResult { Success = false, Error = SyncFailReason.Conflict, SyncResults = Array.Empty<SyncResult>() };
            }

            // Determine devices to sync
            AssociatedDevice[] devicesToSync = (await _helpers.GetAssociatedDevicesFiltered(session.TicketId, deviceIdsFilter, session.ReferenceId)
                .ConfigureAwait(false)).ToArray();

            if (devicesToSync.Length == 0)
            {
                return new BulkSyncResult { Success = true, SyncResults = Array.Empty<SyncResult>() };
            }

            // Push devices
            DeviceModel[] deviceModels = (await _helpers.GetDeviceInfo(claimsIdentity, devicesToSync.Select(d => d.McDeviceId).ToList()).ConfigureAwait(false)).ToArray();

            // Device ids from the push results are later matched against McDeviceId, not DeviceId.
            BulkSyncResult pushResult = await GetWorkbenchIntegration(externalServer.ServerType).PushDevicesAsync(externalServer, session.ExternalTicketId, deviceModels, session.ExternalSessionId).ConfigureAwait(false);

            // The session's external watermark is refreshed after this service's own push, so that
            // the next CheckExternalServerWatermark compares against the incident as it now
            // stands.
            await UpdateWorkbenchSessionExternalWatermark(session);

            // This set uses the default ordinal, case-sensitive comparer, unlike the
            // case-insensitive set used for activities.
            HashSet<string> associatedMcIds = pushResult.SyncResults.Where(r => r.Success).Select(r => r.ItemId).ToHashSet();
            var associatedDeviceDbIds = devicesToSync.Where(d => associatedMcIds.Contains(d.McDeviceId)).Select(d => d.DeviceId);

            Log.InfoFormat(CultureInfo.InvariantCulture, "Updating devices {0} in workbench {1} (ticket {2}) to status {3}",
                string.Join(",", associatedMcIds), session.ReferenceId, session.TicketId, SyncStatus.Synced);


            // No TransactionScope is opened in this method, unlike SyncActivities; the watermark
            // bump and the status update are separate calls.
            await _provider.UpdateWatermark(session.TicketReferenceId).ConfigureAwait(false);

            await _ticketService.UpdateTicketDeviceSyncStatus(session.TicketId, associatedDeviceDbIds, SyncStatus.Synced).ConfigureAwait(false);

            return pushResult;
        }

        /// <summary>
        /// Returns -1 when the remote incident changed since the session last read its watermark;
        /// otherwise it returns the new local watermark after the device has been removed.
        /// </summary>
        public async Task<int> DisassociateDeviceSyncing(WorkbenchSession session, string deviceId)
        {
            ArgumentNullException.ThrowIfNull(session);
            ArgumentException.ThrowIfNullOrWhiteSpace(deviceId);

            _externalIncidentConfigurationService.EnsureFeatureEnabled();

            ExternalIncidentServer externalServer = await _helpers.GetServerByTicketGroup(session.TicketGroup);

            // Check watermark
            if (externalServer.ServerType != IntegrationType.Standalone)
            {
                if (session.ExternalTicketId == null)
                {
                    Log.WarnFormat("Supported integration tickets should have external ticket id");
                    throw new InvalidOperationException();
                }

                if (!await CheckExternalServerWatermark(externalServer, session.ExternalTicketId, session.ExternalWatermark))
                {
                    return -1;
                }
            }

            // Get device to be disassociated
            AssociatedDevice? deviceToDisassociate = (await _helpers.GetAssociatedDevicesFiltered(session.TicketId, new HashSet<string> { deviceId }, session.ReferenceId)
                .ConfigureAwait(false)).FirstOrDefault();

            // The device must be associated with this ticket; otherwise ItemNotAssociated is
            // thrown before anything is sent remotely.
            if (deviceToDisassociate == default)
            {
                throw ExternalIncidentBusinessLogicException.ItemNotAssociated(session.ReferenceId, deviceId);
            }

            // Push disassociation
            if (externalServer.ServerType != IntegrationType.Standalone)
            {
                // The remote disassociation comes before the local one, so a failed push leaves
                // the device associated locally.
                await GetWorkbenchIntegration(externalServer.ServerType).PushDeviceDisassociationAsync(externalServer, session.ExternalTicketId, deviceToDisassociate, session.ExternalSessionId);
            }

            await UpdateWorkbenchSessionExternalWatermark(session);

            // Do disassociation
            Log.InfoFormat("Removing device {0} from workbench {1} (ticket {2})", deviceId, session.ReferenceId, session.TicketId);
            await _ticketService.DisassociateDevices(session.UserId, session.TicketId, new[] { deviceId });

            return await _provider.UpdateWatermark(session.TicketReferenceId).ConfigureAwait(false);
        }

        public async Task<IReadOnlyCollection<SyncStatusResult>> GetDeviceStatus(ClaimsIdentity claimsIdentity, WorkbenchSession session)
        {
            ArgumentNullException.ThrowIfNull(claimsIdentity);
            ArgumentNullException.ThrowIfNull(session);

            _externalIncidentConfigurationService.EnsureFeatureEnabled();

            // As in SyncAssociatedDevices, only an explicit false for "devices" switches status
            // reporting off.
            if (_externalIncidentConfigurationService.ConfigGetSyncSettings().IndividualSyncOptions.TryGetValue("devices", out bool syncable) 
                && !syncable)
            {
                return Array.Empty<SyncStatusResult>();
            }

            // Get local device status
            AssociatedDevice[] localAssociatedDevices = await _helpers.GetAssociatedDevicesFiltered(session.TicketId, null, session.ReferenceId)
                .ConfigureAwait(false);

            if (localAssociatedDevices.Length == 0)
            {
                return Array.Empty<SyncStatusResult>();
            }

            // Determine which ones weren't synced
            ExternalIncidentServer externalServer = await _helpers.GetServerByTicketGroup(session.TicketGroup);

            if (externalServer.ServerType == IntegrationType.Standalone)
            {
                return BuildSyncStatusCollection<AssociatedDevice>(localAssociatedDevices, getLocalSyncStatus: a => a.SyncStatus, getItemId: a => a.DorriRoDeviceId);
            }

            // Devices with SyncStatus None are Skipped and identified by DorriRoDeviceId, while
            // compared devices below are identified by the DeviceId of their DeviceModel.
            List<SyncStatusResult> result = localAssociatedDevices.Where(d => d.SyncStatus == SyncStatus.None)
                .Select(d => new SyncStatusResult { Status = ExternalSyncStatus.Skipped, ItemId = d.DorriRoDeviceId })
                .ToList();

            // We cannot rely solely on the XS model as comparison, it needs to be cross-checked with device info
            IEnumerable<string> syncedIdentifiers = localAssociatedDevices
                .Where(d => d.SyncStatus != SyncStatus.None)
                .Select(d => d.McDeviceId);

            // Synced devices are looked up again for their current details; a synced device for
            // which GetDeviceInfo returns no model does not appear in the result at all.
            IEnumerable<DeviceModel> syncedDeviceModels = await _helpers.GetDeviceInfo(claimsIdentity, syncedIdentifiers)
                .ConfigureAwait(false);

            // Obtain remote devices
            IReadOnlyCollection<ExternalDeviceRecord> remoteDevicesRaw = await GetWorkbenchIntegration(externalServer.ServerType)
                .GetIncidentDevicesAsync(externalServer, session.ExternalTicketId);
            // Remote devices are keyed by ExternalDeviceId ignoring case; ids that differ only in
            // case make ToDictionary throw.
            var remoteDevices = remoteDevicesRaw.ToDictionary(
                remoteDevice => remoteDevice.ExternalDeviceId,
                remoteDevice => remoteDevice,
                StringComparer.OrdinalIgnoreCase);

            // Determine which local devices are missing remotely
            foreach (var device in syncedDeviceModels)
            {
                // A matched device is InSync only if DeviceIsInSync finds every compared field
                // equal; an unmatched one is NotFound.
                if (remoteDevices.TryGetValue(device.McDeviceId, out ExternalDeviceRecord remoteDevice))
                {
                    result.Add(new SyncStatusResult
                    {
                        Status = DeviceIsInSync(device, remoteDevice) ? ExternalSyncStatus.InSync : ExternalSyncStatus.OutOfSync,
                        ItemId = device.DeviceId
                    });
                }
                else
                {
                    result.Add(
                        new SyncStatusResult
                        {
                            ItemId = device.DeviceId,
                            Status = ExternalSyncStatus.NotFound
                        }
                    );
                }
            }

            return result;
        }

        /// <summary>
        /// The feature switch is checked before the null check here, so a disabled feature is
        /// reported even for a null session.
        /// </summary>
        public async Task<DateTime?> GetWorkbenchLastSyncTime(WorkbenchSession session)
        {
            _externalIncidentConfigurationService.EnsureFeatureEnabled();

            ArgumentNullException.ThrowIfNull(session);
            _helpers.ValidateSyncEnabledThrowing();

            return await _provider.GetWorkbenchLastSyncTime(session.TicketReferenceId);
        }

        /// <inheritdoc />
        public async Task<WorkbenchWatermark> GetWatermark(Guid userId, Guid dorriroSessionId, Guid sessionReferenceId)
        {
            // Empty ids throw ArgumentException and a session owned by someone else throws
            // SecurityException; the watermark is read by the session's ticket reference id.
            var session = await GetWorkbenchSession(userId, dorriroSessionId, sessionReferenceId)
                ?? throw new SecurityException();
            var result = await _provider.GetWatermark(session.TicketReferenceId);
            return new WorkbenchWatermark()
            {
                TicketId = session.TicketId,
                Watermark = result
            };
        }

        /// <inheritdoc />
        public async Task<WorkbenchWatermark> UpdateWatermark(Guid userId, Guid dorriroSessionId, Guid sessionReferenceId)
        {
            // Bumps the ticket watermark and returns the provider's new value, which invalidates
            // watermarks other clients still hold.
            var session = await GetWorkbenchSession(userId, dorriroSessionId, sessionReferenceId)
                ?? throw new SecurityException();
            var result = await _provider.UpdateWatermark(session.TicketReferenceId);
            return new WorkbenchWatermark()
            {
                TicketId = session.TicketId,
                Watermark = result
            };
        }

        /// <summary>
        /// Never returns false: a mismatch throws OutdatedWatermark, and a match returns true.
        /// IsWatermarkCurrent is the variant that returns false instead.
        /// </summary>
        public async Task<bool> CheckWatermark(Guid ticketReferenceId, int watermark)
        {
            var result = await _provider.GetWatermark(ticketReferenceId);
            if (watermark != result)
            {
                throw ExternalIncidentBusinessLogicException.OutdatedWatermark(watermark);
            }

            return true;
        }

        /// <summary>
        /// Reconciles the local ticket's devices with the device ids associated remotely, in
        /// External mode; Standalone servers return without any change.
        /// </summary>
        public async Task UpdateWorkbenchWithExternalDevices(Guid userId, WorkbenchSession session)
        {
            ExternalIncidentServer externalServer = await _helpers.GetServerByTicketGroup(session.TicketGroup);

            if (externalServer.ServerType == IntegrationType.Standalone)
            {
                return;
            }

            IReadOnlyCollection<string> deviceIds = await GetWorkbenchIntegration(externalServer.ServerType).GetAssociatedDeviceIds(externalServer, session.ExternalTicketId);
            await _provider.SyncDevices(
                userId,
                session.TicketReferenceId, deviceIds, reconcileMode: ReconcileMode.External, true
            );
        }

        public async Task UpdateWorkbenchSessionExternalWatermark(WorkbenchSession session)
        {
            ExternalIncidentServer externalServer = await _helpers.GetServerByTicketGroup(session.TicketGroup);

            if (externalServer.ServerType == IntegrationType.Standalone)
            {
                return;
            }

            int externalWatermark = await GetWorkbenchIntegration(externalServer.ServerType)
                .GetIncidentWatermark(externalServer, session.ExternalTicketId);

            // The new external watermark is stored first, and the record returned by the provider
            // is what gets cached.
            WorkbenchSession newSessionVersion = await _provider.UpdateWorkbenchSessionWatermark(session.ReferenceId, externalWatermark);
            // A new WorkbenchSession is built from the stored values and replaces the cache entry
            // under the reference id, so later lookups see the new ExternalWatermark. The session
            // argument itself is never assigned to here.
            _workbenchCache.Set(session.ReferenceId,
                new WorkbenchSession
                {
                    SessionId = newSessionVersion.SessionId,
                    ReferenceId = newSessionVersion.ReferenceId,
                    ExternalSessionId = newSessionVersion.ExternalSessionId,
                    TicketId = newSessionVersion.TicketId,
                    ExternalUserId = newSessionVersion.ExternalUserId,
                    UserId = newSessionVersion.UserId,
                    ExternalTicketId = newSessionVersion.ExternalTicketId,
                    TicketGroup = newSessionVersion.TicketGroup,
                    ExternalWatermark = newSessionVersion.ExternalWatermark,
                    CreationTime = newSessionVersion.CreationTime,
                    TicketReferenceId = newSessionVersion.TicketReferenceId,
                    ExternalUrl = newSessionVersion.ExternalUrl
                },
                new MemoryCacheEntryOptions { SlidingExpiration = TimeSpan.FromMinutes(WorkbenchCacheSlidingWindowMinutes) }
            );
        }

        /// <inheritdoc />
        public async Task<IntegrationType> GetServerType(Guid workbenchSessionReferenceId, ClaimsIdentity identity)
        {
            // User and DorriRo session ids come from the claims through the helper, not from the
            // claim parsing used in CreateActivity.
            _helpers.CheckUserClaims(identity, out Guid userId, out Guid dorriroSessionId);
            WorkbenchSession session = await GetWorkbenchSession(userId, dorriroSessionId, workbenchSessionReferenceId);

            // A null session means the reference id does not belong to this user and DorriRo
            // session.
            if (session == null)
            {
                throw new ArgumentException(nameof(workbenchSessionReferenceId));
            }

            ExternalIncidentServer externalServer = await _helpers.GetServerByTicketGroup(session.TicketGroup);

            return externalServer.ServerType;
        }

        /// <summary>
        /// On a cache miss the provider result is cached under the reference id even when it is
        /// null; the cache's TryGetValue then reports the null entry as found, so an unknown id is
        /// not queried again until the entry expires.
        /// </summary>
        private async Task<WorkbenchSession?> GetWorkbenchSessionByReferenceId(Guid userId, Guid dorriroSessionId, Guid referenceId)
        {
            if (!_workbenchCache.TryGetValue(referenceId, out WorkbenchSession? session))
            {
                session = await _provider.GetWorkbenchSession(referenceId).ConfigureAwait(false);
                _workbenchCache.Set(referenceId, session,
                    new MemoryCacheEntryOptions { SlidingExpiration = TimeSpan.FromMinutes(WorkbenchCacheSlidingWindowMinutes) }
                );
            }

            // A cached or stored session is returned only to the same user and DorriRo session it
            // was created for; any mismatch yields null, which callers turn into a
            // SecurityException.
            return
                session != null
                && session.SessionId == dorriroSessionId && session.UserId == userId
                    ? session
                    : null;
        }

        /// <summary>
        /// Returns true for Standalone servers, which have no external incident; otherwise the
        /// given watermark must equal the incident's current one exactly.
        /// </summary>
        private async Task<bool> CheckExternalServerWatermark(ExternalIncidentServer externalServer, string externalIncidentId, int watermark)
        {
            if (externalServer.ServerType == IntegrationType.Standalone)
            {
                return true;
            }

            int externalWatermark = await GetWorkbenchIntegration(externalServer.ServerType).GetIncidentWatermark(
                    externalServer,
                    externalIncidentId);

            return watermark == externalWatermark;
        }

        /// <summary>
        /// Non-throwing comparison used by SyncActivities, which raises the OutdatedWatermark
        /// exception itself.
        /// </summary>
        private async Task<bool> IsWatermarkCurrent(Guid ticketReferenceId, int watermark)
        {
            int currentWatermark = await _provider.GetWatermark(ticketReferenceId);
            return watermark == currentWatermark;
        }

        /// <summary>
        /// A new integration is requested from the factory for each call, so nothing is cached in
        /// this class.
        /// </summary>
        private IWorkbenchIntegration GetWorkbenchIntegration(IntegrationType type)
        {
            return _workbenchIntegrationFactory.Create(type);
        }

        /// <summary>
        /// The check is skipped when either version is unknown. Only a Lesser result from
        /// VersionHelper rejects the application; equal or higher versions pass.
        /// </summary>
        private async Task EnsureSupportedVersion(ExternalIncidentServer externalServer)
        {
            string? minimumSuppored = await GetWorkbenchIntegration(externalServer.ServerType).GetMinimalSupportedXs(externalServer);
            // The running version is the file version of the entry assembly's file, or of this
            // assembly when there is no entry assembly.
            string? actualVersion = FileVersionInfo.GetVersionInfo((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location).FileVersion;
            if (minimumSuppored != null && actualVersion != null)
            {
                if (VersionHelper.CompareVersion(actualVersion, minimumSuppored) == VersionComparerResult.Lesser)
                {
                    throw ExternalIncidentBusinessLogicException.UnsupportedAppVersion(actualVersion, minimumSuppored);
                }
            }
        }

        /// <summary>
        /// An empty attachment map returns an empty success without any remote call.
        /// </summary>
        private async Task<BulkSyncResult> PushMissingAttachments(ExternalIncidentServer externalServer, IReadOnlyDictionary<Guid, Attachment> attachments, IReadOnlyCollection<ActivityQueryRecord> remoteActivities)
        {
            if (attachments.Count == 0)
            {
                return new BulkSyncResult { Success = true, SyncResults = Array.Empty<SyncResult>() };
            }

            // Each attachment is uploaded against the remote activity with the matching
            // correlation id; attachments without a matching remote activity are reported as failed items.
            var matches = attachments
                .Select(attachment => (attachment, remote: remoteActivities.FirstOrDefault(ar => string.Equals(ar.ActCorrelationId, attachment.Key.ToString(), StringComparison.OrdinalIgnoreCase))))
                .ToArray();
            // When several remote activities share a correlation id, FirstOrDefault above picks
            // the first, and only attachments with no match at all count as unmatched.
            Guid[] unmatched = matches.Where(match => match.remote == null).Select(match => match.attachment.Key).ToArray();

            AttachmentActivityUpload[] attachmentsToPush = matches
                .Where(match => match.remote != null)
                .Select(match => new AttachmentActivityUpload
                {
                    SysId = match.remote!.ActSysId,
                    ReferenceId = match.attachment.Key,
                    FileName = match.attachment.Value.FileName,
                    FileStream = match.attachment.Value.FileStream,
                }
                )
                .ToArray();

            // PushAttachments is called even when nothing matched, with an empty array; the
            // streams of matched attachments go with it and are not disposed in this method.
            BulkSyncResult pushResult = await _serviceNowService.PushAttachments(externalServer, attachmentsToPush).ConfigureAwait(false);
            if (unmatched.Length == 0)
            {
                return pushResult;
            }

            // The streams of unmatched attachments are never handed on, so they are disposed here.
            foreach (Guid id in unmatched)
            {
                attachments[id].FileStream.Dispose();
            }

            // With unmatched items the overall result always fails. Example: three attachments,
            // one unmatched, gives two pushed results plus one failed item, with Success false and
            // the push's Error kept.
            return new BulkSyncResult
            {
                Success = false,
                Error = pushResult.Error,
                SyncResults = pushResult.SyncResults
                    .Concat(unmatched.Select(id => new SyncResult { ItemId = id.ToString(), Success = false }))
                    .ToArray()
            };
        }

        /// <summary>
        /// Uploads an attachment for every syncable activity unless a previously synced activity
        /// already has one remotely. The remote list is read after PushActivitiesAsync in
        /// SyncActivities, so activities pushed in the same call can already be matched.
        /// </summary>
        private async Task<BulkSyncResult> PushActivityAttachments(ExternalIncidentServer externalServer, WorkbenchSession session, ActivityEntity[] activitiesToSync, Dictionary<string, bool> individualSyncOptions)
        {
            // Sized for the worst case, where every activity already has a remote attachment.
            HashSet<Guid> remoteAttachmentActivityIds = new HashSet<Guid>(activitiesToSync.Length);
            var syncedActivities = activitiesToSync
                .Where(a => a.SyncStatus != SyncStatus.None);

            // Determine which attachments were before synced but are now missing.
            IReadOnlyCollection<ActivityQueryRecord> remoteActivities = await _serviceNowService.GetActivitiesAndAttachments(externalServer, session.ExternalTicketId);

            // Correlation ids that differ only in case make ToDictionary throw ArgumentException.
            Dictionary<string, ActivityQueryRecord> indexed = remoteActivities.ToDictionary(
                remoteActivity => remoteActivity.ActCorrelationId,
                remoteActivity => remoteActivity,
                StringComparer.OrdinalIgnoreCase);

            foreach (ActivityEntity activity in syncedActivities)
            {
                if (!indexed.TryGetValue(activity.ReferenceId.ToString(), out ActivityQueryRecord? remoteActivity))
                {
                    // A synced activity missing remotely is only logged; it stays outside the set,
                    // so its attachment is still selected and then reported as unmatched in
                    // PushMissingAttachments.
                    Log.InfoFormat("Previously synced activity {0} missing remotely from", activity.ReferenceId);
                }
                else if (activity.ActivityTypeId != ServiceNowDeviceLogTypeId &&
                         activity.ActivityTypeId != ServiceNowAttachedFileTypeId &&
                         activity.ActivityTypeId != ServiceNowEnteredInDratavoDorriRo &&
                         RemoteActivityHasAnAttachment(remoteActivity))
                {
                    // Activities of the three special type ids are never added here, so their
                    // attachments are pushed on every sync.
                    remoteAttachmentActivityIds.Add(activity.ReferenceId);
                }
            }

            // Select activities whose attachments are not present remotely
            ActivityEntity[] attachmentActivities = activitiesToSync.Where(activity => !remoteAttachmentActivityIds.Contains(activity.ReferenceId)
                && individualSyncOptions.TryGetValue(activity.ActivityType, out bool syncable) && syncable)
                .ToArray();

            // Keyed by activity reference id; activities without an attachment are simply absent
            // from the map.
            Dictionary<Guid, Attachment> attachments = _ticketService.GetActivityAttachments(attachmentActivities, false);

            return await PushMissingAttachments(externalServer, attachments, remoteActivities).ConfigureAwait(false);
        }

        /// <summary>
        /// Device log activities get their zip file name and byte size from the stored attachment
        /// before the push. The streams are opened only to read these values and are then disposed;
        /// PushActivityAttachments fetches them again when uploading.
        /// </summary>
        private void FillZipAttachmentDetails(ActivityEntity[] activitiesToPush)
        {
            ActivityEntity[] zipActivities = activitiesToPush.Where(activity => activity.ActivityType == "devicelog").ToArray();

            if (zipActivities.Length == 0)
            {
                return;
            }

            var attachments = _ticketService.GetActivityAttachments(zipActivities, false);

            foreach (ActivityEntity activity in zipActivities)
            {
                // The Details of a devicelog activity are assumed to be
                // DeviceCaptureActivityDetails; any other type makes the cast yield null and the
                // assignment throw NullReferenceException.
                if (attachments.TryGetValue(activity.ReferenceId, out Attachment attachment))
                {
                    ((activity.Details as DeviceCaptureActivityDetails)!).ZipFileName = attachment.FileName;
                    ((activity.Details as DeviceCaptureActivityDetails)!).ZipFileSize = attachment.FileStream.Length;
                }
            }

            // Every fetched stream is disposed, including any that belong to activities not found
            // in the loop above.
            foreach (Attachment attachment in attachments.Values)
            {
                attachment.FileStream.Dispose();
            }
        }

        /// <summary>
        /// Left join on ItemId with the default ordinal comparer: each activity result is kept, and
        /// attachment results with no matching activity are dropped. Example: activity A succeeded
        /// and its attachment failed, so A is reported failed with the attachment's Error. Error is
        /// null when there is no attachment result.
        /// </summary>
        private IEnumerable<SyncResult> MergeResults(IEnumerable<SyncResult> activityResults, IReadOnlyCollection<SyncResult> attachmentResults)
        {
            return activityResults.GroupJoin(attachmentResults, activity => activity.ItemId, attachment => attachment.ItemId,
                (activity, attachment) => new { Activity = activity, Attachment = attachment.FirstOrDefault() })
                .Select(joined => new SyncResult { ItemId = joined.Activity.ItemId, Success = joined.Activity.Success && (joined.Attachment == null || joined.Attachment.Success), Error = joined.Attachment?.Error });
        }

        /// <summary>
        /// None maps to Skipped, Synced maps to InSync, and every other status maps to OutOfSync.
        /// </summary>
        internal static ExternalSyncStatus TicketSyncStatusToExternalSyncStatus<T>(SyncStatus syncStatus)
        {
            return syncStatus switch
            {
                SyncStatus.None => ExternalSyncStatus.Skipped,
                SyncStatus.Synced => ExternalSyncStatus.InSync,
                _ => ExternalSyncStatus.OutOfSync,
            };
        }

        /// <summary>
        /// Returns one result per local item, in input order.
        /// </summary>
        private static IReadOnlyCollection<SyncStatusResult> BuildSyncStatusCollection<T>(IEnumerable<T> localItems, Func<T, SyncStatus> getLocalSyncStatus, Func<T, string> getItemId)
        {
            return localItems
                .Select(item => new SyncStatusResult { Status = TicketSyncStatusToExternalSyncStatus<T>(getLocalSyncStatus(item)), ItemId = getItemId(item) })
                .ToArray();
        }

        /// <summary>
        /// A missing key means enabled and only an explicit false disables. Example: with {"note":
        /// false}, "note" gives false and "call" gives true.
        /// </summary>
        private static bool IsSyncEnabled(IReadOnlyDictionary<string, bool> syncOptions, string key)
        {
            return !syncOptions.TryGetValue(key, out bool syncable) || syncable;
        }

        /// <summary>
        /// Descriptions are compared ordinally, so a change in case counts as a difference. For the
        /// three special type ids only the description counts; for others, when hasAttachment is
        /// true, the remote record must also report an attachment.
        /// </summary>
        private static bool ActivityIsInSync(ActivityEntity original, ExternalActivityRecord remote, bool hasAttachment)
        {
            return original.ActivityTypeId switch
            {
                ServiceNowDeviceLogTypeId or ServiceNowAttachedFileTypeId or ServiceNowEnteredInDratavoDorriRo => string.Equals(remote.Description, original.Description, StringComparison.Ordinal),
                _ => string.Equals(remote.Description, original.Description, StringComparison.Ordinal) && (!hasAttachment || remote.HasAttachment),
            };
        }

        /// <summary>
        /// Whitespace-only or null input becomes null and anything else is trimmed. Example: "
        /// AB12 " gives "AB12", and "" and null compare equal afterwards.
        /// </summary>
        internal static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

        /// <summary>
        /// Any one of the four attachment fields being non-empty is enough to count as an
        /// attachment.
        /// </summary>
        private static bool RemoteActivityHasAnAttachment(ActivityQueryRecord remote)
        {
            return !string.IsNullOrEmpty(remote.AttachmentSysId) ||
                   !string.IsNullOrEmpty(remote.AttachmentFileName) ||
                   !string.IsNullOrEmpty(remote.AttachmentSize) ||
                   !string.IsNullOrEmpty(remote.AttachmentType);
        }

        /// <summary>
        /// Compares a local and remote device.
        /// </summary>
        /// <param name="local">The local device.</param>
        /// <param name="remote">The remote device.</param>
        /// <returns>true if local and remote have identical groups, names and identifiers, false otherwise</returns>
        private static bool DeviceIsInSync(DeviceModel local, ExternalDeviceRecord remote)
        {
            // The MAC is compared as a parsed PhysicalAddress, by its bytes, so different
            // separator styles of the same address do not count as a difference.
            PhysicalAddress.TryParse(local.MacAddress, out PhysicalAddress serializedMac);

            // The text fields are compared ignoring case; the OS version, serial number and MAC
            // must match as well, with serials that are empty or only whitespace treated as
            // absent.
            return string.Equals(remote.DeviceGroupPath, local.Path, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(remote.Name, local.DeviceName, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(remote.OsVersion, local.OSVersion, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(NullIfEmpty(remote.SerialNumber), NullIfEmpty(local.HardwareSerialNumber), StringComparison.OrdinalIgnoreCase) &&
                   object.Equals(serializedMac, remote.MacAddress);
        }
    }
}
