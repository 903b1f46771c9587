/*
 * Serves the external incident workbench flow. It finds the external server record for a request,
 * checks the caller's access through the access control service, checks that sync is enabled and
 * takes the ticket sync lock. UpsertWorkbenchThrowing finds or creates a workbench through the
 * workbench provider and reconciles its devices. CreateWorkbenchSessionThrowing opens a session
 * for a workbench id, such as one returned by the upsert. The only shared state is the memory
 * cache, where each new workbench session is stored under its own id.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using log4net;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ExternalIncident.Implementation.Providers;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Extensions;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Contracts;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

internal class WorkbenchHelpers : IWorkbenchHelpers
{
    /// <summary>
    /// Used as a sliding expiration, so a cached session stays alive as long as it is read at least
    /// once every 60 minutes.
    /// </summary>
    private const uint WorkbenchSessionCacheExpirationTimeMinutes = 60;

    private readonly IXSightTicketService ticketService;
    private readonly IExternalIncidentConfigurationService configurationService;
    private readonly IServiceClientFactory serviceClientFactory;
    private readonly ITokenGenerator tokenGenerator;
    private readonly IMemoryCache memoryCache;
    private readonly IWorkbenchProvider workbenchIntegrationProvider;
    private readonly IAccessControlService accessControlService;
    private static readonly ILog mLogger = LogManager.GetLogger(typeof(WorkbenchHelpers));

    public WorkbenchHelpers(IWorkbenchProvider workbenchProvider, IXSightTicketService dorriRoTicketService, IExternalIncidentConfigurationService externalIncidentConfigurationService,
        IServiceClientFactory serviceClientFactory, ITokenGenerator tokenGenerator, IMemoryCache memoryCache, IAccessControlService accessControlService)
    {
        ticketService = dorriRoTicketService;
        configurationService = externalIncidentConfigurationService;
        this.serviceClientFactory = serviceClientFactory;
        this.tokenGenerator = tokenGenerator;
        this.memoryCache = memoryCache;
        workbenchIntegrationProvider = workbenchProvider;
        this.accessControlService = accessControlService;
    }

    /// <summary>
    /// An identity with exactly one "scope" claim whose value is "mcp_scope" passes without any
    /// lookup. Every other identity needs the AccessEI permission and also all the requested
    /// permissions on this ticket group's WorkbenchGroup resource. Both access calls run even when
    /// the first one already fails.
    /// </summary>
    public async Task<bool> HasAccess(ClaimsIdentity identity, int ticketGroup, params string[] requiredPermissions)
    {
        // The Count check means an identity with two scope claims is never treated as MCP, even if
        // one of them is "mcp_scope".
        var isMcAgent = identity.Claims.Count(c => c.Type == "scope") == 1
            && identity.Claims.First(c => c.Type == "scope").Value == "mcp_scope";
        if (isMcAgent)
        {
            // MCP agent has access to all workbenches.
            return true;
        }

        var hasEiAccess = await accessControlService.IsUserAllowed(identity, new[] { "AccessEI" });
        var hasAccessToWorkbench = await accessControlService.IsUserAllowedFeatures(identity, ResourceType.WorkbenchGroup, ticketGroup,
            requiredPermissions);
        return hasEiAccess && hasAccessToWorkbench;
    }

    /// <summary>
    /// A null filter returns every associated device. Otherwise every filtered id must be
    /// associated. For example, with associated {A,B,C}, filter {A} returns [A], while filter {A,D}
    /// throws ItemNotAssociated with "D".
    /// </summary>
    public async Task<AssociatedDevice[]> GetAssociatedDevicesFiltered(int ticketId, IReadOnlySet<string> filter,  Guid workbenchReferenceId)
    {
        var associatedDevices = (await ticketService.GetAssociatedDevices(ticketId)).ToArray();

        if (filter == null)
        {
            return associatedDevices;
        }

        // This is a set difference, so it holds the filter ids that have no associated device, and
        // duplicates appear only once.
        var unexpected = filter.Except(associatedDevices.Select(associated => associated.DorriRoDeviceId)).ToArray();
        if (unexpected.Length == 0)
        {
            return associatedDevices.Where(device => filter.Contains(device.DorriRoDeviceId)).ToArray();
        }

        throw ExternalIncidentBusinessLogicException.ItemNotAssociated(workbenchReferenceId, string.Join(",", unexpected));
    }

    public async Task<IEnumerable<DeviceModel>> GetDeviceInfo(ClaimsIdentity claimsIdentity, IEnumerable<string> mcDeviceIds)
    {
        // An empty id list returns at once, so no service client or token is created.
        if (!mcDeviceIds.Any())
        {
            return [];
        }

        var serviceClient = serviceClientFactory.CreateServiceClient<Service.Contracts.Device.IDeviceService>();
        // The help desk token is built from the caller's identity plus a Service=Device claim and
        // is applied to this client's connection before the call.
        var token = tokenGenerator.GenerateHelpDeskToken(claimsIdentity, new Claim("Service", "Device"));
        serviceClient.Connection.ApplyToken(token);
        return await serviceClient.GetDevices(mcDeviceIds, null, null, null, null, null, null, null, null);
    }

    public async Task<ExternalIncidentServer> GetServerByTicketGroup(int ticketGroup)
    {
        // If several active servers share the ticket group, the first one in the order returned by
        // GetAllActive wins.
        var serverRecord = (await configurationService.GetAllActive()).FirstOrDefault(s => s.TicketGroup == ticketGroup);
        if (serverRecord == null)
        {
            throw ExternalIncidentBusinessLogicException.ExternalServerNotFound();
        }

        return serverRecord;
    }

    /// <summary>
    /// Throws SecurityException when view permission is missing. Otherwise it returns whether the
    /// caller may also create workbenches. The UserId claim must exist and parse as a Guid, even
    /// though it is only used in the log message.
    /// </summary>
    public async Task<bool> CheckWorkbenchPermissionsThrowing(ClaimsIdentity identity, ExternalIncidentServer serverRecord)
    {
        var userId = Guid.Parse(identity.Claims.First(claim => claim.Type == "UserId").Value);

        if (!await HasAccess(identity, serverRecord.TicketGroup, "EiViewWorkbench"))
        {
            mLogger.WarnFormat("User {0} does not have permission {1} to view workbench", userId, "EiViewWorkbench");
            throw new SecurityException();
        }

        return await HasAccess(identity, serverRecord.TicketGroup, "EiCreateWorkbench");
    }

    public ExternalIncidentSyncSettings ValidateSyncEnabledThrowing()
    {
        // The feature check runs before the sync settings are read, so a disabled feature fails
        // first.
        configurationService.EnsureFeatureEnabled();

        var syncSettings = configurationService.ConfigGetSyncSettings();

        if (!syncSettings.SyncActivitiesAndDevices)
        {
            throw ExternalIncidentBusinessLogicException.SyncDisabled();
        }

        return syncSettings;
    }

    public async Task EnsureTicketSyncLockThrowing(int ticketId, Guid userId)
    {
        // Acquire Ticket Sync Lock.
        if (!await ticketService.AcquireTicketSyncLock(ticketId))
        {
            // The ticket is loaded only to put its title in the locked-ticket error.
            var ticket = await ticketService.GetTicket(ticketId, userId, false);
            throw ExternalIncidentBusinessLogicException.TicketIsLocked(ticket.Title);
        }
    }

    public async Task<ReconcileWorkbenchResult> UpsertWorkbenchThrowing(ExternalSessionDetails externalSessionDetails, ExternalIncidentServer server, ClaimsIdentity identity, ReconcileMode reconcileMode, Guid? ticketReferenceId = null)
    {

        // This is the same MCP detection as in HasAccess.
        var isMcp = identity.Claims.Count(c => c.Type == "scope") == 1
            && identity.Claims.First(c => c.Type == "scope").Value == "mcp_scope";
        Guid userId;
        if (!isMcp)
        {
            // For callers that are not MCP, this only validates the claims: it throws on a missing
            // or empty UserId or DorriRoSessionId. The user id it outputs is replaced on the next
            // step.
            CheckUserClaims(identity, out userId, out _);
        }

        // Always overwrite with the server's update user
        userId = server.UpdateUserId;

        // Check MC Console permissions
        var canCreateWorkbench = isMcp || await CheckWorkbenchPermissionsThrowing(identity, server);

        // A caller without create permission must give an existing ticket reference or external
        // ticket id to look up. Without one, nothing could be found, so the request is refused
        // here.
        if (!canCreateWorkbench 
            && externalSessionDetails.ExternalTicketId == null && ticketReferenceId == null)
        {
            // If WorkbenchId and external ticketId is not specified and user has no permissions
            // then user cannot create a new workbench.
            mLogger.WarnFormat("WorkbenchId and external ticketId does not exist, user {0} does not have permission {1} to create a workbench", userId, "EiCreateWorkbench");
            throw new SecurityException();
        }

        Guid workbenchId;
        // Callers with create permission may get a new workbench. Others can only resolve an
        // existing one.
        if (canCreateWorkbench)
        {
            workbenchId = await workbenchIntegrationProvider.CreateOrGetTicketUpdateName(
                userId,
                server.TicketGroup,
                server.ServerType,
                ticketReferenceId,
                externalSessionDetails.ExternalTicketId,
                externalSessionDetails.ExternalTicketName);
        }
        else
        {
            workbenchId = await workbenchIntegrationProvider.GetTicketUpdateName(
                server.TicketGroup,
                server.ServerType,
                ticketReferenceId,
                externalSessionDetails.ExternalTicketId,
                externalSessionDetails.ExternalTicketName);
        }

        // Guid.Empty comes back when the lookup finds no workbench, which can only happen for
        // callers without create permission.
        if (workbenchId == Guid.Empty)
        {
            // If user does not have permissions to create a new ticket
            // and it has an old WorkbenchSession then user should not be able to sync the workbench.
            mLogger.WarnFormat("Ticket does not exist, user {0} does not have permission {1} to create a workbench", userId, "EiCreateWorkbench");
            throw new SecurityException();
        }
        else if (ticketReferenceId != null && ticketReferenceId != workbenchId)
        {
            mLogger.WarnFormat("Workbench with referenceId {0} does not exist, created new workbench with referenceId {1}", ticketReferenceId, workbenchId);
        }

        // Devices are reconciled as the server's update user, not the calling user.
        var reconcileResult = await workbenchIntegrationProvider.SyncDevices(
            userId,
            workbenchId,
            externalSessionDetails.AssociatedDevices, 
            reconcileMode,
            true);

        // The watermark is updated only when the reconcile actually added or removed devices.
        if (reconcileResult.Added.Any() || reconcileResult.Deleted.Any())
        {
            await workbenchIntegrationProvider.UpdateWatermark(workbenchId);
        }

        return new ReconcileWorkbenchResult { 
            WorkbenchId = workbenchId, 
            ReconcileResult = reconcileResult
        };
    }

    public async Task<ExternalIncidentServer> GetServerRecordThrowing(IntegrationType serverType, Uri externalUrl)
    {
        // Matches on URL authority (host and any non-default port), ignoring case. For example, a
        // request authority of "Jira.Local:8080" matches a server whose authority is
        // "jira.local:8080".
        var serverRecord = (await configurationService.GetActiveByType(serverType))
            .FirstOrDefault(s => s.Url.Authority.Equals(externalUrl.Authority, StringComparison.OrdinalIgnoreCase));

        if (serverRecord == null)
        {
            throw ExternalIncidentBusinessLogicException.ExternalServerNotFound();
        }

        return serverRecord;
    }

    /// <summary>
    /// Validates the caller's claims, creates the session, reads it back and caches it under its
    /// id.
    /// </summary>
    public async Task<WorkbenchSession> CreateWorkbenchSessionThrowing(
        ExternalSessionDetails externalSessionDetails,
        ClaimsIdentity identity,
        Guid workbenchId,
        string externalUrl = null)
    {
        CheckUserClaims(identity, out Guid userId, out Guid dorriroSessionId);

        try
        {
            var workbenchSessionId = await workbenchIntegrationProvider.CreateWorkbenchSession(userId, dorriroSessionId, workbenchId, externalSessionDetails, externalUrl);
            var workbenchSession = await workbenchIntegrationProvider.GetWorkbenchSession(workbenchSessionId);

            // The cache key is the new session id, so later reads by that id can skip the
            // provider.
            memoryCache.Set(
                workbenchSessionId,
                workbenchSession,
                new MemoryCacheEntryOptions
                {
                    SlidingExpiration = TimeSpan.FromMinutes(WorkbenchSessionCacheExpirationTimeMinutes),
                });
            return workbenchSession;
        }
        catch (SqlException e) when (e.Number is 2601 or 2627)
        {
            throw ExternalIncidentBusinessLogicException.ExternalSessionReused(
                externalSessionDetails.ExternalSessionId);
        }
    }

    /// <summary>
    /// Throws ArgumentNullException for a null identity, InvalidOperationException from First if
    /// either claim is absent, FormatException if a claim value is not a Guid, and
    /// ArgumentException if either Guid is empty.
    /// </summary>
    public void CheckUserClaims(ClaimsIdentity identity, out Guid userId, out Guid dorriroSessionId)
    {
        ArgumentNullException.ThrowIfNull(identity);

        userId = Guid.Parse(identity.Claims.First(claim => claim.Type == "UserId").Value);
        dorriroSessionId = Guid.Parse(identity.Claims.First(claim => claim.Type == "DorriRoSessionId").Value);
        if (userId == Guid.Empty)
        {
            throw new ArgumentException(nameof(userId));
        }

        if (dorriroSessionId == Guid.Empty)
        {
            throw new ArgumentException(nameof(dorriroSessionId));
        }
    }
}
