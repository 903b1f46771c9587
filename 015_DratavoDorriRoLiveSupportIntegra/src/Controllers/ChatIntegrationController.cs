/*
 * Exposes authorized HTTP endpoints under "integrations" that open or join chat rooms with managed
 * devices, read and save chat preferences, stream support-request CSV and chat-history zip
 * downloads, and report on inter-server connections. Both room endpoints follow the same path:
 * access-control check, device lookup, platform and installed-app checks, a check for an open
 * support request on the device, then the chat integration service call. That call receives a
 * callback which enforces the device permission by throwing PublicSecurityException. Exceptions
 * raised along this path are mapped to 403, 408, 409 or 422 responses. The private helpers at the
 * end are shared by the room endpoints and build the 409 body.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.RestApi.ModelBinders;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Attributes;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Host.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Utils;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.LiveSupport.Models;
using Dratavo.DorriRo.Framework.Client.LiveSupport.Enums;
using Dratavo.DorriRo.Framework.Client.LiveSupport.Exceptions;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Properties;
using Dratavo.DorriRo.Framework.Client;
using Dratavo.DorriRo.Framework.Client.Providers;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Controllers
{
    /// <summary>
    /// Authorization applies to every action; some actions add their own attributes on top of it.
    /// </summary>
    [Authorize]
    [Route("integrations")]
    public class ChatIntegrationController : ApiController
    {
        private readonly IChatIntegrationService _chatIntegrationService;
        private readonly ITokenGenerator _tokenGenerator;
        private readonly IXSightDeviceService _dorriroDeviceService;
        private readonly IMCPermissionService _permissionService;
        private readonly IReadOnlyHostProvider _xdsHostProvider;
        private readonly IUserInfoService _userInfoService;
        private readonly IMobiControlClientProvider _mobiControlClientProvider;
        private readonly ISessionService _sessionService;
        private readonly IParticipantPreferenceService _userPreferenceService;
        private readonly IChatArchiveService _chatArchiveService;
        /// <summary>
        /// Lazy&lt;T&gt; builds the support request service only when Value is first read, which
        /// happens only in the busy-device check and the CSV download.
        /// </summary>
        private readonly Lazy<ISupportRequestService> _supportRequestService;
        private readonly IInterMellerexServerManager _interMellerexServerManager;
        private readonly ILandanixServiceClient _landanixServiceClient;
        private readonly ILogger<ChatIntegrationController> _logger;
        private readonly IAccessControlService _accessControlService;

        /// <summary>
        /// Seven of the services and the logger are null-checked; the other six are stored exactly
        /// as passed in.
        /// </summary>
        public ChatIntegrationController(IChatIntegrationService chatIntegrationService,
            ITokenGenerator tokenGenerator,
            IXSightDeviceService dorriroDeviceService,
            IMCPermissionService permissionService,
            IUserInfoService userInfoService,
            IMobiControlClientProvider mobiControlClientProvider,
            ISessionService sessionService,
            IParticipantPreferenceService userPreferenceService,
            IChatArchiveService chatArchiveService,
            Lazy<ISupportRequestService> supportRequestService,
            IInterMellerexServerManager interMellerexServerManager,
            IReadOnlyHostProvider xdsHostProvider,
            ILandanixServiceClient landanixServiceClient,
            IAccessControlService accessControlService,
            ILogger<ChatIntegrationController> logger)
        {
            _chatIntegrationService = chatIntegrationService ?? throw new ArgumentNullException(nameof(chatIntegrationService));
            _tokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
            _dorriroDeviceService = dorriroDeviceService ?? throw new ArgumentNullException(nameof(dorriroDeviceService));
            _permissionService = permissionService ?? throw new ArgumentNullException(nameof(permissionService));
            _userInfoService = userInfoService ?? throw new ArgumentNullException(nameof(userInfoService));
            _mobiControlClientProvider = mobiControlClientProvider ?? throw new ArgumentNullException(nameof(mobiControlClientProvider));
            _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
            _userPreferenceService = userPreferenceService;
            _chatArchiveService = chatArchiveService;
            _supportRequestService = supportRequestService;
            _interMellerexServerManager = interMellerexServerManager;
            _xdsHostProvider = xdsHostProvider;
            _landanixServiceClient = landanixServiceClient;
            _accessControlService = accessControlService;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpPost]
        [Route("room")]
        public async Task<IActionResult> GetOrCreateRoom(
            [FromBody] CreateRoomRequest request,
            [ModelBinder(typeof(FromHeaderJsonModelBinder), Name = "hd-mc-tokens")] Dictionary<string, string> mcTokens)
        {
            // A null body throws ArgumentNullException before any access check or device call is
            // made.
            ArgumentNullException.ThrowIfNull(request);

            var currentUserPublicId = this.User.Identity.GetUserInfoPublicId();

            // The ad hoc chat operation is checked for the caller's public id; a denial returns
            // 403 with the access result itself as the body.
            var accessControlResult = await _accessControlService.CheckAccess(currentUserPublicId, "ChatAdhoc");

            if (!accessControlResult.HasAccess)
            {
                return Content(HttpStatusCode.Forbidden, accessControlResult);
            }

            var mellerexDeviceId = request.DeviceId;
            var device = await _dorriroDeviceService.GetDevice(mellerexDeviceId);
            // A null checker means no checker matched this device. It gets the same 422 as a
            // disallowed device or missing apps. Because || short-circuits, the remote
            // installed-apps query runs only when a checker exists and allows the device.
            var chatPlatformChecker = ChatPlatformChecker.GetApplicationChecker(device);

            if (chatPlatformChecker == null || !chatPlatformChecker.IsDeviceAllowed(device) || !await HaveRequiredAppsInstalled(device, chatPlatformChecker))
            {
                return Content(HttpStatusCode.UnprocessableEntity, new UnsupportedDeviceContract());
            }

            // The permission name depends on the device's version string, which is parsed here
            // outside the try, so a parse failure is not mapped by the catches below.
            var mcVersion = new Version(device.McVersion);
            var permission = _permissionService.GetPermissionName("ContactMellerexDevice", mcVersion);
            try
            {
                // Runs before any room is created, so a device held by an open support request
                // gets a 409 with HelpDesk as the session type.
                var participantInSession = await GetErrorResponseIfParticipantInSession(device);

                if (participantInSession != null)
                {
                    return Content(HttpStatusCode.Conflict, participantInSession);
                }
                // The callback is the only permission gate on this path; a null McConnectionId
                // falls back to connection 1. Its PublicSecurityException travels out through the
                // service and is turned into 403 below.
                var room = await _chatIntegrationService.GetOrCreateRoomAsync(currentUserPublicId, request, device.DeviceName,
                    async () =>
                    {
                        if (!await _permissionService.HasPermissionToDevice(permission, device.McConnectionId ?? 1, device.McDeviceId))
                        {
                            throw new PublicSecurityException();
                        }
                    });
                // The device participant id is echoed from the request, not read from the room.
                var response = new CreateRoomResponse
                {
                    RoomId = room.Id,
                    DeviceParticipantId = request.DeviceId
                };

                return Ok(response);
            }
            catch (TimeoutException)
            {
                // A timeout from the service is reported as 408 with the localized "device
                // unreachable" text.
                return Content(HttpStatusCode.RequestTimeout, Resources.Error_GetOrCreateRoom_DeviceIsUnreachable);
            }
            catch (DeviceMissingException dex)
            {
                // Only this endpoint and AddDevice log the missing device; the body carries the
                // device id and exception message.
                _logger.LogError(dex, "Device missing");
                return Content(HttpStatusCode.UnprocessableEntity, new DeviceMissingContract { DeviceId = dex.DeviceId, Details = dex.Message });
            }
            catch(ParticipantAlreadyInSessionException ex)
            {
                // The participant lookup can return nothing; FirstOrDefault then yields null, and
                // GetErrorResponse fills the name and id fields with null.
                var participants = await _chatIntegrationService.GetParticipantsByIds([ex.ParticipantId]);
                var participant = participants.FirstOrDefault();
                // The session type is fixed to Adhoc here, whereas AddDevice takes it from the
                // exception.
                var response = await GetErrorResponse(ex.DeviceId, device.DeviceName, participant, ChatSessionTypes.Adhoc);
                return Content(HttpStatusCode.Conflict, response);
            }
            catch (PublicSecurityException)
            {
                // The body names the version-specific permission that was missing, as computed
                // before the try.
                return Content(HttpStatusCode.Forbidden, new PermissionError { Permission = permission });
            }
        }

        /// <summary>
        /// Adds a device to an existing room. It runs the same checks as GetOrCreateRoom, but first
        /// returns 404 when the room id is unknown.
        /// </summary>
        [HttpPut]
        [Route("room/{roomId}/participants")]
        public async Task<ActionResult<AddDeviceToRoomResponse>> AddDevice(
            [FromRoute] Guid roomId,
            [FromBody] AddDeviceToRoomRequest request,
            [ModelBinder(typeof(FromHeaderJsonModelBinder), Name = "hd-mc-tokens")] Dictionary<string, string> mcTokens)
        {
            ArgumentNullException.ThrowIfNull(request);

            var room = await _chatIntegrationService.GetRoomAsync(roomId);

            if (room == null)
            {
                return NotFound();
            }

            var currentUserPublicId = this.User.Identity.GetUserInfoPublicId();

            // Support request rooms are checked against the "SupportRequest" operation; every
            // other room type uses "ChatAdhoc".
            var accessControlOperation = room.RoomType == RoomType.SupportRequest
                ? "SupportRequest"
                : "ChatAdhoc";

            var accessControlResult = await _accessControlService.CheckAccess(currentUserPublicId, accessControlOperation);

            if (!accessControlResult.HasAccess)
            {
                return Content(HttpStatusCode.Forbidden, accessControlResult);
            }

            var mellerexDeviceId = request.DeviceId;
            var device = await _dorriroDeviceService.GetDevice(mellerexDeviceId);
            var chatPlatformChecker = ChatPlatformChecker.GetApplicationChecker(device);

            // Same platform gate as room creation: a missing checker, a disallowed device or
            // missing apps all give 422.
            if (chatPlatformChecker == null || !chatPlatformChecker.IsDeviceAllowed(device) || !await HaveRequiredAppsInstalled(device, chatPlatformChecker))
            {
                return Content(HttpStatusCode.UnprocessableEntity, new UnsupportedDeviceContract());
            }

            var mcVersion = new Version(device.McVersion);
            var permission = _permissionService.GetPermissionName("ContactMellerexDevice", mcVersion);

            try
            {
                // The busy check still runs when joining an existing room, so a device with an
                // open support request cannot be added either.
                var participantInSession = await GetErrorResponseIfParticipantInSession(device);

                if (participantInSession != null)
                {
                    return Content(HttpStatusCode.Conflict, participantInSession);
                }

                // The service's ActionResult is returned as is, so its status and body reach the
                // caller unchanged.
                return await _chatIntegrationService.AddParticipantToRoomAsync(currentUserPublicId, roomId, request,
                    device.DeviceName,
                    async () =>
                    {
                        if (!await _permissionService.HasPermissionToDevice(permission, device.McConnectionId ?? 1, device.McDeviceId))
                        {
                            throw new PublicSecurityException();
                        }
                    });
            }
            catch (TimeoutException)
            {
                return Content(HttpStatusCode.RequestTimeout, Resources.Error_GetOrCreateRoom_DeviceIsUnreachable);
            }
            catch (DeviceMissingException dex)
            {
                _logger.LogError(dex, "Device missing");
                return Content(HttpStatusCode.UnprocessableEntity, new DeviceMissingContract { DeviceId = dex.DeviceId, Details = dex.Message });
            }
            catch(ParticipantAlreadyInSessionException ex)
            {
                var participants = await _chatIntegrationService.GetParticipantsByIds([ex.ParticipantId]);
                var participant = participants.FirstOrDefault();
                // Unlike room creation, the conflict reports whatever session type the exception
                // carries.
                var response = await GetErrorResponse(ex.DeviceId, device.DeviceName, participant, ex.ChatSessionType);
                return Content(HttpStatusCode.Conflict, response);
            }
            catch (PublicSecurityException)
            {
                return Content(HttpStatusCode.Forbidden, new PermissionError { Permission = permission });
            }
        }

        /// <summary>
        /// Claim-gated variant for stress tests. It skips access control, device lookup, app checks
        /// and the busy check, passes the device id as the device name, and gives a permission
        /// callback that does nothing.
        /// </summary>
        [HttpPost]
        [ClaimAuthorize("Service", "StressTest")]
        [Route("testroom")]
        public async Task<IActionResult> GetOrCreateRoom(CreateRoomRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            var userPublicId = this.User.Identity.GetUserInfoPublicId();
            try
            {
                var room = await _chatIntegrationService.GetOrCreateRoomAsync(userPublicId, request, request.DeviceId, () => Task.CompletedTask);

                var response = new CreateRoomResponse
                {
                    RoomId = room.Id,
                    DeviceParticipantId = request.DeviceId
                };

                return Ok(response);
            }
            catch (TimeoutException)
            {
                return Content(HttpStatusCode.RequestTimeout, Resources.Error_GetOrCreateRoom_DeviceIsUnreachable);
            }
            catch (DeviceMissingException dex)
            {
                return Content(HttpStatusCode.UnprocessableEntity, new DeviceMissingContract { DeviceId = dex.DeviceId, Details = dex.Message });
            }
            catch (ParticipantAlreadyInSessionException)
            {
                // Conflicts return an empty contract with no participant details, and security
                // failures return 403 with an empty string.
                return Content(HttpStatusCode.Conflict, new ParticipantInSessionContract());
            }
            catch (PublicSecurityException)
            {
                return Content(HttpStatusCode.Forbidden, string.Empty);
            }
        }

        /// <summary>
        /// No user id is passed to the preference service; the stored entity is mapped to the API
        /// contract.
        /// </summary>
        [HttpGet]
        [Route("preference")]
        [LicenseAuthorize]
        public async Task<MellerexUserPreference> GetMellerexUserPreferences()
        {
            var preference = await _userPreferenceService.GetMellerexUserPreferences();
            return preference.ToContract();
        }

        [HttpPut]
        [Route("preference")]
        [LicenseAuthorize]
        public async Task<MellerexUserPreference> UpdateMellerexUserPreferences([FromBody] MellerexUserPreference mellerexUserPreference)
        {
            // A missing body becomes a 400 with a plain-text message instead of reaching the
            // service.
            if (mellerexUserPreference == null)
            {
                throw new HttpResponseException(new HttpResponseMessage { StatusCode = HttpStatusCode.BadRequest, Content = new StringContent("Provided invalid payload") });
            }

            await _userPreferenceService.UpdateMellerexUserPreferences(mellerexUserPreference.ToEntity());

            // The saved request object is echoed back; the stored value is not read again.
            return mellerexUserPreference;
        }

        [HttpPost]
        [Route("supportrequest/csv")]
        [LicenseAuthorize]
        public async Task<IActionResult> DownloadSupportRequests([FromBody] SupportRequestCsvGetConfig config)
        {
            ArgumentNullException.ThrowIfNull(config);

            var userPublicId = this.User.Identity.GetUserInfoPublicId();
            // The CSV entry name comes from the caller's FileName, while the outer zip name is
            // always "SR.zip".
            var srFilename = config.FileName + ".csv";
            var zipFilename = "SR.zip";
            // Content type and disposition are set before streaming starts, because headers can no
            // longer change once the body has been written.
            Context.Response.ContentType = "application/zip";
            Context.Response.Headers.ContentDisposition = $"filename={zipFilename}";
            // The service writes straight into the response body stream, and EmptyResult stops MVC
            // from writing anything after it.
            await _supportRequestService.Value.StreamSupportRequestsCsv(userPublicId, config, srFilename, Context.Response.BodyWriter.AsStream());

            return new EmptyResult();
        }

        [HttpGet]
        [LicenseAuthorize]
        [ConfigurationEnabled("IsChatLogEnabled", true)]
        [Route("room/{roomId:Guid}/history")]
        public async Task<IActionResult> DownloadChatHistory(Guid roomId, [FromQuery] int tzOffset, [FromQuery] bool getChatLog = true, [FromQuery] bool getAttachments = true)
        {
            // A null archive for this user and room gives 404 before any header is set.
            var currentUserPublicId = this.User.Identity.GetUserInfoPublicId();
            var roomArchive = await _chatArchiveService.GetRoomDataExtended(currentUserPublicId, roomId);

            if (roomArchive == null)
            {
                return NotFound();
            }

            var roomName = roomArchive.Room.Name;

            // Without a stored room name, the file is named after the other participants. The
            // current user is dropped by a case-insensitive match of ExternalId with their id
            // string. For example, with Zoe, Ann and the caller the name is "Ann, Zoe".
            if (string.IsNullOrEmpty(roomName))
            {
                var participantNames = roomArchive.Participants
                    .Where(p => !p.ExternalId.Equals(currentUserPublicId.ToString(), StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.DisplayName)
                    .ToArray();
                Array.Sort(participantNames);
                roomName = string.Join(", ", participantNames);

                // A room where only the caller took part leaves the joined name empty, so the
                // shared "empty room" resource text is used.
                if (string.IsNullOrEmpty(roomName))
                {
                    roomName = Dratavo.DorriRo.LiveSupport.Share.Properties.Resources.ChatTranscript_EmptyRoom;
                }
            }

            // tzOffset is in minutes and defaults to 0 when absent, so the name shows the client's
            // local time: a value of 120 at 10:00:00 UTC stamps 12-00-00.
            var saveTime = DateTime.UtcNow + TimeSpan.FromMinutes(tzOffset);
            // The timestamp format uses dashes only, so no colons reach the file name; the same
            // base name is used for the zip and the text entry inside it.
            var fileName = $"{roomName} _ {saveTime:yyyy-MM-dd-HH-mm-ss}";

            var txtFileName = fileName + ".txt";
            var zipFilename = fileName + ".zip";

            Context.Response.ContentType = "application/zip";
            // The filename is quoted because room names built above can contain commas and spaces.
            Context.Response.Headers.ContentDisposition = $"filename=\"{zipFilename}\"";

            // The two flags default to true and are passed through, letting the caller drop the
            // text log or the attachments from the zip.
            await _chatArchiveService.StreamSessionArchive(roomArchive, txtFileName, getChatLog, getAttachments, Context.Response.BodyWriter.AsStream());
            return new EmptyResult();
        }

        /// <summary>
        /// Builds a plain-text report in three parts: configured peer hosts other than the current
        /// one, configured LANDANIX servers, and a live check of each active inter-server
        /// connection.
        /// </summary>
        [HttpGet]
        [IsSystemAdmin]
        [Route("intersabhahealthcheck")]
        public async Task<string> InterMellerexConnectionHealthCheck()
        {
            var sb = new StringBuilder();

            _ = _xdsHostProvider.CurrentHost;
            var xdsHosts = _xdsHostProvider.GetHosts().Where(x => !x.IsCurrent).ToArray();
            sb.AppendLine("Expected XDS connections:");

            foreach (var xdsHost in xdsHosts)
            {
                sb.AppendLine($"\tID: {xdsHost.HostId}, address: {xdsHost.Host}:{xdsHost.CommPort} (public ID: {xdsHost.HostPublicId})");
            }

            var landanixServers = _landanixServiceClient.LandanixServers;

            sb.AppendLine("\nExpected LANDANIX connections:");

            foreach (var landanixServer in landanixServers)
            {
                sb.AppendLine($"\tID: {landanixServer.Id}, address: {landanixServer.Address}");
            }

            sb.AppendLine();

            var servers = _interMellerexServerManager.GetAllServers();

            // A null server list returns only this short message; the expected-connection lines
            // built so far are not returned.
            if (servers == null)
            {
                return "No active connections found";
            }

            sb.AppendLine("Current inter-Mellerex connections:");
            var request = new ConnectionCheckRequest();

            // The check request is serialized once, as its base type, and the same string is sent
            // to every server.
            var serializedMessage = JsonHelper.Serialize<BaseRequest>(request);

            foreach (var server in servers)
            {
                string result;

                try
                {
                    var response = await server.InterMellerexMessageHandler.HandleServerRequest(serializedMessage);
                    // Only status 200 counts as "checked". Any other code reads "failed (code)",
                    // and a null response reads "failed ()".
                    result = response?.StatusCode == 200 ? "checked" : $"failed ({response?.StatusCode})";
                }
                catch (Exception ex)
                {
                    // Each server's exception is caught on its own, so one failing server does not
                    // hide the results of the others.
                    result = "Got exception: " + ex.Message;
                }

                sb.AppendLine($"\tServer type: {server.ServerType}, server ID: {server.ServerId}, check result: {result}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// A help-desk token is generated from the caller's claims identity and applied to the user
        /// info service's connection right before each lookup. The cast throws if that service does
        /// not implement IBasicConnection.
        /// </summary>
        private async Task<UserInfoModel> GetUserInfoFromMc(Guid userPublicId)
        {
            var token = _tokenGenerator.GenerateHelpDeskToken(User.Identity as System.Security.Claims.ClaimsIdentity);
            ((IBasicConnection)_userInfoService).Connection.ApplyToken(token);
            return await _userInfoService.GetUserInfo(userPublicId);
        }

        /// <summary>
        /// Uses two clients keyed by the same McConnectionId. The public service client runs the
        /// query, and the other client's Id selects the session's service token, which is applied
        /// with its token type. The checker then reports the agent and chat apps as a pair, and
        /// both must be present.
        /// </summary>
        private async Task<bool> HaveRequiredAppsInstalled(
            DeviceModel? device,
            ChatPlatformChecker chatPlatformChecker)
        {
            try
            {
                var mcConnection =
                    await _mobiControlClientProvider.GetMcPublicServiceClient(device.McConnectionId);


                var mcDeviceClient =
                    await _mobiControlClientProvider.GetMConnection(device.McConnectionId);

                var mcToken = await _sessionService.GetMcServiceToken(mcDeviceClient.Id);
                ((IBasicConnection)mcConnection).Connection.ApplyToken(mcToken.Token, mcToken.TokenType);

                var installedAppsInfo =
                    await mcConnection.GetInstalledApplications(device.McDeviceId, isForRc: false);

                var (xsfAgent, xchatAgent) = chatPlatformChecker.HasRequiredApplications(installedAppsInfo);

                if (xsfAgent && xchatAgent)
                {
                    _logger.LogDebug("DorriRo agent and Chat agent found on device {DeviceId}", device.McDeviceId);
                }
                else if (!xsfAgent)
                {
                    // When both apps are missing, only the agent is logged, because this branch is
                    // tested first.
                    _logger.LogError("DorriRo Agent is not installed on device {DeviceId}", device.McDeviceId);
                }
                else
                {
                    _logger.LogError("DorriRo Chat is not installed on device {DeviceId}", device.McDeviceId);
                }

                return xsfAgent && xchatAgent;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to check if required packages are installed");
                // Every failure, including token or client errors, is logged and rethrown as
                // InvalidInputException carrying the original message; the room endpoints do not
                // catch this type.
                throw new InvalidInputException(string.Format(CultureInfo.InvariantCulture, Resources.Error_GetOrCreateRoom_FailedToCheckRequiredPackages, ex.Message));
            }
        }

        /// <summary>
        /// Returns null, meaning no conflict, in three cases: the lazy service resolves to null,
        /// the device has no chat participant, or all of the device's support requests are Cleared.
        /// Otherwise it returns a HelpDesk conflict for the request's technician.
        /// </summary>
        private async Task<ParticipantInSessionContract> GetErrorResponseIfParticipantInSession(DeviceModel? device)
        {
            var supportRequestService = _supportRequestService.Value;
            if (supportRequestService == null)
            {
                return null;
            }

            var deviceDgmId = device.McDeviceId;
            // This first result only gates the check; the variable is overwritten with the support
            // request's TechId below.
            var techId = await _chatIntegrationService.GetParticipantIdByExternalId(deviceDgmId);
            if (techId == null)
            {
                return null;
            }

            var requests = await supportRequestService.GetSupportRequestsByDeviceId(deviceDgmId);
            // Sorting by Status descending and skipping Cleared picks the non-cleared request with
            // the highest Status value.
            var request = requests.OrderByDescending(r => r.Status)
                .FirstOrDefault(sr => sr.Status != SupportRequestStatus.Cleared);

            if (request == null)
            {
                return null;
            }

            techId = request.TechId;
            // A request with no TechId still gives a conflict, with a null participant and
            // therefore no user name or participant id.
            var techParticipant = techId != null
                ? await _chatIntegrationService.GetParticipantByExternalId(techId.ToString())
                : null;
            return await GetErrorResponse(deviceDgmId, device.DeviceName, techParticipant, ChatSessionTypes.HelpDesk);
        }

        /// <summary>
        /// Builds the 409 body from the device and an optional participant. A null participant
        /// leaves UserDisplayName and MellerexParticipantId null.
        /// </summary>
        private async Task<ParticipantInSessionContract> GetErrorResponse(
            string mellerexDeviceId, string deviceName,
            MellerexParticipant participant,
            ChatSessionTypes chatSessionType)
        {
            var userDisplayName = participant?.DisplayName;
            var externalId = participant?.ExternalId;

            // Only User-type participants with an ExternalId get a fresh display name. Guid.Parse
            // throws FormatException if that id is not a GUID.
            if (!string.IsNullOrEmpty(externalId) && participant.Type == ParticipantType.User)
            {
                var userInfo = await GetUserInfoFromMc(Guid.Parse(externalId));
                userDisplayName = userInfo.DisplayName;
            }

            var response = new ParticipantInSessionContract
            {
                DeviceName = deviceName,
                UserDisplayName = userDisplayName,
                MellerexDeviceId = mellerexDeviceId,
                MellerexParticipantId = participant?.Id,
                ChatSessionsType = chatSessionType,
            };
            return response;
        }
    }
}
