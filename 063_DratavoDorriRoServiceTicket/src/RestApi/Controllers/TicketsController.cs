/*
 * Serves the ticket REST endpoints: dashboards, creating, reading and deleting tickets, devices,
 * reporters, watchers, status changes, tags, links, searches, privacy purges, user anonymization
 * and ticket activities. Most actions follow the same path: resolve the caller with
 * GetUserIdFromContext, check rights through the access control service or the tickets
 * authorization service, then call either ticketsService, which mostly returns strings (often
 * JSON) or counts, or m_dorriroTicketService, which returns typed results. Actions that change a
 * ticket publish a message on m_messenger afterwards, and updates read the ticket both before and
 * after the change so the message carries old and new values. Group-scoped actions read the group
 * from the hd-group-id header and fall back to group 1. Activity actions copy the request's
 * ticket-context property into ticketsService before calling the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Framework.AccessControl.Providers;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Extensions;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.SelfHost.Swagger;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Contracts.Watcher;
using Dratavo.DorriRo.Service.Ticket.Exceptions;
using Dratavo.DorriRo.Service.Ticket.Model;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Service.Ticket.RestApi.Authorization;
using Dratavo.DorriRo.Service.Ticket.RestApi.Filters;
using Dratavo.DorriRo.Service.Ticket.RestApi.Models;
using Dratavo.DorriRo.Service.Ticket.RestApi.Services;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.UserInfo.RestApi.Providers;
using Activity = Dratavo.DorriRo.Framework.Security.Models.AccessControl.Activity;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Controllers
{
    /// <summary>
    /// These attributes apply to every action: an authenticated caller, the TicketContextFilter
    /// service filter, and a license check built with LicenseStatus's default value. The empty
    /// route means each action's route is the full path. Per-action attributes add checks on top of
    /// these.
    /// </summary>
    [Authorize]
    [ServiceFilter(typeof(TicketContextFilter))]
    [LicenseAuthorize(default(LicenseStatus))]
    [ApiController]
    [Route("")]
    [ConditionalApiExplorerSettings]
    public class TicketsController : ApiControllerBase
    {
        /// <summary>
        /// One logger shared by all instances. It writes the TraceBegin/TraceEnd pairs and the
        /// debug lines in the actions.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(TicketsController));

        private readonly ITicketsService ticketsService;
        /// <summary>
        /// Typed ticket service. It gives dashboards, full ticket models, device association,
        /// watchers and activities, and it supplies the before and after snapshots used in update
        /// messages.
        /// </summary>
        private readonly IXSightTicketService m_dorriroTicketService;
        /// <summary>
        /// Holds the IUserInfoService. UpdateManualReporter and AnonymizeUser apply a help-desk
        /// token to its Connection before each call on it.
        /// </summary>
        private readonly IUserInfoService m_usrInfoProvider;
        /// <summary>
        /// Builds the help-desk token from the caller's ClaimsIdentity for m_usrInfoProvider.
        /// </summary>
        private readonly ITokenGenerator m_tokenGenerator;
        /// <summary>
        /// Anonymizes live-support participants as the last step of AnonymizeUser.
        /// </summary>
        private readonly IParticipantAnonymizationService m_anonymizeParticipantService;
        private readonly IAccessControlService m_AccessControlService;
        /// <summary>
        /// Per-ticket checks (view-or-reporter, delete, submit, update, link, watcher removal,
        /// feature by ticket). These take a ticket id rather than a group id.
        /// </summary>
        private readonly ITicketsAuthorizationService m_ticketsAuthorization;
        /// <summary>
        /// Checks MobiControl permissions by name. Only "LoginSSP" is checked here, by the two SSP
        /// endpoints.
        /// </summary>
        private readonly IMCPermissionService m_mcPermissionService;
        /// <summary>
        /// Used only by AnonymizeUser, to end the anonymized user's sessions.
        /// </summary>
        private readonly ISessionService m_sessionService;

        /// <summary>
        /// Used only in SetDorriRoTicketServiceContext, where a null provider skips copying the
        /// ticket context.
        /// </summary>
        private ISecurityProvider<TicketModel> TicketContextSecurityProvider { get; }
        /// <summary>
        /// Used only by IsUserRegisteredActiveMCUser, to look up and search users.
        /// </summary>
        private IUserInfoProvider UserInfoProvider { get; }

        /// <summary>
        /// Source of the queues used by the Publish* helpers and SendOverdueNotification, and of
        /// PublishAsync for the anonymization notice.
        /// </summary>
        private readonly IMessenger m_messenger;

        /// <summary>
        /// Stores the injected services without checking them for null, so a missing registration
        /// shows up only when an action first uses it.
        /// </summary>
        public TicketsController(ITicketsService ticketsService,
                                 IXSightTicketService dorriRoTicketService,
                                 IUserInfoService userInfoService,
                                 ISecurityProvider<TicketModel> ticketContextSecurityProvider,
                                 IUserInfoProvider userInfoProvider,
                                 IAccessControlService accessControlService,
                                 ISessionService sessionService,
                                 IMessenger messenger,
                                 ITokenGenerator tokenGenerator,
                                 IParticipantAnonymizationService anonymizeParticipantService,
                                 ITicketsAuthorizationService ticketsAuthorization,
                                 IMCPermissionService mcPermissionService)
        {
            this.ticketsService = ticketsService;
            m_dorriroTicketService = dorriRoTicketService;
            m_usrInfoProvider = userInfoService;
            m_AccessControlService = accessControlService;
            m_sessionService = sessionService;
            TicketContextSecurityProvider = ticketContextSecurityProvider;
            UserInfoProvider = userInfoProvider;
            m_messenger = messenger;
            m_tokenGenerator = tokenGenerator;
            m_anonymizeParticipantService = anonymizeParticipantService;
            m_ticketsAuthorization = ticketsAuthorization;
            m_mcPermissionService = mcPermissionService;
        }

        /// <summary>
        /// Self-service portal dashboard. The caller needs the LoginSSP permission. The data is
        /// fetched with isSspCall set. System admins get every row; anyone else gets only the
        /// tickets they reported.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("ssp/data")]
        public async Task<ActionResult<TicketDashboard>> GetSspTicketList(TicketsParameters body)
        {
            Guid userId = GetUserIdFromContext();

            if (!await m_mcPermissionService.HasPermission("LoginSSP"))
            {
                return new ForbidResult();
            }

            // Rows are loaded for the user first and filtered after, so totals or paging data in
            // the dashboard may still describe the unfiltered set.
            TicketDashboard result = await m_dorriroTicketService.GetTicketDashboardData(
                userId,
                body,
                isSspCall: true);
            if (await m_AccessControlService.IsUserSystemAdmin(User.Identity as ClaimsIdentity))
            {
                return result;
            }

            // This Where is deferred and not materialized. It runs when the response is
            // serialized.
            var resultFilteredBySecurity = result.DashboardTable.Results.Where(ticket =>
                ticket.ReporterId == userId);
            result.DashboardTable.Results = resultFilteredBySecurity;
            return result;
        }

        /// <summary>
        /// Main dashboard. A system admin gets the full result. Anyone else keeps a ticket if they
        /// hold ViewTicket on its group or if they are its reporter.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("data")]
        [HasAnyGeneralAccess("AccessIM")]
        public async Task<TicketDashboard> GetTickets(TicketsParameters body)
        {
            var userId = GetUserIdFromContext();

            var result = await m_dorriroTicketService.GetTicketDashboardData(userId, body);
            if (await m_AccessControlService.IsUserSystemAdmin(User.Identity as ClaimsIdentity))
            {
                return result;
            }

            // One access check per distinct group, not per ticket, and all the checks run at once
            // through Task.WhenAll. For example, rows in groups 1, 1, 2 and 3 cost three checks.
            // If only group 2 is allowed, rows in groups 1 and 3 survive only where ReporterId
            // equals the caller.
            var groupAccessResults = await Task.WhenAll(result.DashboardTable.Results.Select(t => t.GroupId).Distinct().Select(async groupId =>
                (GroupId: groupId,
                 HasAccess: await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, groupId, [Activity.ViewTicket]))));
            var accessibleGroups = groupAccessResults.Where(group => group.HasAccess).Select(group => group.GroupId).ToArray();
            var resultFilteredBySecurity =
                result.DashboardTable.Results
                      .Where(ticket => accessibleGroups.Contains(ticket.GroupId) || ticket.ReporterId == userId)
                      .ToList();
            result.DashboardTable.Results = resultFilteredBySecurity;
            return result;
        }

        /// <summary>
        /// Workflow-service only, and hidden from the API explorer. ticketsService returns the
        /// overdue list as a JSON string, which is deserialized here. The work is synchronous, so
        /// the value is wrapped in a completed task.
        /// </summary>
        [ClaimAuthorize(ClaimTypes.Role, "WorkflowService")]
        [HttpGet]
        [Route("data/overdue")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public Task<IEnumerable<TicketOverdueModel>> GetOverdueTickets()
        {
            return Task.FromResult(
                JsonConvert.DeserializeObject<IEnumerable<TicketOverdueModel>>(
                    ticketsService.GetOverdueTickets()));
        }

        /// <summary>
        /// Workflow-service draft creation. The target group comes from the hd-group-id header,
        /// defaulting to 1. The caller must hold CreateIncident on that group, and the group id
        /// overwrites any GroupId sent in the body.
        /// </summary>
        [ClaimAuthorize(ClaimTypes.Role, "WorkflowService")]
        [HttpPost]
        [Route("create/draft")]
        [LicenseAuthorize]
        [HttpHeader(Name = "hd-group-id",
                     Required = false,
                     ValidWithFeatureToggleId = "Groups",
                     Description = "The group id to create the ticket in.")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<TicketModel>> CreateTicketDraft(DraftTicketModel newDetails)
        {
            ArgumentNullException.ThrowIfNull(newDetails);
            Log.TraceBegin();
            Log.Debug("Creating draft ticket");

            var userId = GetUserIdFromContext();

            // Get group id from headers if exists else assume default group
            var groupId = Request.Headers.TryGetValues("hd-group-id", out var ticketCreationGroup) ? int.Parse(ticketCreationGroup.FirstOrDefault()!, CultureInfo.InvariantCulture) : 1;

            if (!await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, groupId, [Activity.CreateIncident]))
            {
                return new ForbidResult();
            }

            newDetails.GroupId = groupId;

            // The returned TicketModel becomes the response. Only its TicketId is logged.
            var ticketId = ticketsService.CreateIncidentTicket(newDetails, userId);
            Log.DebugFormat("ticket created with Id={0}", ticketId.TicketId);

            Log.TraceEnd();
            return ticketId;
        }

        /// <summary>
        /// Creation endpoint that returns a LegacyTicketModel. Here a permission denial comes from
        /// CheckGroupPermissionAsync as a SecurityException, not as a ForbidResult.
        /// </summary>
        [HttpPost]
        [LicenseAuthorize]
        [Route("")]
        [HttpHeader(Name = "hd-group-id",
                     Required = false,
                     ValidWithFeatureToggleId = "Groups",
                     Description = "The group id to create the ticket in.")]
        public async Task<ActionResult<LegacyTicketModel>> CreateTicket(DraftTicketModel newDetails)
        {
            ArgumentNullException.ThrowIfNull(newDetails);

            Log.TraceBegin();
            Log.Debug("Creating ticket");

            var userId = GetUserIdFromContext();
            var groupId = await CheckGroupPermissionAsync(Activity.CreateIncident);
            newDetails.GroupId = groupId;

            // ticketsService hands back the created ticket as JSON. It is read into a TicketModel
            // and then wrapped in the legacy shape.
            var legacyTicketId = new LegacyTicketModel(
                JsonConvert.DeserializeObject<TicketModel>(ticketsService.CreateTicketLegacy(newDetails, userId)));

            Log.TraceEnd();
            return legacyTicketId;
        }

        /// <summary>
        /// Self-service portal creation. The caller needs AccessIM general access plus the LoginSSP
        /// permission. Unlike the other create actions, the group comes from the body's GroupId,
        /// not from the header.
        /// </summary>
        [HttpPost]
        [Route("create/ssp")]
        [LicenseAuthorize]
        [HttpHeader(Name = "hd-group-id",
                    Required = false,
                    ValidWithFeatureToggleId = "Groups",
                    Description = "The group id to create the ticket in.")]
        [HasAnyGeneralAccess("AccessIM")]
        public async Task<ActionResult<TicketModel>> CreateTicketSsp(DraftTicketModel newDetails)
        {
            ArgumentNullException.ThrowIfNull(newDetails);
            Log.TraceBegin();
            Log.Debug("Creating ssp ticket");

            if (!await m_mcPermissionService.HasPermission("LoginSSP"))
            {
                return new ForbidResult();
            }

            // A body without a group is placed in group 1, the same default the header-based
            // actions use. The CreateIncident check below then runs against that group.
            if(newDetails.GroupId == null)
            {
                newDetails.GroupId = 1;
            }

            if (!await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, newDetails.GroupId.Value, [Activity.CreateIncident]))
            {
                return new ForbidResult();
            }

            // The creator is resolved here, after both permission checks. A caller without user
            // claims therefore fails only once the checks have passed.
            var ticketId = ticketsService.CreateSSPTicket(newDetails, GetUserIdFromContext());
            Log.DebugFormat("ticket created with Id={0}", ticketId.TicketId);

            Log.TraceEnd();
            return ticketId;
        }

        /// <summary>
        /// Draft creation from a DraftTicket body. The header group, after the CreateIncident
        /// check, is written into body.groupId. The service's string result is returned as is.
        /// </summary>
        [Authorize]
        [HttpPost]
        [Route("create")]
        [HttpHeader(Name = "hd-group-id",
                    Required = false,
                    ValidWithFeatureToggleId = "Groups",
                    Description = "The group id to retrieve the MC Group configuration for.")]
        [ApiExplorerSettings(IgnoreApi = false)]
        public async Task<ActionResult<string>> CreateTicket(DraftTicket body)
        {
            ArgumentNullException.ThrowIfNull(body);

            var userId = GetUserIdFromContext();

            var groupId = await CheckGroupPermissionAsync(Activity.CreateIncident);
            body.groupId = groupId;

            if (!await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, groupId, [Activity.CreateIncident]))
            {
                return new ForbidResult();
            }

            return ticketsService.CreateDraftTicket(userId, body);
        }

        /// <summary>
        /// Returns one ticket with its device data refreshed by the typed service. The caller must
        /// pass ViewIncidentOrIsReporter. An invalid model state throws instead of returning 400.
        /// </summary>
        [HttpGet]
        [Route("{ticketId:int}")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<ExtendedTicketModel>> GetTicket(int ticketId)
        {
            if (!ModelState.IsValid)
            {
                throw new InvalidOperationException();
            }
            if (!await m_ticketsAuthorization.ViewIncidentOrIsReporter(ticketId))
            {
                return new ForbidResult();
            }

            // The hard cast expects the identity to be a ClaimsIdentity. The workflow-service flag
            // is passed through so the service can treat that caller differently.
            var ticketModel = await m_dorriroTicketService.GetTicketUpdateDevices(ticketId, (ClaimsIdentity)User.Identity, User.Identity.IsWorkflowService());
            var prefixedTicketId = ticketsService.GetTicketPrefix(ticketModel.GroupId);
            // The display id is the group's prefix followed by the number. For example, prefix
            // "HD" and ticket 42 give "HD42". An empty prefix leaves just "42".
            ticketModel.PrefixedTicketId = prefixedTicketId + ticketId;

            return ticketModel;
        }

        /// <summary>
        /// Deletes a ticket. The ticket is loaded first: that one read gives the 404, the input to
        /// DeleteTicketPermission, and the old value carried by the Ticket.Deleted message.
        /// </summary>
        [HttpDelete]
        [Route("{ticketId:int}")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<int>> DeleteTicket(int ticketId)
        {
            var userId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new InvalidOperationException();
            }

            var ticket = await m_dorriroTicketService.GetTicket(ticketId, GetUserIdFromContext(), User.Identity.IsWorkflowService());

            if (ticket is null)
            {
                return NotFound();
            }

            if (!await m_ticketsAuthorization.DeleteTicketPermission(ticketId, ticket))
            {
                return new ForbidResult();
            }

            var result = ticketsService.DeleteTicket(userId, ticketId);
            // Published only after ticketsService.DeleteTicket returns. If the delete throws, no
            // message goes out.
            PublishTicketDeleted(ticket);

            return result;
        }

        /// <summary>
        /// Links devices to a ticket. The caller needs AddDevice on the ticket's group. The typed
        /// service's result is returned in a 200.
        /// </summary>
        [HttpPost]
        [LicenseAuthorize]
        [Route("{ticketId:int}/devices")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<IActionResult> AssociateDevices([Required][FromRoute] int ticketId, [Required][FromBody] List<string> deviceIds)
        {
            Log.TraceBegin();
            var userId = GetUserIdFromContext();

            // Both a null list and an empty list throw ArgumentNullException here, so an empty
            // body is rejected before any permission check.
            if (deviceIds.IsNullOrEmpty())
            {
                throw new ArgumentNullException("deviceIds");
            }

            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.AddDevice], ResourceType.Groups))
            {
                return new ForbidResult();
            }

            Log.DebugFormat("Associating devices {0} with ticket {1}", string.Join(",", deviceIds), ticketId);

            var result = await m_dorriroTicketService.AssociateDevices(userId, ticketId, deviceIds);

            Log.TraceEnd();
            return Ok(result);
        }

        /// <summary>
        /// Unlinks one device. It uses the same AddDevice right as association. The response is the
        /// number of entries in result.Updated, which is 1 when the device was removed.
        /// </summary>
        [HttpDelete]
        [Route("{ticketId:int}/devices/{deviceId}")]
        [LicenseAuthorize]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<int>> DisassociateDevice(int ticketId, string deviceId)
        {
            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.AddDevice], ResourceType.Groups))
            {
                return new ForbidResult();
            }
            // The device id is validated only after the permission check. A blank id from an
            // allowed caller throws ArgumentException.
            ArgumentException.ThrowIfNullOrWhiteSpace(deviceId);
            var userId = GetUserIdFromContext();
            var result = await m_dorriroTicketService.DisassociateDevices(userId, ticketId, new List<string>() { deviceId });
            return Ok(result.Updated.Count);
        }

        /// <summary>
        /// Creates a manual reporter. Two EditReporter checks must pass: one on the ticket's group,
        /// through the tickets authorization service, and one on the header group (default 1),
        /// where the reporter is created. The body is echoed back with ReporterId set to the new
        /// id.
        /// </summary>
        [HttpPost]
        [Route("{ticketId:int}/reporter")]
        [HttpHeader(Name = "hd-group-id",
                     Required = false,
                     ValidWithFeatureToggleId = "Groups",
                     Description = "The group id to create manual reporter")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<ReporterManualUserModel>> CreateManualReporter(int ticketId, ReporterManualUserModel body)
        {
            ArgumentNullException.ThrowIfNull(body);
            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.EditReporter], ResourceType.Groups))
            {
                return new ForbidResult();
            }

            Guid userId = GetUserIdFromContext();

            // Get group id from headers if exists else assume default group
            var groupId = Request.Headers.TryGetValues("hd-group-id", out var ticketCreationGroup) ? int.Parse(ticketCreationGroup.FirstOrDefault()!, CultureInfo.InvariantCulture) : 1;

            if (!await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, groupId, [Activity.EditReporter]))
            {
                return new ForbidResult();
            }

            body.GroupId = groupId;
            var manualReporterId = ticketsService.CreateManualReporter(userId, body);
            body.ReporterId = manualReporterId;

            return body;
        }

        /// <summary>
        /// The permission is checked against the ticket's group, but the list itself is fetched for
        /// the caller only. The service's string is returned as raw content without being parsed.
        /// </summary>
        [HttpGet]
        [Route("{ticketId:int}/manualReporters")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<IActionResult> GetManualUsers(int ticketId)
        {
            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.EditReporter], ResourceType.Groups))
            {
                return new ForbidResult();
            }
            Guid userId = GetUserIdFromContext();
            string description = ticketsService.GetManualUsers(userId);
            return Content(description);
        }

        /// <summary>
        /// Updates a manual reporter and publishes Ticket.Association.Reporter.Updated with the
        /// user as it was before and after.
        /// </summary>
        [HttpPut]
        [Route("{ticketId:int}/reporter/update")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<ReporterManualUserModel>> UpdateManualReporter(int ticketId, ReporterManualUserModel body)
        {
            ArgumentNullException.ThrowIfNull(body);

            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.EditReporter], ResourceType.Groups))
            {
                return new ForbidResult();
            }

            var helpDeskToken = m_tokenGenerator.GenerateHelpDeskToken((ClaimsIdentity)User.Identity);
            // The help-desk token must be applied before GetUserInfo, because m_usrInfoProvider
            // sends its calls through this connection.
            m_usrInfoProvider.Connection.ApplyToken(helpDeskToken);

            var userId = GetUserIdFromContext();
            // The old user is read before the update, so the message keeps the prior values. new
            // Guid throws FormatException when ReporterId is not a GUID, and .Result blocks the
            // request thread until the lookup finishes.
            var oldUserModel = m_usrInfoProvider.GetUserInfo(new Guid(body.ReporterId)).Result;

            ticketsService.UpdateManualReporter(userId, body);
            var newUserModel = body.ToUserInfoModel();

            // The ticket id becomes the message's element id, formatted with the invariant
            // culture, so 42 is always "42".
            PublishReporterUpdated(ticketId.ToString(CultureInfo.InvariantCulture), oldUserModel, newUserModel);

            return body;
        }

        /// <summary>
        /// Workflow-service list of watcher ids. ticketsService returns the watchers as text, and
        /// an empty or null string yields an empty list.
        /// </summary>
        [ClaimAuthorize(ClaimTypes.Role, "WorkflowService")]
        [HttpGet]
        [Route("{ticketId:int}/watchers")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public IActionResult GetWatchers(int ticketId)
        {
            var watchers = new List<WatcherModel>();
            var userId = GetUserIdFromContext();

            var watchersResult = ticketsService.GetWatchers(userId, ticketId);
            if (watchersResult.IsNullOrEmpty())
            {
                return Ok(watchers);
            }

            // Each comma-separated piece is parsed as its own JSON object with a "UserId" GUID.
            // For example, {"UserId":"…a"},{"UserId":"…b"} gives two watchers. A piece that is not
            // a full object makes JObject.Parse throw.
            var watcherIds = watchersResult.Split(',');
            foreach (var watcherId in watcherIds)
            {
                var watcher = new WatcherModel();
                JObject watcherObject = JObject.Parse(watcherId);
                watcher.UserInfoPublicId = (Guid)watcherObject["UserId"];
                watchers.Add(watcher);
            }

            return Ok(watchers);
        }

        /// <summary>
        /// Adds a watcher. The caller only needs to pass ViewIncidentOrIsReporter on the ticket,
        /// whichever user is being added.
        /// </summary>
        [HttpPost]
        [Route("{ticketId:int}/watcher/{watcherId:guid}")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<IActionResult> AddWatcher(int ticketId, Guid watcherId)
        {
            if (!await m_ticketsAuthorization.ViewIncidentOrIsReporter(ticketId))
            {
                return new ForbidResult();
            }
            var userId = GetUserIdFromContext();

            var watcherUser = new WatcherUser()
            {
                TicketId = ticketId,
                WatcherId = watcherId
            };
            var result = m_dorriroTicketService.AddWatcher(userId, watcherUser);
            return Ok(result);
        }

        /// <summary>
        /// Removes a watcher. RemoveWatcherPermission gets both the ticket and the watcher, so the
        /// rule can depend on who is being removed.
        /// </summary>
        [HttpDelete]
        [Route("{ticketId:int}/watcher/{watcherId:guid}")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<IActionResult> RemoveWatcher(int ticketId, Guid watcherId)
        {
            if (!await m_ticketsAuthorization.RemoveWatcherPermission(ticketId, watcherId))
            {
                return new ForbidResult();
            }
            var userId = GetUserIdFromContext();
            var watcherUser = new WatcherUser()
            {
                TicketId = ticketId,
                WatcherId = watcherId
            };
            var result = ticketsService.RemoveWatcher(userId, watcherUser);
            return Ok(result);
        }

        /// <summary>
        /// Returns the ticket's work status string. The caller must pass ViewIncidentOrIsReporter,
        /// and a null status becomes NotFoundException.
        /// </summary>
        [HttpGet]
        [Route("{id:int}/work")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<string>> GetTicketWorkStatus(int id)
        {
            var userId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new InvalidOperationException();
            }
            if (!await m_ticketsAuthorization.ViewIncidentOrIsReporter(id))
            {
                return new ForbidResult();
            }

            var result = ticketsService.GetTicketWorkStatus(id, userId);

            if (result is null)
            {
                throw new NotFoundException();
            }

            return result;
        }

        [HttpGet]
        [Route("config/ticketUserConfiguration")]
        [HttpHeader(Name = "hd-group-id",
                     Required = false,
                     ValidWithFeatureToggleId = "Groups",
                     Description = "The group id to retrieve the ticket user configuration for.")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public Task<string> GetTicketUserConfiguration()
        {
            var userId = GetUserIdFromContext();
            return Task.FromResult(ticketsService.GetTicketUserConfiguration(userId));
        }

        /// <summary>
        /// Moves a ticket to the status named in the route, over POST or PUT. The ticket is read
        /// before and after, so Ticket.Updated carries both snapshots. SubmitTicketPermission sees
        /// the target status and the old ticket, so it can decide per transition.
        /// </summary>
        [HttpPost]
        [HttpPut]
        [Route("{id:int}/submit/{status}")]
        [ApiExplorerSettings(IgnoreApi = false)]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<int>> SubmitTicket(int id, string status)
        {
            // Only an empty status gets 400. Any other text goes on to the permission check and
            // the service.
            if (string.IsNullOrEmpty(status))
            {
                return BadRequest();
            }
            var userId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new Exception();
            }

            var oldTicket = await m_dorriroTicketService.GetTicket(id, GetUserIdFromContext(), User.Identity.IsWorkflowService());

            if (!await m_ticketsAuthorization.SubmitTicketPermission(id, status, oldTicket))
            {
                return new ForbidResult();
            }

            var result = ticketsService.SubmitTicket(userId, id, status);

            var newTicket = await m_dorriroTicketService.GetTicket(id, GetUserIdFromContext(), User.Identity.IsWorkflowService());

            PublishTicketUpdated(newTicket, oldTicket);

            return result;
        }

        /// <summary>
        /// Applies a set of property changes to a ticket. The order is permission check, subject
        /// validation, old snapshot, update, new snapshot, then the Ticket.Updated message.
        /// </summary>
        [HttpPut]
        [Route("update")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<int>> UpdateTicket(SubmitTicket body)
        {
            ArgumentNullException.ThrowIfNull(body);

            var userId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new Exception();
            }

            if (!await m_ticketsAuthorization.UpdateTicketPermission(body))
            {
                return new ForbidResult();
            }

            // A subject may not start with +, =, - or @, characters that spreadsheet applications
            // read as the start of a formula. "=SUM(A1)" gets 400, while "Printer down" passes.
            // The two-second timeout bounds the match, and exceeding it throws
            // RegexMatchTimeoutException.
            var forbiddenStart = new Regex("^[+=\\-@]", RegexOptions.None, TimeSpan.FromSeconds(2));
            if (body.TicketData.Any(ticketUpdateData => ticketUpdateData.Property == "subject" && forbiddenStart.IsMatch(ticketUpdateData.Value)))
            {
                return new BadRequestResult();
            }

            var oldTicket = await m_dorriroTicketService.GetTicket(body.TicketId, GetUserIdFromContext(), User.Identity.IsWorkflowService());

            var result = ticketsService.UpdateTicket(userId, body);

            var newTicket = await m_dorriroTicketService.GetTicket(body.TicketId, GetUserIdFromContext(), User.Identity.IsWorkflowService());

            PublishTicketUpdated(newTicket, oldTicket);

            return result;
        }

        /// <summary>
        /// Removes a tag. Beyond the class-level authorization, the only check is AssociateTag on
        /// the ticket's group, and an invalid model state becomes NotFoundException.
        /// </summary>
        [HttpDelete]
        [Route("{ticketId:int}/tags/{tagId:int}")]
        public async Task<ActionResult<int>> RemoveTag(int ticketId, int tagId)
        {
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.AssociateTag], ResourceType.Groups))
            {
                return new ForbidResult();
            }
            var userId = GetUserIdFromContext();

            return ticketsService.RemoveTag(userId, ticketId, tagId);
        }

        /// <summary>
        /// Adds a tag under the same rules as RemoveTag, and returns the service's integer result.
        /// </summary>
        [HttpPost]
        [Route("{ticketId:int}/tags/{tagId:int}")]
        public async Task<ActionResult<int>> AddTag(int ticketId, int tagId)
        {
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.AssociateTag], ResourceType.Groups))
            {
                return new ForbidResult();
            }
            var userId = GetUserIdFromContext();

            return ticketsService.AddTag(userId, ticketId, tagId);
        }

        /// <summary>
        /// Searches tickets that could be linked to ticketId. The empty string is passed as the
        /// third search argument. Results then go through FilterTicketsByAcceptableGroupsAsync.
        /// </summary>
        [HttpGet]
        [Route("search/link/{ticketId:int}/{searchString}")]
        [HasAnyGeneralAccess("AccessIM")]
        public async Task<IEnumerable<TicketSearch>> FetchTicketsForLink(int ticketId, string searchString)
        {
            var userId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            var tickets = (await m_dorriroTicketService.SearchTicketsForLink(userId, ticketId, "", searchString)).ToArray();
            return await FilterTicketsByAcceptableGroupsAsync(tickets, userId);
        }

        /// <summary>
        /// Links tickets. LinkTicketPermission is checked against body.TicketId only. The service's
        /// id is returned in a 200.
        /// </summary>
        [HttpPost]
        [Route("link")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<int>> AddTicketLink(LinkTicket body)
        {
            ArgumentNullException.ThrowIfNull(body);

            var userId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            if (!await m_ticketsAuthorization.LinkTicketPermission(body.TicketId))
            {
                return new ForbidResult();
            }

            var linkedTicketId = ticketsService.AddTicketLink(userId, body);
            return Ok(linkedTicketId);
        }

        /// <summary>
        /// Removes a link under the same rule as AddTicketLink: only body.TicketId is checked. An
        /// invalid model state throws a plain Exception.
        /// </summary>
        [HttpPost]
        [Route("unlink")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<int>> TicketUnLink(LinkTicket body)
        {
            ArgumentNullException.ThrowIfNull(body);

            var userId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new Exception();
            }

            if (!await m_ticketsAuthorization.LinkTicketPermission(body.TicketId))
            {
                return new ForbidResult();
            }

            var linkedTicketId = ticketsService.UnlinkTicket(userId, body);
            return Ok(linkedTicketId);
        }

        /// <summary>
        /// Resolves the caller in a fixed order. A request that carries an X-Device-Id header or
        /// query value gets Guid.Empty. Otherwise the "UserId" claim is used, then the "sub" claim.
        /// When neither claim exists, an exception is thrown.
        /// </summary>
        private Guid GetUserIdFromContext()
        {
            var xDeviceIdHeaderOrQueryValue = Context.GetXDeviceIdHeaderOrQueryValue();
            if(!string.IsNullOrEmpty(xDeviceIdHeaderOrQueryValue))
            {
                return Guid.Empty;
            }

            // The hard cast requires a ClaimsIdentity. Guid.Parse throws FormatException when the
            // claim value is not a GUID, and it does not fall through to "sub".
            var userId = ((ClaimsIdentity)User.Identity).Claims.FirstOrDefault(claim => claim.Type == "UserId")?.Value;
            if (!string.IsNullOrEmpty(userId))
            {
                return Guid.Parse(userId);
            }

            var subjectClaimValue = ((ClaimsIdentity)User.Identity).Claims.FirstOrDefault(claim => claim.Type == "sub")?.Value;
            if (!string.IsNullOrEmpty(subjectClaimValue))
            {
                return Guid.Parse(subjectClaimValue);
            }

            throw new Exception("User ID and sub claims are missing");
        }

        /// <summary>
        /// Reads hd-group-id without a default. With no header, FirstOrDefault gives a pair whose
        /// value is null, so null is returned.
        /// </summary>
        private int? GetGroupIdFromContext()
        {
            var groupHeader = Request.Headers
                      ?.FirstOrDefault(x => x.Key == "hd-group-id");
            if (groupHeader.Value.Value == null)
            {
                return null;
            }
            // The TryParse result is ignored, so a header like "abc" yields 0 rather than null.
            // Only the first header value is used.
            int.TryParse(groupHeader.Value.Value.First(), out var groupId);
            return groupId;
        }

        /// <summary>
        /// CSV export search for the caller. A null result from the typed service becomes
        /// NotFoundException.
        /// </summary>
        [HttpPost]
        [Route("search/csv")]
        [HasAnyGeneralAccess("AccessIM")]
        public async Task<string> FetchTicketsForExport(CsvSearch search)
        {
            ArgumentNullException.ThrowIfNull(search);

            var currentUserId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            var result = await m_dorriroTicketService.SearchTicketsForExport(currentUserId, search);
            if (result is null)
            {
                throw new NotFoundException();
            }
            return result;
        }

        /// <summary>
        /// Search for AccessIM users. It calls the same service search as the admin-only privacy
        /// search, then keeps only the tickets FilterTicketsByAcceptableGroupsAsync allows.
        /// </summary>
        [HttpGet]
        [Route("search/link/{searchString}")]
        [HasAnyGeneralAccess("AccessIM")]
        public async Task<IEnumerable<TicketSearch>> FetchTicketsWithAccessControl(string searchString)
        {
            var userId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            var searchResult = ticketsService.SearchTicketsForPrivacy(userId, searchString);
            // An empty result, JSON that fails to parse, and an empty list each end in an
            // exception: NotFoundException, InvalidOperationException and NotFoundException.
            if (string.IsNullOrWhiteSpace(searchResult))
            {
                throw new NotFoundException();
            }

            List<TicketSearch> ticketSearchResults;
            try
            {
                ticketSearchResults = JsonConvert.DeserializeObject<List<TicketSearch>>(searchResult);
            }
            catch (JsonException)
            {
                throw new InvalidOperationException();
            }

            if (ticketSearchResults is null || ticketSearchResults.Count == 0)
            {
                throw new NotFoundException();
            }

            return await FilterTicketsByAcceptableGroupsAsync(ticketSearchResults, userId);
        }

        /// <summary>
        /// System-admin search that returns the service's string unchanged. Only a null result is
        /// turned into NotFoundException.
        /// </summary>
        [HttpGet]
        [IsSystemAdmin]
        [Route("search/{searchString}")]
        public string FetchTicketsForPrivacy(string searchString)
        {
            var currentUserId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            var result = ticketsService.SearchTicketsForPrivacy(currentUserId, searchString);
            if (result is null)
            {
                throw new NotFoundException();
            }
            return result;
        }

        /// <summary>
        /// System admin only. Counts the tickets the privacy purge would cover for noOfDays. A
        /// negative count from the service becomes NotFoundException.
        /// </summary>
        [HttpGet]
        [IsSystemAdmin]
        [Route("privacy/days/{noOfDays:int}")]
        public int FetchTicketsCountForPrivacy(int noOfDays)
        {
            var currentUserId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            var result = ticketsService.FetchTicketsCountForPrivacy(currentUserId, noOfDays);
            if (result < 0)
            {
                throw new NotFoundException();
            }
            return result;
        }

        /// <summary>
        /// System admin only. Purges tickets for noOfDays and returns the service's count, with a
        /// negative value becoming NotFoundException. The route is registered for GET.
        /// </summary>
        [HttpGet]
        [IsSystemAdmin]
        [Route("privacy/purge/days/{noOfDays:int}")]
        public int PurgeTicketsForPrivacy(int noOfDays)
        {
            var currentUserId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            var result = ticketsService.PurgeTicketsForPrivacy(currentUserId, noOfDays);
            if (result < 0)
            {
                throw new NotFoundException();
            }
            return result;
        }

        /// <summary>
        /// System admin only. Purges one ticket. A negative service result becomes
        /// NotFoundException.
        /// </summary>
        [HttpPost]
        [IsSystemAdmin]
        [Route("privacy/purge/ticket/{ticketId:int}")]
        public int PurgeTicketForPrivacy(int ticketId)
        {
            var currentUserId = GetUserIdFromContext();
            if (!ModelState.IsValid)
            {
                throw new NotFoundException();
            }

            var result = ticketsService.PurgeSingleTicketForPrivacy(currentUserId, ticketId);
            if (result < 0)
            {
                throw new NotFoundException();
            }
            return result;
        }

        /// <summary>
        /// Anonymizes a user everywhere. Three guards come first, and each throws a
        /// UserAnonymizationException: the target may not be the caller, may not be the shared
        /// anonymous user, and may not be an active MobiControl-registered user.
        /// </summary>
        [HttpPost]
        [IsSystemAdmin]
        [Route("privacy/anonymizeUser/{userId:guid}")]
        public async Task AnonymizeUser(Guid userId)
        {
            Log.TraceBegin();

            Guid currentUserId = GetUserIdFromContext();
            if (userId == currentUserId)
            {
                throw UserAnonymizationException.CannotAnonymizeCurrentUser();
            }

            var helpDeskToken = m_tokenGenerator.GenerateHelpDeskToken((ClaimsIdentity)User.Identity);
            // The token goes on the user-info connection before GetAnonymousUser, which runs
            // through that connection.
            m_usrInfoProvider.Connection.ApplyToken(helpDeskToken);
            var anonymousUser = await m_usrInfoProvider.GetAnonymousUser();
            if (userId == anonymousUser.UserId)
            {
                throw UserAnonymizationException.CannotAnonymizeAnonymousUser();
            }

            if (await IsUserRegisteredActiveMCUser(userId.ToString()))
            {
                throw UserAnonymizationException.CannotAnonymizeActiveMobiControlUser();
            }

            // Steps run in order: ticket data, then the user's sessions, then the Users.Anonymized
            // message, then live-support participants. A failure stops the steps that come after
            // it.
            await ticketsService.AnonymizeUser(currentUserId, userId.ToString());

            await m_sessionService.RemoveSessionsByUserId(userId);

            // Inform services of anonymized users
            await NotifyServicesOnUsersAnonymized(userId);

            // Anonymize participants.
            await m_anonymizeParticipantService.AnonymizeParticipants(new[] { userId.ToString() });
            Log.Info($"User {userId} anonymized successfully");
            Log.TraceEnd();
        }

        /// <summary>
        /// Creates or updates an activity on a ticket. Callers can be AccessIM users or service
        /// identities with the WorkflowService or Activity claims, and the DefaultOrAssumeRcRole
        /// policy also applies.
        /// </summary>
        [HttpPost]
        [Route("{ticketId:int}/activities")]
        [HasAnyGeneralAccessOrClaimsAuthorize(
            new[] { ClaimTypes.Role, "Service" },
            new[] { nameof(SystemRoleNames.WorkflowService), "Activity" },
            "AccessIM")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<ActionResult<ActivityModel>> CreateOrUpdateActivity(int ticketId, ActivityModel activityModel, [FromUri] bool emailNotification = true)
        {
            Log.TraceBegin();
            Log.Debug($"Creating or updating activity");
            // Device requests get a null user id here, while GetUserIdFromContext would give them
            // Guid.Empty. The Created message later still calls GetUserIdFromContext, so for
            // device requests it carries Guid.Empty.
            Guid? userId = string.IsNullOrEmpty(Context.GetXDeviceIdHeaderOrQueryValue()) ? GetUserIdFromContext() : null;
            activityModel = activityModel ?? throw new ArgumentNullException(nameof(activityModel));

            // The rights needed depend on the activity type, as worked out by
            // CreateOrUpdateActivityPermission. A ticketId of -1 skips the group check entirely.
            if (!await CreateOrUpdateActivityPermission(activityModel, ticketId))
            {
                return new ForbidResult();
            }
            // The ticket context must be set before the service call so ticketsService carries the
            // request's ticket-context value.
            SetDorriRoTicketServiceContext();
            var result = await m_dorriroTicketService.CreateOrUpdateActivity(userId, ticketId, activityModel);
            if (result is null)
            {
                Log.Error($"Not able to create activity");
            }

            // The emailNotification query flag, true by default, gates the Created message for
            // every activity type, not only e-mail. A null result logs an error and returns null
            // with no message.
            if (emailNotification && result is not null)
            {
                PublishActivityCreated(result, activityModel, false);
            }
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Attaches a file to an e-mail activity. The caller needs CreateEmail on the ticket's
        /// group. The attachment model is sent to ticketsService as a JSON string.
        /// </summary>
        [HttpPost]
        [Route("{ticketId:int}/activities/{activityId:int}/attachEmailFile")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<int>> AttachFileToEmail(int ticketId, int activityId, EmailAttachmentFileModel attachment)
        {
            ArgumentNullException.ThrowIfNull(attachment);
            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.CreateEmail], ResourceType.Groups))
            {
                return new ForbidResult();
            }


            string attachmentString = JsonConvert.SerializeObject(attachment);
            var userId = GetUserIdFromContext();
            var result = ticketsService.AttachFileToEmail(userId, activityId, ticketId, attachmentString);
            return Ok(result);
        }

        /// <summary>
        /// Deletes an e-mail attachment. The caller needs CreateEmail on the ticket's group.
        /// </summary>
        [HttpDelete]
        [Route("{ticketId:int}/activities/{activityId:int}/deleteEmailAttachment/{fileId}")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<IActionResult> DeleteEmailAttachment(int ticketId, int activityId, string fileId)
        {
            if (fileId == null)
            {
                throw new ArgumentNullException(nameof(fileId));
            }

            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.CreateEmail], ResourceType.Groups))
            {
                return new ForbidResult();
            }
            var userId = GetUserIdFromContext();
            string description = ticketsService.DeleteActivityFile(userId, activityId, ticketId, fileId);
            // A null description gives the text 0. Otherwise the string is JSON-serialized, so abc
            // comes back quoted as "abc".
            if(description == null)
            {
                return Content("0");
            } else
            {
                return Content(JsonConvert.SerializeObject(description));
            }
        }

        /// <summary>
        /// Lists e-mail attachments as the service's raw string. The caller must pass
        /// ViewIncidentOrIsReporter.
        /// </summary>
        [HttpGet]
        [Route("{ticketId:int}/activities/{activityId:int}/emailAttachmentFiles")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<IActionResult> GetEmailAttachmentFiles(int ticketId, int activityId)
        {
            if (!await m_ticketsAuthorization.ViewIncidentOrIsReporter(ticketId))
            {
                return new ForbidResult();
            }
            var userId = GetUserIdFromContext();
            string description = ticketsService.GetEmailAttachmentFiles(userId, ticketId, activityId);
            return Content(description);
        }

        /// <summary>
        /// Workflow-service lookup of an activity by id alone. It sets the ticket context first. A
        /// missing activity is logged and returned as null.
        /// </summary>
        [ClaimAuthorize(ClaimTypes.Role, "WorkflowService")]
        [HttpGet]
        [Route("activities/{activityId:int}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActivityEntity> GetActivityNoTicketId(int activityId)
        {
            Log.TraceBegin();
            Log.Debug($"Fetching activity");

            SetDorriRoTicketServiceContext();

            var result = await m_dorriroTicketService.GetActivityWithNoTicketId(activityId);
            if (result is null)
            {
                Log.Error($"Requested activity not found");
            }
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Returns one activity. A system admin sees any activity. Others must pass
        /// ViewIncidentOrIsReporter. Notes written by someone else also need ViewPrivateNote,
        /// whatever privacy setting the note has.
        /// </summary>
        [HttpGet]
        [Route("{ticketId:int}/activities/{activityId:int}")]
        [HasAnyGeneralAccess("AccessIM")]
        public async Task<ActionResult<ActivityEntity>> GetActivity(int ticketId, int activityId)
        {
            Log.TraceBegin();
            Log.Debug($"Fetching activity");

            SetDorriRoTicketServiceContext();

            // Only the first match is used, and a missing activity returns null before any
            // permission check.
            var result = (await m_dorriroTicketService.GetActivity(ticketId, activityId)).FirstOrDefault();
            if (result is null)
            {
                Log.Error($"Requested activity not found");
                return null;
            }

            if (await m_AccessControlService.IsUserSystemAdmin(User.Identity as ClaimsIdentity))
            {
                return result;
            }

            if (!await m_ticketsAuthorization.ViewIncidentOrIsReporter(ticketId))
            {
                return new ForbidResult();
            }

            var userId = GetUserIdFromContext();
            // A non-note activity, or a note the caller created, is returned at once. For example,
            // a note by another user falls through to the ViewPrivateNote check.
            if (result.ActivityTypeId != (int)ActivityType.Note ||
                userId == result.CreationUserPublicId)
            {
                return result;
            }

            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.ViewPrivateNote], ResourceType.Groups))
            {
                return new ForbidResult();
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Returns all activities of the ticket. Reading them requires AddAttachment on the
        /// ticket's group.
        /// </summary>
        [HttpGet]
        [Route("{ticketId:int}/activities")]
        [HasAnyGeneralAccessOrClaimAuthorize(ClaimTypes.Role, "WorkflowService", "AccessIM")]
        public async Task<ActionResult<string>> GetActivities(int ticketId, int activityId)
        {
            Log.TraceBegin();
            Log.Debug($"Fetching activities");

            SetDorriRoTicketServiceContext();
            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.AddAttachment], ResourceType.Groups))
            {
                return new ForbidResult();
            }

            var result = await m_dorriroTicketService.GetActivities(ticketId);
            Log.TraceEnd();
            return Ok(result);
        }

        /// <summary>
        /// Deletes an activity after a DeleteActivity check and a 404 check. Attachments also get a
        /// Delete-operation message, published before ticketsService.DeleteActivity runs.
        /// </summary>
        [HttpDelete]
        [Route("{ticketId:int}/activities/{activityId:int}")]
        [HasAnyGeneralAccess("AccessIM")]
        public async Task<ActionResult> DeleteActivity(int ticketId, int activityId)
        {
            Log.TraceBegin();
            Log.Debug($"Deleting activities");
            var userId = GetUserIdFromContext();
            SetDorriRoTicketServiceContext();

            if (!await m_ticketsAuthorization.IsUserAllowedFeature(ticketId, [Activity.DeleteActivity], ResourceType.Groups))
            {
                return new ForbidResult();
            }

            var activity = (await m_dorriroTicketService.GetActivity(ticketId, activityId)).FirstOrDefault();
            if (activity is null)
            {
                return NotFound();
            }

            // The type is read through a second fetch by activity id. A null type never equals
            // Attachment, so no message is sent.
            var activityTypeId = await GetActivityType(activityId);

            if (activityTypeId == (int)ActivityType.Attachment)
            {
                // This helper returns the ticket's group id, or the header group when the ticket
                // has none. A message is sent only when some group id was found.
                var linkedTicketId = await GetTicketIdOfActivity(ticketId);
                if (linkedTicketId is not null)
                {
                    AttachmentActivityModel activityModel = new AttachmentActivityModel();
                    var attachmentActivity = activity;

                    activityModel.ActivityId = attachmentActivity.ActivityId;
                    activityModel.Description = attachmentActivity.Description;
                    activityModel.CreationUserPublicId = attachmentActivity.CreationUserPublicId;
                    activityModel.CreationDate = attachmentActivity.CreationDate;
                    activityModel.UpdateDate = attachmentActivity.UpdateDate;
                    // ParentActivityId is set to the ticket id, so the message's ParentId names
                    // the ticket.
                    activityModel.ParentActivityId = ticketId;
                    // For an attachment, Details must be FileActivityDetails. With any other type,
                    // the 'as' yields null and these reads throw NullReferenceException.
                    activityModel.FileId = (attachmentActivity.Details as FileActivityDetails).FileId;
                    activityModel.FileName = (attachmentActivity.Details as FileActivityDetails).FileName;
                    activityModel.FileSize = (attachmentActivity.Details as FileActivityDetails).FileSize;

                    PublishActivityCreated(activityModel, activityModel, true);
                }
            }

            ticketsService.DeleteActivity(userId, activityId);

            Log.TraceEnd();
            return Ok();
        }

        /// <summary>
        /// Workflow-service trigger for the Ticket.Overdue message. The same model is sent as both
        /// new and old value, and the user is the ticket's creator rather than the caller.
        /// </summary>
        [ClaimAuthorize(ClaimTypes.Role, "WorkflowService")]
        [HttpPost]
        [Route("send/overdue/notification")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public void SendOverdueNotification([FromBody] TicketOverdueModel ticket)
        {
            if (ticket is null)
            {
                throw new ArgumentNullException(nameof(ticket));
            }

            var queue = m_messenger.CreateQueue();
            var message = new OperationMessageContent<TicketOverdueModel>()
            {
                Operation = ResourceOperation.Update,
                ElementType = "ticket",
                ElementId = ticket.TicketId,
                ElementSource = "ticket",
                UserId = ticket.CreationUserId,
                NewValue = ticket,
                OldValue = ticket
            };

            queue.Publish("Ticket.Overdue", message);
            // Each queue is created per message and flushed right after the publish. The same
            // create, publish, flush pattern appears in every Publish helper.
            queue.Flush();
        }

        /// <summary>
        /// Returns the activity's type id, or null when the lookup by activity id finds nothing.
        /// </summary>
        private async Task<int?> GetActivityType(int activityId)
        {
            var activity = await m_dorriroTicketService.GetActivityWithNoTicketId(activityId);
            if (activity is null)
            {
                Log.Error($"Requested activity not found");
                return null;
            }
            return activity.ActivityTypeId;
        }

        /// <summary>
        /// Copies the request's ticket-context property into ticketsService.TicketContextId.
        /// Nothing is copied when the security provider is null or the property is absent. The cast
        /// throws if the property holds something other than a string.
        /// </summary>
        private void SetDorriRoTicketServiceContext()
        {
            if ((TicketContextSecurityProvider != null)
                && (Request.Properties.ContainsKey("ticket-context")))
            {
                string properties = (string)Request.Properties["ticket-context"];
                ticketsService.TicketContextId = properties;
            }
        }

        /// <summary>
        /// Despite taking a ticket id, this returns a group id: the ticket's GroupId, or
        /// GetGroupIdFromContext when the ticket or its group is null. It can return null when
        /// neither source gives one.
        /// </summary>
        private async Task<int?> GetTicketIdOfActivity(int ticketId)
        {
            var groupId = (await m_dorriroTicketService.GetTicket(ticketId, GetUserIdFromContext(), User.Identity.IsWorkflowService()))?.GroupId;
            if (groupId != null)
            {
                return groupId;
            }

            return GetGroupIdFromContext();
        }

        /// <summary>
        /// Works out which rights an activity needs and checks them all in one call on the resolved
        /// group. A ticket id of -1 returns true, and an unknown group returns false.
        /// </summary>
        private async Task<bool> CreateOrUpdateActivityPermission(ActivityModel activityModel, int ticketId)
        {
            if (ticketId == -1)
            {
                return true;
            }

            int? groupId = await GetTicketIdOfActivity(ticketId);
            if (!groupId.HasValue)
            {
                return false;
            }

            var listOfPermissions = new List<string>();
            NoteActivityModel noteActivity = activityModel as NoteActivityModel;
            // A note model carries one note right plus the resolution right when flagged. A
            // private resolution note, for example, needs CreateViewEditResolutionNote and
            // CreatePrivateNote. A "note" whose model is not a NoteActivityModel falls to the last
            // branch and needs AddAttachment.
            if (activityModel.ActivityType == "note" && noteActivity is not null)
            {
                if (noteActivity.IsResolution)
                {
                    listOfPermissions.Add(Activity.CreateViewEditResolutionNote);
                }
                if (noteActivity.IsPrivate)
                {
                    listOfPermissions.Add(Activity.CreatePrivateNote);
                }
                else
                {
                    listOfPermissions.Add(Activity.CreatePublicNote);
                }
            }
            else if (activityModel.ActivityType == "outboundemail")
            {
                listOfPermissions.Add(Activity.CreateEmail);
            }
            else
            {
                listOfPermissions.Add(Activity.AddAttachment);
            }

            return await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, groupId.Value, listOfPermissions);
        }

        /// <summary>
        /// Only LocalAccountBasic users are checked. For any other type this returns false at once.
        /// Otherwise the user name is searched with the fixed arguments below, and the result is
        /// true when a returned user has the same UserId.
        /// </summary>
        private async Task<bool> IsUserRegisteredActiveMCUser(string userId)
        {
            var userInfo = await UserInfoProvider.GetUser(Guid.Parse(userId));
            if (userInfo.UserType != UserInfoType.LocalAccountBasic)
            {
                return false;
            }

            var users = await UserInfoProvider.SearchUsers(
                userInfo.UserName,
                null,
                null,
                null,
                false,
                false,
                null,
                null,
                false,
                true,
                null,
                true,
                false,
                0,
                default(LdapErrorBehavior));

            return users.FirstOrDefault(user => user.UserId == userInfo.UserId) is not null;
        }

        /// <summary>
        /// Reads the hd-group-id header (default 1) and requires the given rights on that group. A
        /// denial throws SecurityException rather than returning a result. On success the group id
        /// is returned for the caller to store.
        /// </summary>
        private async Task<int> CheckGroupPermissionAsync(params string[] permissions)
        {
            // Get group id from headers if exists else assume default group
            var groupId = Request.Headers.TryGetValues("hd-group-id", out var ticketCreationGroup) ? int.Parse(ticketCreationGroup.FirstOrDefault()!, CultureInfo.InvariantCulture) : 1;

            if (!await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, groupId, permissions))
            {
                throw new System.Security.SecurityException();
            }

            return groupId;
        }

        /// <summary>
        /// Workflow-service read of a group's id prefix. The header is documented as required, but
        /// the code still falls back to group 1 when it is absent.
        /// </summary>
        [HttpGet]
        [Route("config/IdPrefix")]
        [ExcludeFromCodeCoverage]
        [LicenseAuthorize]
        [HttpHeader(Name = "hd-group-id",
                     Required = true,
                     ValidWithFeatureToggleId = "Groups",
                     Description = "The group id to retrieve the id prefix configuration for.")]
        [ClaimAuthorize(ClaimTypes.Role, "WorkflowService")]
        public Task<string> GetIdPrefixConfig()
        {
            var groupId = Request.Headers.TryGetValues("hd-group-id", out var groupHeader) ? int.Parse(groupHeader.FirstOrDefault()!, CultureInfo.InvariantCulture) : 1;
            return Task.FromResult(ticketsService.GetTicketPrefix(groupId));
        }

        /// <summary>
        /// Prepares an activity for a notification message. Anything that is not an outbound e-mail
        /// is returned unchanged. An e-mail is deep-copied by a JSON round trip, so the caller's
        /// model keeps its full body.
        /// </summary>
        private static ActivityModel ProduceSanitizedActivityForNotification(ActivityModel activity)
        {
            if (activity is not OutboundEmailActivityModel sourceActivity)
            {
                return activity;
            }
            var emailActivity = JsonConvert.DeserializeObject<OutboundEmailActivityModel>(JsonConvert.SerializeObject(sourceActivity));
            // Body is parsed as JSON and only body.ops[0].insert is kept. For example,
            // {"body":{"ops":[{"insert":"Hi\n"},…]}} reduces to "Hi\n". An insert object with an
            // image gives that image value. Any other shape throws InvalidOperationException.
            dynamic emailBody = JsonConvert.DeserializeObject(emailActivity.Body);
            var firstInsert = emailBody.body.ops[0].insert;
            if (firstInsert.Type == JTokenType.String)
            {
                emailActivity.Body = firstInsert;
            } else if (firstInsert.image != null)
            {
                emailActivity.Body = firstInsert.image;
            } else {
                throw new InvalidOperationException();
            }
            return emailActivity;
        }

        /// <summary>
        /// Publishes Users.Anonymized with the user id and awaits the send.
        /// </summary>
        private async Task NotifyServicesOnUsersAnonymized(Guid userId)
        {
            await m_messenger.PublishAsync("Users.Anonymized",
                                        new UserAnonymizedNotification() { UserId = userId });
        }

        /// <summary>
        /// Publishes Ticket.Association.Reporter.Updated with the caller as UserId and the given
        /// before and after user models.
        /// </summary>
        private void PublishReporterUpdated(string elementId, UserInfoModel oldValue, UserInfoModel newValue)
        {
            var queue = m_messenger.CreateQueue();
            var message = new OperationMessageContent<UserInfoModel>()
            {
                Operation = ResourceOperation.Update,
                ElementType = "reporter",
                ElementId = elementId,
                ElementSource = "ticket",
                UserId = GetUserIdFromContext(),
                NewValue = newValue,
                OldValue = oldValue
            };

            queue.Publish("Ticket.Association.Reporter.Updated", message);
            queue.Flush();
        }

        /// <summary>
        /// Publishes Ticket.Updated, keyed by the new ticket's id. newValue must not be null, since
        /// its TicketId is read.
        /// </summary>
        private void PublishTicketUpdated(TicketModel newValue, TicketModel oldValue)
        {
            var queue = m_messenger.CreateQueue();
            var message = new OperationMessageContent<TicketModel>()
            {
                Operation = ResourceOperation.Update,
                ElementType = "ticket",
                ElementId = newValue.TicketId,
                ElementSource = "ticket",
                UserId = GetUserIdFromContext(),
                NewValue = newValue,
                OldValue = oldValue
            };

            queue.Publish("Ticket.Updated", message);
            queue.Flush();
        }

        /// <summary>
        /// Publishes Ticket.Deleted with the deleted ticket as the old value and a null new value.
        /// </summary>
        private void PublishTicketDeleted(TicketModel ticket)
        {
            var queue = m_messenger.CreateQueue();
            var message = new OperationMessageContent<TicketModel>()
            {
                Operation = ResourceOperation.Delete,
                UserId = GetUserIdFromContext(),
                ElementType = "ticket",
                ElementSource = "ticket",
                NewValue = null,
                OldValue = ticket
            };

            queue.Publish("Ticket.Deleted", message);
            queue.Flush();
        }

        /// <summary>
        /// Publishes an activity message whose name comes from the activity type. Device snapshots
        /// and captures share the devicecapture name, and unknown types use the note name. isDelete
        /// switches the operation from Create to Delete.
        /// </summary>
        private void PublishActivityCreated(ActivityModel activity, ActivityModel timelineActivity, bool isDelete)
        {
            var queue = m_messenger.CreateQueue();
            string messageName = "";
            switch (activity.ActivityType)
            {
                case "outboundemail":
                    messageName = MessageNames.Activity.Created("outboundemail");
                    // Only outbound e-mails are reduced. The reduced copy becomes NewValue, while
                    // OldValue keeps timelineActivity as passed in, which for an e-mail created in
                    // CreateOrUpdateActivity is the full model.
                    activity = ProduceSanitizedActivityForNotification(activity);
                    break;
                case "remotecontrol":
                    messageName = MessageNames.Activity.Created("remotecontrol");
                    break;
                case "note":
                    messageName = MessageNames.Activity.Created("note");
                    break;
                case "attachment":
                    messageName = MessageNames.Activity.Created("attachment");
                    break;
                case "inboundemail":
                    messageName = MessageNames.Activity.Created("inboundemail");
                    break;
                case "devicesnapshot":
                case "devicecapture":
                    messageName = MessageNames.Activity.Created("devicecapture");
                    break;
                default:
                    messageName = MessageNames.Activity.Created("note");
                    break;
            }

            var message = new OperationMessageContent<ActivityModel>()
            {
                Operation = isDelete ? ResourceOperation.Delete : ResourceOperation.Create,
                ElementId = activity.ActivityId?.ToString(CultureInfo.InvariantCulture),
                ElementType = activity.ActivityType,
                ElementSource = "ticket",
                ParentId = activity.ParentActivityId?.ToString(CultureInfo.InvariantCulture),
                UserId = GetUserIdFromContext(),
                NewValue = activity,
                OldValue = timelineActivity
            };

            queue.Publish(messageName, message);
            queue.Flush();
        }

        /// <summary>
        /// Limits search results for anyone who is not a system admin. A ticket is kept only if the
        /// caller can edit its group and can also view it, create in it, or is its reporter.
        /// </summary>
        private async Task<IEnumerable<TicketSearch>> FilterTicketsByAcceptableGroupsAsync(IEnumerable<TicketSearch> tickets, Guid userId)
        {
            if (await m_AccessControlService.IsUserSystemAdmin(User.Identity as ClaimsIdentity))
            {
                return tickets;
            }

            // Each distinct group gets three checks, run one after another inside its lambda,
            // while different groups run at once through Task.WhenAll.
            var permittedGroupsWithAccessToView = await Task.WhenAll(tickets.Select(t => t.GroupId).Distinct().ToArray().Select(async groupId =>
                    (GroupId: groupId,
                     CanEdit: await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, groupId, [Activity.EditTicket]),
                     CanCreate: await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, groupId, [Activity.CreateIncident]),
                     CanView: await m_AccessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Groups, groupId, [Activity.ViewTicket]))));

            var editableGroups = permittedGroupsWithAccessToView.Where(g => g.CanEdit).Select(g => g.GroupId).ToHashSet();
            var creatableGroups = permittedGroupsWithAccessToView.Where(g => g.CanCreate).Select(g => g.GroupId).ToHashSet();
            var viewableGroups = permittedGroupsWithAccessToView.Where(g => g.CanView).Select(g => g.GroupId).ToHashSet();

            // For example, a group with Edit and Create but no View keeps its tickets, while a
            // group with View only drops them even for the reporter. The Where is deferred, so
            // tickets is enumerated again when the result is read.
            var filteredTickets = tickets.Where(ticket =>
                editableGroups.Contains(ticket.GroupId) && (viewableGroups.Contains(ticket.GroupId) || creatableGroups.Contains(ticket.GroupId) || ticket.ReporterId == userId));

            return filteredTickets;
        }
    }
}
