/*
 * Serves the external-incident workbench. A ServiceNow entry point creates or finds a workbench
 * session and redirects to it; the other endpoints read and change the ticket behind that session
 * and push devices and activities to the external incident. Nearly every endpoint after creation
 * first calls GetWorkbenchSessionAsync, which resolves the session from the caller's UserId and
 * DorriRoSessionId claims and checks permissions on the ticket group. Writes send a client
 * watermark to CheckWatermark before changing anything, then reply with the watermark re-read from
 * the workbench service. Device ids pass through GetDeviceModels, which asks the device service
 * with a help-desk token built from the caller's identity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Attributes;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ExternalIncident.RestApi.Models;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Controllers;

/// <summary>
/// Workbench controller
/// </summary>
[Route("workbench")]
[ApiController]
[Authorize]
[ApiExplorerSettings(IgnoreApi = true)]
[LicenseAuthorize(LicenseStatus.Active)]
[FeatureToggle("EnableExternalIncident")]
public class WorkbenchController(
    IXSightTicketService dorriRoTicketService,
    IWorkbenchService workbenchService,
    ITokenGenerator tokenGenerator,
    IServiceClientFactory serviceClientFactory,
    IAccessControlService accessControlService,
    ILicenseProvider licenseProvider)
    : BasicController
{
    /// <summary>
    /// One static logger shared by every request this controller handles.
    /// </summary>
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(WorkbenchController));

    /// <summary>
    /// Handles the creation of an external incident workbench session 
    /// </summary>
    /// <param name="externalHostName">name of the external system to integrate.</param>
    /// <param name="externalSessionId">unique id associated with the external app</param>
    /// <returns>Redirect to the workbench session</returns>
    [HttpGet]
    [Route("from/ServiceNow")]
    [AllowLoginRedirect]
    [LicenseAuthorize(LicenseStatus.None)]
    public async Task<IActionResult> CreateWorkbench(
        [Required][StringLength(maximumLength: 255, MinimumLength = 1)][FromQuery(Name = "host")] string externalHostName,
        [Required][StringLength(maximumLength: 80, MinimumLength = 1)][FromQuery(Name = "session_id")] string externalSessionId)
    {
        // GetUserId throws if the UserId claim is missing or is not a Guid, so that failure
        // happens before the license check.
        Log.InfoFormat("User {0} attemted to access endpoint {1}", GetUserId().ToString(), "from/ServiceNow");
        // When the license is not active, the caller is redirected to "/sotixsight/i" on the same
        // scheme, host and port instead of getting an error.
        if (await licenseProvider.GetLicenseDetailsStatus() != LicenseStatus.Active)
        {
            // A port of -1 makes UriBuilder leave the port out of the URL, so a request without an
            // explicit port gets a URL with none.
            var url = new UriBuilder(Context.Request.Scheme, Context.Request.Host.Host, Context.Request.Host.Port ?? -1) { Path = "/sotixsight/i" };

            return Redirect(url.ToString());
        }

        // Both ids are also checked here, on top of the Required and StringLength attributes. This
        // catches values made only of whitespace, which a minimum length of 1 still allows.
        if (string.IsNullOrWhiteSpace(externalSessionId))
        {
            return BadRequest("Invalid externalSessionId");
        }

        if (string.IsNullOrWhiteSpace(externalHostName))
        {
            return BadRequest("Invalid externalHostName");
        }

        var baseUri = new Uri($"https://{externalHostName}");

        try
        {
            // The workbench is created or reused from the ServiceNow integration type, the
            // caller's identity, the external session id and the base URI. The result is the
            // workbench reference used to build the redirect.
            var result = await workbenchService.CreateOrGetWorkbench(
                IntegrationType.ServiceNow,
                (ClaimsIdentity)User.Identity!,
                externalSessionId,
                baseUri);

            Log.Debug($"Created incident workbench for {externalHostName} external incident session id {externalSessionId} and workbench reference id {result}.");
            return Redirect(this.GetRedirectString(result));
        }
        catch (Exception e)
        {
            // Any failure while creating the workbench becomes a redirect to the caller's home
            // page. The exception message is URL-escaped into the externalError query, so "Not
            // found" is sent as "Not%20found".
            var path = await GetHomePageAsync((ClaimsIdentity)User.Identity!);

            var redirectUrl = new UriBuilder(Context.Request.Scheme, Context.Request.Host.Host, Context.Request.Host.Port ?? -1)
            { Path = path, Query = $"?externalError={Uri.EscapeDataString(e.Message)}" };

            return Redirect(redirectUrl.ToString());
        }
    }

    /// <summary>
    /// Gets the workbench
    /// </summary>
    /// <param name="referenceId"></param>
    /// <returns></returns>
    [HttpGet]
    [Route("{referenceId:guid}")]
    public async Task<ActionResult<ExtendedTicketModel?>> GetWorkbench(
        [Required][FromRoute] Guid referenceId)
    {
        Log.InfoFormat("User {0} attemted to access endpoint {1}", GetUserId().ToString(), "GetWorkbench");
        // The :guid route constraint still accepts the all-zero Guid, so it is rejected here.
        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }

        var session = await GetWorkbenchSessionAsync(referenceId);
        var userId = GetUserId();
        var dorriroSessionId = GetDorriRoSessionId();
        // External devices are merged into the workbench and its external watermark is updated
        // before the ticket is read. The ticket returned below therefore includes those updates.
        await workbenchService.UpdateWorkbenchWithExternalDevices(userId, session);
        await workbenchService.UpdateWorkbenchSessionExternalWatermark(session);
        // The ticket is loaded by the session's TicketId with isWfsRole set to false; a null
        // result becomes a NotFoundException.
        var ticket = await dorriRoTicketService.GetTicketUpdateDevices(session.TicketId, (ClaimsIdentity)User.Identity!, isWfsRole: false);
        if (ticket == null)
        {
            throw new NotFoundException();
        }

        // The watermark is read after the updates above, so the client receives the value it must
        // send back on its next write.
        var watermark = await workbenchService.GetWatermark(userId, dorriroSessionId, session.ReferenceId);

        // The response carries the ticket, the numeric watermark and the session's external URL.
        return Ok(new { ticket, watermark = watermark.Watermark, session.ExternalUrl });
    }

    /// <summary>
    /// Gets the workbench sync status
    /// </summary>
    /// <param name="referenceId"></param>
    /// <returns></returns>
    [HttpGet]
    [Route("{referenceId:guid}/sync/status")]
    public async Task<IActionResult> GetWorkbenchSyncStatus(
        [Required][FromRoute] Guid referenceId)
    {
        Log.TraceBegin();

        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }

        var workbenchSession = await GetWorkbenchSessionAsync(referenceId);

        Log.DebugFormat("Getting device and activity statuses for workbench {0} (ticket {1})", referenceId, workbenchSession.TicketId);

        // The device status, activity status and last sync time requests are started without
        // awaiting, so they run at the same time.
        var deviceStatusesTask = workbenchService.GetDeviceStatus(
                (ClaimsIdentity)User.Identity!,
                workbenchSession);
        var activityStatusesTask = workbenchService.GetActivityStatus(workbenchSession);

        var lastSyncTimeTask = workbenchService.GetWorkbenchLastSyncTime(workbenchSession);

        // WhenAll waits for all three tasks, and any failure among them is rethrown here. That is
        // why the Result reads below do not block.
        await Task.WhenAll(
            deviceStatusesTask,
            activityStatusesTask,
            lastSyncTimeTask);

        var activityStatuses = activityStatusesTask.Result.Select(s => s.ToContract());
        var deviceStatuses = deviceStatusesTask.Result.Select(s => s.ToContract());

        var lastSyncTime = await lastSyncTimeTask;

        var result = new
        {
            deviceStatuses,
            activityStatuses,
            lastSyncTime
        };

        Log.TraceEnd();

        return Ok(result);
    }

    /// <summary>
    /// Gets external incident's server type, 
    /// </summary>
    /// <param name="workbenchReferenceId">Workbench Reference Id</param>
    /// <returns></returns>
    [HttpGet]
    [Route("type/{workbenchReferenceId:guid}")]
    public async Task<IActionResult> GetServerType(
        [Required][FromRoute] Guid workbenchReferenceId)
    {
        Log.TraceBegin();

        if (workbenchReferenceId == Guid.Empty)
        {
            return BadRequest("Invalid workbenchReferenceId");
        }

        var server = await workbenchService.GetServerType(workbenchReferenceId, (ClaimsIdentity)User.Identity!);

        Log.TraceEnd();

        return Ok(server);
    }

    /// <summary>
    /// Rejects only private notes: a "note" activity whose IsPrivate is true returns false, and
    /// every other activity type returns true.
    /// </summary>
    private bool IsValidActivity(ActivityModel activity)
    {
        return !(activity.ActivityType == "note" && (activity as NoteActivityModel)!.IsPrivate);
    }

    /// <summary>
    /// Creates or updates an activity
    /// </summary>
    /// <param name="referenceId">workbench reference id</param>
    /// <param name="activity">activity to create</param>
    /// <param name="watermark">watermark</param>
    /// <param name="sync">true if we want to immediatly sync the new/updated activity with external incident</param>
    /// <returns></returns>
    [HttpPost]
    [Route("{referenceId:guid}/activities")]
    public async Task<IActionResult> CreateOrUpdateActivity(
        [Required][FromRoute] Guid referenceId,
        [Required][FromBody] ActivityModel activity,
        [FromQuery] int watermark,
        [FromQuery] bool sync = false)
    {
        Log.InfoFormat("User {0} attemted to access endpoint {1}", GetUserId().ToString(), $"/activities");
        Log.TraceBegin();
        Log.Debug($"Creating or updating activity for workbench {referenceId}");

        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }

        if (IsValidActivity(activity) == false)
        {
            return BadRequest("Invalid activity");
        }

        ArgumentNullException.ThrowIfNull(activity);

        // The permission needed depends on the activity type: notes need EiCreateEditNote and all
        // other types need EiCreateEditActivity, always on top of EiViewWorkbench.
        var workbenchSession = await GetWorkbenchSessionAsync(
            referenceId,
            activity.ActivityType == "note" ? "EiCreateEditNote" : "EiCreateEditActivity");

        // The external user id always comes from the session, so any value sent in the body is
        // overwritten.
        activity.ExternalUserId = workbenchSession.ExternalUserId;
        // The client's watermark is checked against the ticket's reference before the ticket or
        // activity is touched.
        await workbenchService.CheckWatermark(workbenchSession.TicketReferenceId, watermark);

        var ticket = await dorriRoTicketService.GetTicketUpdateDevices(workbenchSession.TicketId, (ClaimsIdentity)User.Identity!, isWfsRole: false);
        // Only device capture and device snapshot activities carry a device id. The casts assume
        // the body was bound to the matching model type, and every other type gives null.
        var deviceId = activity.ActivityType switch
        {
            "devicecapture" => ((DeviceCaptureActivityModel)activity).DeviceId,
            "devicesnapshot" => ((SnapshotActivityModel)activity).DeviceId,
            _ => null
        };

        // A device-bound activity must name a device already on the ticket. For example, deviceId
        // "d2" on a ticket with devices ["d1"] gets a 400, and so does any device id when the
        // ticket has no device list.
        if (!string.IsNullOrEmpty(deviceId) && (ticket.Devices == null || ticket.Devices.All(d => d.DeviceId != deviceId)))
        {
            return BadRequest("Invalid activity");
        }

        // The activity is written as the session's user on the session's ticket. A positive
        // ActivityId in the result is what allows the sync below.
        var result = await dorriRoTicketService.CreateOrUpdateActivity(workbenchSession.UserId, workbenchSession.TicketId, activity);
        var userId = GetUserId();
        var dorriroSessionId = GetDorriRoSessionId();
        // After the write, the watermark is replaced with the one UpdateWatermark returns, keyed
        // by the caller's claims and the workbench reference.
        watermark = (await workbenchService.UpdateWatermark(userId, dorriroSessionId, referenceId)).Watermark;

        if (result.ActivityId > 0 & sync)
        {
            // Syncing needs EiSyncWorkbench as well. The activity has already been saved and the
            // watermark updated by the time this check runs.
            if (await accessControlService.IsUserAllowedFeatures(
                    User.Identity!,
                    ResourceType.ExternalIncident,
                    workbenchSession.TicketGroup, new[] { "EiSyncWorkbench" }) == false)
            {
                Log.WarnFormat("User {0} does not have the required permission {1}", userId, "EiSyncWorkbench");
                throw new SecurityException();
            }

            // Only the activity just written, identified by the ReferenceId in the result, is
            // pushed to the external incident.
            var activityIds = new HashSet<Guid> { result.ReferenceId };
            await workbenchService.SyncActivities(workbenchSession, activityIds, watermark);
            // The watermark is read again because the sync can change it.
            watermark = (await workbenchService.GetWatermark(userId, dorriroSessionId, referenceId)).Watermark;
        }

        // The activity is re-read by the ReferenceId from the request body; the response holds the
        // first match or null.
        var activities = await dorriRoTicketService.GetActivitiesByReferenceIds(workbenchSession.TicketId, new[] { activity.ReferenceId });

        Log.TraceEnd();

        return Ok(new { activities = activities.FirstOrDefault(), watermark });
    }

    /// <summary>
    /// Gets an activity
    /// </summary>
    /// <param name="referenceId">workbench reference id</param>
    /// <param name="activityId">activity id</param>
    /// <returns></returns>
    [HttpGet]
    [Route("{referenceId:guid}/activities/{activityId:guid}")]
    public async Task<IActionResult> GetActivity(
        [Required][FromRoute] Guid referenceId,
        [Required][FromRoute] Guid activityId)
    {
        Log.TraceBegin();
        Log.Debug($"Getting activity {activityId} for workbench {referenceId}");

        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }
        if (activityId == Guid.Empty)
        {
            return BadRequest("Invalid activityId");
        }

        var workbenchSession = await GetWorkbenchSessionAsync(referenceId);
        // Looking up by the session's TicketId limits the search to activities of this workbench's
        // ticket; a miss returns null in an OK response.
        var activities = await dorriRoTicketService.GetActivitiesByReferenceIds(workbenchSession.TicketId, new[] { activityId });

        Log.TraceEnd();

        return Ok(activities.FirstOrDefault());
    }

    /// <summary>
    /// Deletes an activity
    /// </summary>
    /// <param name="referenceId">workbench reference id</param>
    /// <param name="activityId">the activity id to delete</param>
    /// <param name="watermark">watermark</param>
    /// <returns></returns>
    [HttpDelete]
    [Route("{referenceId:guid}/activities/{activityId:guid}")]
    public async Task<IActionResult> DeleteActivity(
        [Required][FromRoute] Guid referenceId,
        [Required][FromRoute] Guid activityId,
        [FromQuery] int watermark)
    {
        Log.InfoFormat("User {0} attemted to access endpoint {1}", GetUserId().ToString(), $"/activities DELETE");
        Log.TraceBegin();
        Log.Debug($"Deleting activity {activityId} for workbench {referenceId}");

        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }
        if (activityId == Guid.Empty)
        {
            return BadRequest("Invalid activityId");
        }

        var workbenchSession = await GetWorkbenchSessionAsync(referenceId);
        // The activity is loaded first because its type decides which permission the delete needs;
        // an unknown id gives a 400.
        var activity = (await dorriRoTicketService.GetActivitiesByReferenceIds(workbenchSession.TicketId, new HashSet<Guid> { activityId })).FirstOrDefault();
        if (activity is null)
        {
            return BadRequest("Invalid activityId");
        }

        // Deleting a note needs EiCreateEditNote, and any other type needs EiDeleteActivity.
        var permissions = activity.ActivityType == "note" ? new[] { "EiCreateEditNote" } : new[] { "EiDeleteActivity" };
        // The session was already loaded with only the view permission, so it is fetched again
        // here just to check the type-specific permission. A denial throws a SecurityException,
        // and the returned session is not used.
        await GetWorkbenchSessionAsync(referenceId, permissions);
        await workbenchService.CheckWatermark(workbenchSession.TicketReferenceId, watermark);
        // The delete goes through the syncing path, and its return value is the watermark sent
        // back to the client.
        watermark = await workbenchService.DeleteActivitySyncing(workbenchSession, activityId);

        Log.TraceEnd();

        return Ok(watermark);
    }

    /// <summary>
    /// Gets the most recent sync statuses of all activities
    /// </summary>
    /// <param name="referenceId">workbench reference id</param>
    /// <returns></returns>
    [HttpGet]
    [Route("{referenceId:guid}/activities/status")]
    public async Task<IActionResult> GetActivityStatus(
        [Required][FromRoute] Guid referenceId)
    {
        Log.TraceBegin();

        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }

        var workbenchSession = await GetWorkbenchSessionAsync(referenceId);

        Log.DebugFormat("Getting activity status for workbench {0} (ticket {1})", referenceId, workbenchSession.TicketId);

        var statusResults = await workbenchService.GetActivityStatus(workbenchSession);

        Log.TraceEnd();

        return Ok(statusResults.Select(s => s.ToContract()));
    }

    /// <summary>
    /// Associates searched and/or reported devices with the workbench (ticket)
    /// </summary>
    /// <param name="referenceId">workbench reference id</param>
    /// <param name="deviceIds">devices to be associated</param>
    /// <param name="watermark">watermark</param>
    /// <param name="sync">true if we would like to immediately sync the changes with externel incident</param>
    /// <returns>the number of devices successfully associated</returns>
    [HttpPost]
    [Route("{referenceId:guid}/devices")]
    public async Task<IActionResult> AssociateDevices(
        [Required][FromRoute] Guid referenceId,
        [Required][FromBody] List<string> deviceIds,
        [FromQuery] int watermark,
        [FromQuery] bool sync = false)
    {
        Log.InfoFormat("User {0} attemted to access endpoint {1}", GetUserId().ToString(), $"/devices POST");
        Log.TraceBegin();

        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }

        // Null and empty lists are both rejected before any device or session lookup.
        if (deviceIds.IsNullOrEmpty())
        {
            return BadRequest("Invalid deviceIds");
        }

        var userId = GetUserId();
        // Devices are resolved before the session check. If none are visible this throws, and ids
        // the caller cannot see are logged and dropped. For example, ["a","b"] with only "a"
        // visible associates just ["a"].
        var accessibleDevices = await GetDeviceModels(deviceIds);
        var accessibleDeviceIds = accessibleDevices.Select(d => d.DeviceId).ToArray();

        // Changing associations needs EiManageDeviceAssociations on the ticket group.
        var workbenchSession = await GetWorkbenchSessionAsync(referenceId, "EiManageDeviceAssociations");
        await workbenchService.CheckWatermark(workbenchSession.TicketReferenceId, watermark);
        Log.InfoFormat("Associating devices {0} with workbench {1} (ticket {2})",
            string.Join(",", deviceIds), workbenchSession.ReferenceId, workbenchSession.TicketId);
        // associationResult is the count the ticket service reports as associated, and only the
        // accessible ids are sent.
        var associationResult = await dorriRoTicketService.AssociateDevices(userId, workbenchSession.TicketId, accessibleDeviceIds);
        // Here the watermark is keyed by the session's own SessionId rather than the
        // DorriRoSessionId claim.
        watermark = (await workbenchService.UpdateWatermark(userId, workbenchSession.SessionId, referenceId)).Watermark;

        // A sync is attempted only when asked for and when at least one device was associated. It
        // needs EiSyncWorkbench, which is checked after the association has already been saved.
        if (sync && associationResult > 0)
        {
            if (await accessControlService.IsUserAllowedFeatures(
                    User.Identity!,
                    ResourceType.ExternalIncident,
                    workbenchSession.TicketGroup, new[] { "EiSyncWorkbench" }) == false)
            {
                Log.WarnFormat("User {0} does not have the required permission {1}", userId, "EiSyncWorkbench");
                throw new SecurityException();
            }

            Log.InfoFormat("Pushing associated devices {0} to {1}", string.Join(",", deviceIds), workbenchSession.ExternalSessionId);
            // Only the accessible ids are pushed, as a set, so duplicate ids in the request are
            // pushed once.
            var syncResult = (await workbenchService.SyncAssociatedDevices((ClaimsIdentity)User.Identity!, workbenchSession, accessibleDeviceIds.ToHashSet(), watermark)).ToContract();
            watermark = (await workbenchService.GetWatermark(userId, workbenchSession.SessionId, referenceId)).Watermark;

            var result = new { syncResult, watermark };

            return Ok(result);
        }

        // Without a sync, the reply holds the association count instead of a sync result.
        var outcome = new { associationResult, watermark };

        Log.TraceEnd();

        return Ok(outcome);
    }

    /// <summary>
    /// Disassociates a device from the workbench (ticket)
    /// </summary>
    /// <param name="referenceId">workbench reference id</param>
    /// <param name="deviceId">the device to be disassociated</param>
    /// <param name="watermark">watermark</param>
    /// <returns>None</returns>
    [HttpDelete]
    [Route("{referenceId:guid}/devices/{deviceId}")]
    public async Task<IActionResult> DisassociateDevice(
        [Required][FromRoute] Guid referenceId,
        [Required][StringLength(maximumLength: 255, MinimumLength = 1)] string deviceId,
        [FromQuery] int watermark)
    {
        Log.InfoFormat("User {0} attemted to access endpoint {1}", GetUserId().ToString(), $"/devices DELETE");
        Log.TraceBegin();

        // The StringLength attribute still lets a value made only of whitespace through, and this
        // call rejects it with an ArgumentException.
        ArgumentException.ThrowIfNullOrWhiteSpace(deviceId);

        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }

        var workbenchSession = await GetWorkbenchSessionAsync(referenceId, "EiManageDeviceAssociations");
        await workbenchService.CheckWatermark(workbenchSession.TicketReferenceId, watermark);
        // With a single id, GetDeviceModels throws only when that device is not returned for the
        // caller.
        await GetDeviceModels(new List<string> { deviceId });  // Verify the device exists and user has permission. Exceptions will be thrown if something goes wrong.
        Log.InfoFormat("Disassociating device {0} from workbench {1} (ticket {2})", deviceId, workbenchSession.ReferenceId, workbenchSession.TicketId);
        // The syncing disassociation returns the new watermark, which is the whole response body.
        watermark = await workbenchService.DisassociateDeviceSyncing(workbenchSession, deviceId);

        Log.TraceEnd();

        return Ok(watermark);
    }

    /// <summary>
    /// Gets the most recent sync statuses of all devices
    /// </summary>
    /// <param name="referenceId">workbench reference id</param>
    /// <returns></returns>
    [HttpGet]
    [Route("{referenceId:guid}/devices/status")]
    public async Task<IActionResult> GetDeviceStatus(
        [Required] Guid referenceId)
    {
        Log.TraceBegin();

        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }

        var workbenchSession = await GetWorkbenchSessionAsync(referenceId);

        Log.DebugFormat("Getting device status for workbench {0} (ticket {1})", referenceId, workbenchSession.TicketId);

        // The caller's identity is passed along with the session, and each status is mapped to its
        // contract form.
        var statusResults = await workbenchService.GetDeviceStatus((ClaimsIdentity)User.Identity!, workbenchSession);

        Log.TraceEnd();

        return Ok(statusResults.Select(s => s.ToContract()));
    }

    /// <summary>
    /// Syncs all or specified devies and activities of the workbench (ticket) to external incident
    /// </summary>
    /// <param name="referenceId">workbench reference id</param>
    /// <returns></returns>
    [HttpPost]
    [Route("{referenceId:guid}/actions/sync")]
    public async Task<IActionResult> Sync([Required] Guid referenceId, [FromBody, Required] SyncFilter filter, [FromQuery] int watermark)
    {
        Log.InfoFormat("User {0} attemted to access endpoint {1}", GetUserId().ToString(), $"/actions/sync POST");
        Log.TraceBegin();

        if (referenceId == Guid.Empty)
        {
            return BadRequest("Invalid referenceId");
        }

        var userId = GetUserId();

        // Every endpoint-level sync requires EiSyncWorkbench in addition to EiViewWorkbench.
        var session = await GetWorkbenchSessionAsync(referenceId, "EiSyncWorkbench");
        // "N/A" appears only in the log line; null filter lists are passed unchanged to the sync
        // calls below.
        var deviceIds = filter.DeviceIds == null ? "N/A" : string.Join(",", filter.DeviceIds);
        var activityIds = filter.ActivityIds == null ? "N/A" : string.Join(",", filter.ActivityIds);

        Log.InfoFormat("Syncing workbench {0}. Device filter: {1}, Activity Filter: {2}", referenceId, deviceIds, activityIds);

        // Devices are synced before activities, and the client's watermark is used for the device
        // pass.
        var deviceSyncResults = await workbenchService.SyncAssociatedDevices((ClaimsIdentity)User.Identity!, session, filter.DeviceIds, watermark);
        var devicesSyncResultWeb = deviceSyncResults.ToContract();

        // When the device pass produced any results, the watermark is re-read so the activity pass
        // uses the value left after the device pushes.
        if (devicesSyncResultWeb.SyncResults.Count > 0)
        {
            var watermarkResult = await workbenchService.GetWatermark(userId, session.SessionId, referenceId);
            watermark = watermarkResult.Watermark;
        }

        var activitySyncResults = await workbenchService.SyncActivities(session, filter.ActivityIds, watermark);
        var activitySyncResult = activitySyncResults.ToContract();

        var failedDeviceSyncResults = devicesSyncResultWeb.SyncResults.Where(s => !s.Success).ToArray();
        var failedActivitySyncResults = activitySyncResult.SyncResults.Where(s => !s.Success).ToArray();

        if (failedDeviceSyncResults.Any() || failedActivitySyncResults.Any())
        {
            Log.InfoFormat("Failed to sync to workbench {0} devices {1}, activites {2}",
                referenceId, failedDeviceSyncResults, failedActivitySyncResults);
        }

        // Success needs both passes to succeed. When both fail, the device error is reported; for
        // example, device "E1" and activity "E2" give Error "E1".
        var result = new CombinedBulkSyncResultWeb
        {
            Success = devicesSyncResultWeb.Success && activitySyncResult.Success,
            Error = !devicesSyncResultWeb.Success || !activitySyncResult.Success ? (!devicesSyncResultWeb.Success ? devicesSyncResultWeb.Error : activitySyncResult.Error) : null,
            SyncResults = new Dictionary<SyncedItemTypeWeb, IEnumerable<SyncResultWeb>>
            {
                { SyncedItemTypeWeb.Device, devicesSyncResultWeb.SyncResults },
                { SyncedItemTypeWeb.Activity, activitySyncResult.SyncResults }
            }
        };

        Log.TraceEnd();

        // The watermark is read once more after both passes so the client gets the latest value.
        var finalWatermarkResult = await workbenchService.GetWatermark(userId, session.SessionId, referenceId);
        watermark = finalWatermarkResult.Watermark;

        return Ok(new { bulkSyncResult = result, watermark });
    }

    /// <summary>
    /// Reads the caller's UserId claim. First throws if the claim is absent, and Guid.Parse throws
    /// if its value is not a Guid.
    /// </summary>
    private Guid GetUserId()
    {
        return Guid.Parse(((ClaimsIdentity)User.Identity!).Claims.First(claim => claim.Type == "UserId").Value);
    }

    /// <summary>
    /// Same as GetUserId, but for the DorriRoSessionId claim. Together the two claims key the
    /// session and watermark lookups.
    /// </summary>
    private Guid GetDorriRoSessionId()
    {
        return Guid.Parse(((ClaimsIdentity)User.Identity!).Claims.First(claim => claim.Type == "DorriRoSessionId").Value);
    }

    /// <summary>
    /// Returns only the devices the device service gives back for the caller. It throws a
    /// SecurityException when none come back and only logs warnings when some are missing.
    /// </summary>
    private async Task<IEnumerable<DeviceModel>> GetDeviceModels(List<string> deviceIds)
    {
        var userId = GetUserId();

        var deviceService = serviceClientFactory.CreateServiceClient<IDeviceService>();
        // The device client gets a help-desk token built from the caller's identity plus a
        // Service=Device claim before it is called, so the lookup is limited to what that token
        // allows.
        deviceService.Connection.ApplyToken(tokenGenerator.GenerateHelpDeskToken(
            (ClaimsIdentity)User.Identity!,
            new Claim("Service", "Device")));
        var devices = (await deviceService.GetDevices(deviceIds)).ToArray();

        if (devices.IsNullOrEmpty())
        {
            Log.WarnFormat(System.Globalization.CultureInfo.InvariantCulture,
                "User {0} does not have permissions to access devices {1}.",
                userId,
                string.Join(",", deviceIds));

            throw new SecurityException();
        }

        // Each requested id missing from the result is logged separately. For example,
        // ["a","b","c"] returning only "b" logs warnings for "a" and "c".
        var accessibleDeviceIds = new HashSet<string>(devices.Select(d => d.DeviceId));
        foreach (var id in deviceIds.Where(id => !accessibleDeviceIds.Contains(id)))
        {
            Log.WarnFormat(System.Globalization.CultureInfo.InvariantCulture,
                "User {0} does not have permissions to access device {1}.",
                userId,
                id);
        }

        return devices;
    }

    /// <summary>
    /// Central guard for workbench endpoints. It finds the session for the caller's user and
    /// DorriRo session, then checks the AccessEI role and the feature permissions on the session's
    /// ticket group; any failure throws a SecurityException.
    /// </summary>
    private async Task<WorkbenchSession> GetWorkbenchSessionAsync(Guid referenceId, params string[] requiredPermissions)
    {
        var userId = GetUserId();
        var dorriroSessionId = GetDorriRoSessionId();

        // A null session means this reference does not belong to the caller's session, and it is
        // treated as a security failure rather than a not-found.
        var session = await workbenchService.GetWorkbenchSession(userId, dorriroSessionId, referenceId);
        if (session == null)
        {
            throw new SecurityException();
        }

        var hasEiAccess = await accessControlService.IsUserAllowed(User.Identity!, "AccessEI");

        // EiViewWorkbench is always added, so ["EiSyncWorkbench"] is checked as
        // ["EiSyncWorkbench","EiViewWorkbench"], and a call with no arguments checks only the view
        // permission.
        var permissions = requiredPermissions.Concat(["EiViewWorkbench"]).ToArray();
        if (!hasEiAccess || !await accessControlService.IsUserAllowedFeatures(
                User.Identity!,
                ResourceType.ExternalIncident,
                session.TicketGroup, permissions))
        {
            // The warning lists only the requested permissions, so it is empty for view-only
            // checks.
            Log.WarnFormat("User {0} does not have the required permissions {1}", userId, string.Join(",", requiredPermissions));
            throw new SecurityException();
        }

        return session;
    }

    /// <summary>
    /// Picks the first path whose check passes, in list order. "/sotixsight/i" needs any of
    /// AccessOI, AccessWL or AccessPSUtil, and "/sotixsight/i/liveView" always passes.
    /// </summary>
    private async Task<string> GetHomePageAsync(ClaimsIdentity identity)
    {
        List<(string path, Func<Task<bool>> isValidAsync)> list =
        [
            ("/sotixsight/i", () => accessControlService.IsUserAllowed(identity, "AccessOI", "AccessWL", "AccessPSUtil")),
            ("/sotixsight/i/liveView", () => Task.FromResult(true))
        ];
        foreach (var (path, isValidAsync) in list)
        {
            if (await isValidAsync())
            {
                return path;
            }
        }

        // Returned only when no entry in the list passes its check.
        return "/sotixsight/unauthorized";
    }
}
