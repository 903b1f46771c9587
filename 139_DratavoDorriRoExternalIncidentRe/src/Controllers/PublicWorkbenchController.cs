/*
 * Exposes the external-incident workbench over HTTP under api/workbench: launching a workbench,
 * then reading and changing its activities and devices, syncing it and downloading activity
 * attachments. Every action checks its route and query input, returns 400 on bad input, and then
 * hands the caller's ClaimsIdentity and the parsed values to IPublicWorkbenchService. It maps the
 * service results to web contract types before returning them. Launch is a two-step flow: the POST
 * creates or fetches a workbench and returns a URL carrying a launch id, and a GET on the same
 * route turns that id into a session and redirects. IDeviceProvider is used only to build a
 * device-management URL for one launch action type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ExternalIncident.RestApi.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Attributes;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Service.Device.RestApi.Providers;
using static log4net.LogManager;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Controllers
{
    /// <summary>
    /// The class-level attributes apply to every action below, so each one needs an authenticated
    /// user as well as the feature toggle and license check.
    /// </summary>
    [Route("api/workbench")]
    [ApiController]
    [Authorize]
    [FeatureToggle("EnableExternalIncident")]
    [LicenseAuthorize(LicenseStatus.LicenseValid)]
    public class PublicWorkbenchController : BasicController
    {
        /// <summary>
        /// Static, so one logger instance serves every request handled by this controller.
        /// </summary>
        private static readonly log4net.ILog Logger = GetLogger(typeof(WorkbenchController));
        private readonly IPublicWorkbenchService _workbenchService;
        private readonly IDeviceProvider _deviceProvider;

        /// <summary>
        /// Both dependencies are stored without checks; the service does the work for every action,
        /// the device provider only for the ViewDeviceController launch action.
        /// </summary>
        public PublicWorkbenchController(IPublicWorkbenchService workbenchService, IDeviceProvider deviceProvider)
        {
            _workbenchService = workbenchService;
            _deviceProvider = deviceProvider;
        }

        [HttpPost("launch")]
        public async Task<IActionResult> GetLaunchWorkbenchUrl([FromBody] WorkbenchLaunchUrlRequest request)
        {
            Logger.TraceBegin();
            // The user id is read before any input check, so a request whose identity lacks a
            // parseable UserId claim throws here rather than getting a 400.
            Logger.InfoFormat("User {0} requested launch workbench url", GetUserIdFromRequest());

            if (request.ExternalTenantUrl.IsNullOrEmpty())
            {
                return BadRequest("Invalid ExternalTenantUrl");
            }
            try
            {
                if (request.LaunchAction != null)
                {
                    // An ArgumentException thrown while resolving the action type is turned into a
                    // 400 by the catch at the end of this method.
                    var type = _workbenchService.GetLaunchActionTypeThrowing(request.LaunchAction.Type);
                    // Only the None action may omit a Target; every other action type needs one.
                    if (type != WorkbenchActionType.None && request.LaunchAction.Target == null)
                    {
                        return BadRequest($"Invalid {nameof(request.LaunchAction)}. {nameof(request.LaunchAction.Target)} must be specified for action of type {request.LaunchAction.Type}");
                    }

                    // This action skips workbench creation entirely: it answers with only a
                    // LaunchUrl, leaves ExpiresAt, WorkbenchId and DeviceReconcileResult unset,
                    // and does not reach TraceEnd.
                    if (type == WorkbenchActionType.ViewDeviceController)
                    {
                        if (request.ReconcileConfig != null)
                        {
                            Logger.WarnFormat("Action {0} provided. Skipping device reconcile.", request.LaunchAction.Type);
                        }

                        var cpUrlResponse = new WorkbenchLaunchUrlResponse()
                        {
                            LaunchUrl = await GetMcDeviceManagementUrl(request.LaunchAction.Target!)
                        };

                        return Ok(cpUrlResponse);
                    }
                }

                // Checked before the service call so that no workbench is created or fetched when
                // no launch URL can be built from the request.
                if (Request.RequestUri == null)
                {
                    return BadRequest("Invalid RequestUri");
                }

                var result = await _workbenchService.ExternalCreateOrGetWorkbench(IntegrationType.ExternalIncidents, (ClaimsIdentity)User.Identity!, request);

                var baseUrl = Request.RequestUri.AbsoluteUri;
                Logger.TraceEnd();

                return Ok(new WorkbenchLaunchUrlResponse
                {
                    ExpiresAt = result.ExpiresAt,
                    WorkbenchId = result.WorkbenchId,
                    LaunchUrl = $"{baseUrl}?launch_id={result.LaunchId}",
                    DeviceReconcileResult = result.DeviceReconcileResult
                });
            }
            catch (ArgumentException ae)
            {
                // Only ArgumentException and its subtypes become a 400 with the exception message;
                // any other exception from the service propagates.
                return BadRequest(ae.Message);
            }
        }

        /// <summary>
        /// This is the target of the URL built by the POST above. It is hidden from the API
        /// explorer and marked to allow a login redirect, as a browser follows it rather than an
        /// API client.
        /// </summary>
        [HttpGet("launch")]
        [AllowLoginRedirect]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<IActionResult> LaunchWorkbench([FromQuery(Name = "launch_id")] Guid launchId)
        {
            Logger.TraceBegin();

            // A missing launch_id binds to Guid.Empty, so it is rejected here together with an
            // explicit all-zero id.
            if (launchId == Guid.Empty)
            {
                return BadRequest("Invalid launchId");
            }

            var result = await _workbenchService.ExternalCreateLaunchSession(launchId, (ClaimsIdentity)User.Identity!);

            Logger.TraceEnd();

            // The redirect target is built from the launch session the service returned for this
            // id and user.
            return Redirect(Extensions.GetRedirectString(this, result));
        }

        [HttpGet("{workbenchId:guid}/activities")]
        public async Task<IActionResult> GetActivities([Required][FromRoute] Guid workbenchId, [FromQuery(Name = "activityIds")] string? activityReferenceIds, [FromQuery(Name = "setSynced")] bool setSynced = true)
        {
            // Logged before validation, so rejected requests still leave an access entry with the
            // raw activityIds text.
            Logger.InfoFormat("User {0} (workbenchId: {1}, actvitiyIds: [{2}]) attempted to access endpoint {3}", GetUserIdFromRequest(), workbenchId, activityReferenceIds, "/activities GET");

            Logger.TraceBegin();
            Logger.DebugFormat("Getting activities [{0}] for workbench {1}", activityReferenceIds, workbenchId);

            // A malformed entry returns 400. Empty or absent gives null, which is passed on to the
            // service as is.
            if (!TryParseReferenceIds(activityReferenceIds, out var referenceIds))
            {
                return BadRequest("One or more activityIds are invalid");
            }

            if (workbenchId == Guid.Empty)
            {
                return BadRequest("Invalid workbenchId");
            }

            if (User.Identity is not ClaimsIdentity claimsIdentity)
            {
                return BadRequest("Identity");
            }

            // referenceIds is null when no ids were given, and that null reaches the service as
            // is; each returned activity is mapped to its contract on its own.
            var activities = (await _workbenchService.GetExternalActivities(claimsIdentity!, workbenchId, referenceIds!, setSynced)).Select(a => a.ToContract()).ToList();

            Logger.TraceEnd();

            return Ok(activities);
        }

        [HttpPost("{workbenchId:guid}/activities")]
        public async Task<IActionResult> UpsertActivity([Required][FromRoute] Guid workbenchId, [Required][FromBody] List<ExternalActivityUpsertRequestWeb> activityRequests, [FromQuery(Name = "setSynced")] bool setSynced = true)
        {
            Logger.InfoFormat("User {0} (workbenchId: {1}) attempted to access endpoint {2}", GetUserIdFromRequest().ToString(), workbenchId, "/activities UPSERT");

            Logger.TraceBegin();
            Logger.Debug($"Upserting activity for workbench {workbenchId}");
            // Unlike the other actions, the identity is checked before the workbenchId.
            if (User.Identity is not ClaimsIdentity claimsIdentity)
            {
                return BadRequest("Identity");
            }

            if (workbenchId == Guid.Empty)
            {
                return BadRequest("Invalid workbenchId");
            }
            // An empty list is not rejected here; it is mapped and passed to the service like any
            // other list.
            if (activityRequests == null)
            {
                return BadRequest("Request body is required");
            }

            var serviceUpsertRequests = activityRequests.Select(r => r.ToServiceModel()).ToList();
            var results = await _workbenchService.CreateUpdateExternalActivities(claimsIdentity, workbenchId, serviceUpsertRequests!, setSynced);

            Logger.TraceEnd();
            return Ok(results.Select(e => e.ToContract()));
        }

        [HttpDelete("{workbenchId:guid}/activities")]
        public async Task<IActionResult> DeleteActivities([Required][FromRoute] Guid workbenchId, [FromQuery(Name = "activityIds")] string? activityReferenceIds)
        {
            Logger.InfoFormat("User {0} (workbenchId: {1}, activityIds: [{2}]) attempted to access endpoint {3}", GetUserIdFromRequest(), workbenchId, activityReferenceIds, "/activities DELETE");

            Logger.TraceBegin();

            // Same parsing as GetActivities: comma-separated Guids, returning 400 on a malformed entry.
            if (!TryParseReferenceIds(activityReferenceIds, out var referenceIds))
            {
                return BadRequest("One or more activityIds are invalid");
            }

            if (workbenchId == Guid.Empty)
            {
                return BadRequest("Invalid workbenchId");
            }
            // Deleting needs an explicit list, so an absent or empty activityIds gives 400 here,
            // as does any all-zero Guid in it.
            if (referenceIds == null || referenceIds.Any(id => id == Guid.Empty))
            {
                return BadRequest("One or more activityIds are invalid");
            }
            if (User.Identity is not ClaimsIdentity claimsIdentity)
            {
                return BadRequest("Identity");
            }
            if (referenceIds.Count == 0)
            {
                return BadRequest("activityIds are required");
            }

            // The array holds the single raw query string, so the log shows the ids exactly as the
            // client sent them.
            Logger.Debug($"Deleting activities [{string.Join(",", new[] { activityReferenceIds })}] for workbench {workbenchId}");

            var result = await _workbenchService.DeleteExternalActivities(claimsIdentity, referenceIds, workbenchId);

            Logger.TraceEnd();

            return Ok(result);
        }

        /// <summary>
        /// syncMode defaults to Incremental when the query gives none.
        /// </summary>
        [HttpPost("{workbenchId:Guid}/sync")]
        public async Task<IActionResult> SyncWorkbench([FromRoute] Guid workbenchId, [FromQuery] SyncMode syncMode = SyncMode.Incremental)
        {
            if (workbenchId == Guid.Empty)
            {
                return BadRequest("Invalid workbenchId");
            }
            if (User.Identity is not ClaimsIdentity claimsIdentity)
            {
                return BadRequest("Identity");
            }

            var lastSyncResult = await _workbenchService.ExportExternalWorkbench(claimsIdentity, workbenchId, syncMode);
            // SyncMode in the response echoes the mode that was requested, while SyncStatus is the
            // enum name of the status in the service's summary.
            var webResponse = new WorkbenchSyncResponseWeb()
            {
                Devices = lastSyncResult.Devices.ToContract(),
                Activities = lastSyncResult.Activities.ToContract(),
                WorkbenchId = lastSyncResult.Summary.WorkbenchId,
                LastSyncTime = lastSyncResult.Summary.LastSyncTime,
                SyncStatus = lastSyncResult.Summary.SyncStatus.ToString(),
                SyncMode = syncMode.ToString(),
            };

            return Ok(webResponse);
        }

        [HttpGet("{workbenchId:Guid}")]
        public async Task<IActionResult> GetWorkbench([FromRoute] Guid workbenchId, [FromQuery(Name = "setSynced")] bool setSynced = true)
        {
            if (workbenchId == Guid.Empty)
            {
                return BadRequest("Invalid workbenchId");
            }
            if (User.Identity is not ClaimsIdentity claimsIdentity)
            {
                return BadRequest("Identity");
            }

            // default(SyncMode) is the enum's zero value, which need not be Incremental; only
            // devices and activities from the result are returned.
            var workbench = await _workbenchService.GetWorkbenchData(workbenchId, claimsIdentity, default(SyncMode), null, setSynced);
            var response = new WorkbenchDataWeb
            {
                Devices = workbench.DeviceModels.ToContract(),
                Activities = workbench.ActivityEntities.ToContract()
            };

            return Ok(response);
        }

        [HttpGet("{workbenchId:guid}/devices")]
        public async Task<IActionResult> GetAssociatedDevices([FromRoute] Guid workbenchId, [FromQuery(Name = "mcDeviceIds")] string? mcDeviceReferenceIds, [FromQuery(Name = "setSynced")] bool setSynced = true)
        {
            Logger.InfoFormat("User {0} (workbenchId: {1}, mcDeviceIds: [{2}]) attempted to access endpoint {3}", GetUserIdFromRequest(), workbenchId, mcDeviceReferenceIds, "/devices GET");

            Logger.TraceBegin();
            Logger.DebugFormat("Getting devices [{0}] for workbench {1}", mcDeviceReferenceIds, workbenchId);

            // Device ids stay strings and are not parsed. Entries are trimmed but empty ones are
            // kept, so "a, b" gives ["a","b"] and "a,,b" gives ["a","","b"]; an absent or empty
            // value gives null and reaches the service as null.
            var mcDeviceIds = string.IsNullOrEmpty(mcDeviceReferenceIds)
                                  ? null
                                  : mcDeviceReferenceIds.Split(
                                                             ',',
                                                             StringSplitOptions.TrimEntries);

            if (workbenchId == Guid.Empty)
            {
                return BadRequest("Invalid workbenchId");
            }

            if (User.Identity is not ClaimsIdentity claimsIdentity)
            {
                return BadRequest("Identity");
            }

            var devices = (await _workbenchService.GetExternalDevices(claimsIdentity, workbenchId, mcDeviceIds, setSynced)).ToContract();

            Logger.TraceEnd();
            return Ok(devices);
        }

        [HttpPost("{workbenchId:guid}/devices")]
        public async Task<IActionResult> AssociateDevices(
            [Required][FromRoute] Guid workbenchId,
            [Required][FromBody] AssociateDeviceRequest request,
            [FromQuery(Name = "setSynced")] bool setSynced = true)
        {
            Logger.InfoFormat("User {0} (workbenchId: {1}) attempted to access endpoint {2}",
                              GetUserIdFromRequest().ToString(), workbenchId, "/devices POST");

            Logger.TraceBegin();

            if (workbenchId == Guid.Empty)
            {
                return BadRequest("Invalid workbenchId");
            }
            // A null or empty McDeviceIds list is rejected before the service is called; this
            // action casts the identity directly instead of pattern-checking it.
            if (request.McDeviceIds.IsNullOrEmpty())
            {
                return BadRequest("McDeviceIds cannot be empty");
            }

            var result = await _workbenchService.AssociateExternalDevices(
                (ClaimsIdentity)User.Identity!,
                workbenchId,
                request.McDeviceIds!,
                setSynced);

            Logger.TraceEnd();
            // The service's three outcome lists map as Updated to Success, NotUpdated to
            // AlreadyAssociated and NotAccessible to Failed.
            var response = new AssociateDevicesResponseWeb
            {
                Success = result.Updated,
                AlreadyAssociated = result.NotUpdated,
                Failed = result.NotAccessible
            };
            return Ok(response);
        }

        [HttpDelete("{workbenchId:guid}/devices")]
        public async Task<IActionResult> DisassociateDevice(
            [Required][FromRoute] Guid workbenchId,
            [Required][FromQuery] string mcDeviceIds)
        {
            Logger.InfoFormat(
                "User {0} (workbenchId: {1}, mcDeviceIds: [{2}]) attempted to access endpoint {3}", GetUserIdFromRequest().ToString(), workbenchId, mcDeviceIds, "/devices DELETE");

            Logger.TraceBegin();

            // A null value throws ArgumentNullException here, which this action does not catch.
            ArgumentNullException.ThrowIfNull(mcDeviceIds, nameof(mcDeviceIds));

            if (workbenchId == Guid.Empty)
            {
                return BadRequest("Invalid workbenchId");
            }

            // Empty entries are removed and the rest trimmed, so " a, ,b " gives ["a","b"] and
            // ",," gives an empty array, which the next check rejects.
            var ids = mcDeviceIds.Trim().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToArray();

            if (ids.IsNullOrEmpty())
            {
                return BadRequest("mcDeviceIds cannot be empty");
            }

            Logger.InfoFormat("Disassociating devices {0} from workbench {1}", ids, workbenchId);
            var result = await _workbenchService.DisassociateExternalDevices(
                (ClaimsIdentity)User.Identity!,
                workbenchId,
                ids);

            Logger.TraceEnd();
            // Same mapping as for association, with NotUpdated reported as AlreadyDisassociated.
            var response = new DisassociateDevicesResponseWeb
            {
                Success = result.Updated,
                AlreadyDisassociated = result.NotUpdated,
                Failed = result.NotAccessible
            };
            return Ok(response);
        }

        [HttpGet(
             "{workbenchId:Guid}/activity/{activityId:Guid}/attachment/download")]
        public async Task<IActionResult> GetDownload(Guid workbenchId, Guid activityId)
        {
            Logger.InfoFormat("User {0} (workbenchId: {1}, activityId: {2}) attempted to access endpoint {3}", GetUserIdFromRequest(), workbenchId, activityId, "/attachment/download GET");

            Logger.TraceBegin();

            // activityId is checked before workbenchId, so a request with both empty reports the
            // activity.
            if (activityId == Guid.Empty)
            {
                return BadRequest("Invalid activityId");
            }

            if (workbenchId == Guid.Empty)
            {
                return BadRequest("Invalid workbenchId");
            }

            if (User.Identity is not ClaimsIdentity claimsIdentity)
            {
                return BadRequest("Identity");
            }

            var attachment = await _workbenchService.GetSingleAttachment(claimsIdentity, activityId, workbenchId);
            // The header carries the attachment's hash and is set before the result is returned,
            // as headers must be in place before the body stream is written.
            Context.Response.Headers["X-Content-SHA256"] = attachment.Hash;

            Logger.TraceEnd();

            // FileStreamResult disposes the stream once it has been written to the response, and
            // FileDownloadName makes the response an attachment under the stored file name.
            return new FileStreamResult(attachment.FileStream, "application/octet-stream") { FileDownloadName = attachment.FileName };
        }

        /// <summary>
        /// Asks the device provider for the device's details URL and returns it. If any exception
        /// occurs it instead builds a URL on the current host that carries the exception message,
        /// so the launch call still answers 200 with a LaunchUrl.
        /// </summary>
        private async Task<string> GetMcDeviceManagementUrl(string mcDeviceId)
        {
            try
            {
                var deviceDetails = await _deviceProvider.GetDeviceAsync(mcDeviceId);
                return deviceDetails.DeviceDetailsUrl;
            }
            catch (Exception ex)
            {
                Logger.WarnFormat("Failed to get device details url for device with mcDeviceId {0}", mcDeviceId);

                // Port falls back to the scheme's default when the request Host carries no explicit port.
                var uriBuilder = new UriBuilder(Context.Request.Scheme, Context.Request.Host.Host, Context.Request.Host.Port ?? -1);
                uriBuilder.Path = "/sotixsight/i";
                var queryStringBuilder = new QueryBuilder();
                queryStringBuilder.Add("error", ex.Message);
                uriBuilder.Query = queryStringBuilder.ToString();

                return uriBuilder.ToString();
            }
        }

        /// <summary>
        /// activityIds is a comma-separated list of Guids, e.g. "a,b" gives two ids; empty or absent
        /// gives null. A malformed entry makes it return false.
        /// </summary>
        private static bool TryParseReferenceIds(string? activityReferenceIds, out List<Guid>? referenceIds)
        {
            // Set before the try so the out parameter is assigned on the false path as well.
            referenceIds = null;
            try
            {
                // The entries are not trimmed or filtered, so "a,,b" or a trailing comma produces
                // an empty entry whose parse fails and makes the method return false.
                referenceIds = string.IsNullOrEmpty(activityReferenceIds)
                                   ? null
                                   : activityReferenceIds.Split(",")
                                                         .Select(Guid.Parse)
                                                         .ToList();
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the first claim of type "UserId" and parses it as a Guid; it throws
        /// InvalidOperationException when no such claim exists and FormatException when the value
        /// is not a Guid.
        /// </summary>
        private Guid GetUserIdFromRequest() => Guid.Parse(((ClaimsIdentity)User.Identity!).Claims.First(claim => claim.Type == "UserId").Value);
    }
}
