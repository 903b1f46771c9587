/*
 * Exposes HTTP endpoints that let a signed-in technician open or join a chat room with a managed
 * device, read and change chat preferences, stream support-request and chat-history ZIP downloads,
 * and report inter-server connection status. The two room endpoints share one guard sequence: an
 * access-control feature check, a device lookup, an OS-version and installed-package check, and a
 * busy check against open support requests. Only then is the chat-integration call made, and it
 * receives a permission callback. Failures from that call map to HTTP codes: timeout 408, missing
 * device 422, busy participant 409 with who holds it, failed permission 403 naming the permission.
 * Private helpers at the end apply access tokens to service connections just before each call.
 */
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Mellerex.Models;
using Dratavo.HelpDesk.Framework.Client.Mellerex.Enums;
using Dratavo.HelpDesk.Framework.Client.Mellerex.Exceptions;
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Comparers;
using Dratavo.HelpDesk.Framework.RestApi.ModelBinders;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Service.Contracts.Device;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;
using DorriRo.Service.Device;
using Dratavo.Mellerex.Configuration.Implementation.Attributes;
using Dratavo.Mellerex.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using Dratavo.Mellerex.AccessControl;
using Dratavo.Mellerex.Integration.Xds.Interfaces;
using Dratavo.Mellerex.Integration.Xds.Properties;
using Dratavo.Mellerex.Integration.Xds.Utils;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.PubSub.Contract.Requests;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;
using Dratavo.ValraNix.Framework.Client;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Framework.Xms.Common.Plugins;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Chat.InterServerMessaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Mellerex.Share;
using Microsoft.Extensions.Primitives;
using System.Globalization;
using UserInfo = Dratavo.HelpDesk.Service.Contracts.UserInfo;

namespace Dratavo.Mellerex.Integration.Xds.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user, and some actions add their own license, claim,
    /// configuration or system-admin attributes. Routes below are relative to integrations.
    /// </summary>
    [Authorize]
    [Route("integrations")]
    public class ChatIntegrationController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Device family strings are matched exactly and case-sensitively by the switch in
        /// DeviceOsVersionIsSupported. A family not listed here makes the device unsupported.
        /// </summary>
        private const string WindowsDesktopFamily = "WindowsDesktop";
        private const string WindowsModernDesktopFamily = "WindowsModernDesktop";
        private const string WindowsPhoneFamily = "WindowsPhone";
        private const string AndroidFamily = "Android";
        private const string AndroidPlusFamily = "AndroidPlus";
        /// <summary>
        /// These are lower bounds for OSVersion. A device passes when VersionHelper does not report
        /// its version as lesser, so exactly 7.0.0 or 10.0 is still accepted.
        /// </summary>
        private const string MinimumSupportedAndroidVersion = "7.0.0";
        private const string MinimumSupportedWindowsVersion = "10.0";

        private readonly IChatIntegrationService _chatIntegrationService;
        private readonly ITokenGenerator _tokenGenerator;
        private readonly IXSightDeviceService _dorriroDeviceService;
        private readonly IMCPermissionService _permissionService;
        private readonly IUserInfoService _userInfoService;
        private readonly IMobiControlClientProvider _mobiControlClientProvider;
        private readonly ISessionService _sessionService;
        private readonly IParticipantPreferenceService _userPreferenceService;
        private readonly IChatArchiveService _chatArchiveService;
        /// <summary>
        /// Resolved only on first use of Value, in DeviceIsBusy and DownloadSupportRequests.
        /// DeviceIsBusy treats a null resolved service as no busy state.
        /// </summary>
        private readonly Lazy<ISupportRequestService> _supportRequestService;
        private readonly IInterMellerexServerManager _interMellerexServerManager;
        private readonly IReadOnlyHostProvider _xdsHostProvider;
        private readonly ILandanixServiceClient _landanixServiceClient;
        private readonly IAccessControlService _accessControlService;
        private readonly ILogger<ChatIntegrationController> _logger;

        public ChatIntegrationController(
            IChatIntegrationService chatIntegrationService,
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
            // The first seven services and the logger throw ArgumentNullException when null. The
            // remaining services are stored as given, without a check.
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

        /// <summary>
        /// Get existing or create a new room between the given users
        /// </summary>
        [HttpPost]
        [Route("room")]
        public async Task<IActionResult> GetOrCreateRoom(
            [FromBody] CreateRoomRequest request,
            [ModelBinder(typeof(FromHeaderJsonModelBinder), Name = "hd-mc-tokens")]
            Dictionary<string, string> mcTokens)
        {
            ArgumentNullException.ThrowIfNull(request);

            var userPublicId = User.Identity.GetUserInfoPublicId();

            // Ad-hoc chat needs the ChatAdhoc feature. On denial, the access-control result itself
            // is returned as the 403 body.
            var accessControlResult = await _accessControlService.CheckAccess(userPublicId, "ChatAdhoc");
            if (!accessControlResult.HasAccess)
            {
                return Content(HttpStatusCode.Forbidden, accessControlResult);
            }

            var mellerexDeviceId = request.DeviceId;
            // The Family, OSVersion, PlatformId, McVersion and connection IDs read below all come
            // from this lookup.
            var device = await _dorriroDeviceService.GetDevice(mellerexDeviceId, false);

            // The package query runs only when the OS version already passes, because the OR
            // short-circuits. IsChatAgentInstalled throws InvalidInputException if that query
            // fails, and that happens outside the try below, so no catch here maps it.
            if (!DeviceOsVersionIsSupported(device) || !await IsChatAgentInstalled(device))
            {
                return Content(HttpStatusCode.UnprocessableEntity, new UnsupportedDeviceContract());
            }

            // Version's constructor throws on a null or malformed McVersion, and this happens
            // before the try, so that error is not mapped by the catch blocks. The agent version
            // selects which permission name is checked.
            var versionOfAgent = new Version(device.McVersion);
            var permission = _permissionService.GetPermissionName("ContactMellerexDevice", versionOfAgent);
            try
            {
                // A non-null result means the device has an open support request. That contract is
                // returned as 409 before any room is touched.
                var isDeviceBusy = await DeviceIsBusy(device);
                if (isDeviceBusy != null)
                {
                    return Content(HttpStatusCode.Conflict, isDeviceBusy);
                }

                // HasPermission is handed to the service as a callback instead of being run here.
                // If it throws PublicSecurityException, the last catch turns it into a 403 that
                // names the permission.
                var room =
                    await _chatIntegrationService.GetOrCreateRoomAsync(
                        userPublicId,
                        request,
                        device.DeviceName,
                        async () =>
                        {
                            await HasPermission();
                        });

                // DeviceParticipantId echoes the device ID from the request, not an ID taken from
                // the room.
                var response = new CreateRoomResponse { RoomId = room.Id, DeviceParticipantId = request.DeviceId };

                return Ok(response);
            }
            catch (TimeoutException)
            {
                return Content(HttpStatusCode.RequestTimeout, Resources.Error_GetOrCreateRoom_DeviceIsUnreachable);
            }
            catch (Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models.DeviceMissingException ex)
            {
                _logger.LogError(ex, "Device missing");
                return Content(HttpStatusCode.UnprocessableEntity, new DeviceMissingContract
                {
                    DeviceId = ex.DeviceId,
                    Details = ex.Message
                });
            }
            catch (ParticipantAlreadyInSessionException ex)
            {
                // FirstOrDefault yields null when the participant is not found.
                // GetParticipantInSessionContract then builds the contract with no name or
                // participant ID.
                var participant = (await _chatIntegrationService.GetParticipantsByIds(new List<Guid> { ex.ParticipantId })).FirstOrDefault();
                var isDeviceBusy = await GetParticipantInSessionContract(ex.DeviceId, device.DeviceName, participant, ChatSessionTypes.SupportSession); // user busy with supporter session shows supporter info
                return Content(HttpStatusCode.Conflict, isDeviceBusy);
            }
            catch (PublicSecurityException)
            {
                // The checks being performed on the backend passed from the client(XDS/MellerexController).
                var permissionModel = new PermissionError { Permission = permission };
                return Content(HttpStatusCode.Forbidden, permissionModel);
            }

            async Task HasPermission()
            {
                // A null McConnectionId falls back to connection 1. A false answer becomes
                // PublicSecurityException, so the outer catch can report the permission name.
                if (!await _permissionService.HasPermissionToDevice(permission, device.McConnectionId.GetValueOrDefault(1), device.McDeviceId))
                {
                    throw new PublicSecurityException();
                }
            }
        }


        /// <summary>
        /// Add a participant to a room
        /// </summary>
        [HttpPut]
        [Route("room/{roomId}/participants")]
        public async Task<ActionResult<AddDeviceToRoomResponse>> AddDevice(
            [FromRoute] Guid roomId,
            [FromBody] AddDeviceToRoomRequest request,
            [ModelBinder(typeof(FromHeaderJsonModelBinder), Name = "hd-mc-tokens")]
            Dictionary<string, string> mcTokens)
        {
            ArgumentNullException.ThrowIfNull(request);

            // The room is loaded first because its RoomType decides which access feature is
            // checked. An unknown room ID gives 404 before any access check.
            var room = await _chatIntegrationService.GetRoomAsync(roomId);
            if (room == null)
            {
                return NotFound();
            }

            var userPublicId = User.Identity.GetUserInfoPublicId();

            // Support-request rooms require the SupportRequest feature, and every other room type
            // requires ChatAdhoc.
            var accessControlFeature = room.RoomType == RoomType.SupportRequest
                ? "SupportRequest"
                : "ChatAdhoc";
            var accessControlResult = await _accessControlService.CheckAccess(userPublicId, accessControlFeature);
            if (!accessControlResult.HasAccess)
            {
                return Content(HttpStatusCode.Forbidden, accessControlResult);
            }

            var mellerexDeviceId = request.DeviceId;
            var device = await _dorriroDeviceService.GetDevice(mellerexDeviceId, false);

            if (!DeviceOsVersionIsSupported(device) || !await IsChatAgentInstalled(device))
            {
                return Content(HttpStatusCode.UnprocessableEntity, new UnsupportedDeviceContract());
            }

            var versionOfAgent = new Version(device.McVersion);
            var permission = _permissionService.GetPermissionName("ContactMellerexDevice", versionOfAgent);
            try
            {
                var isDeviceBusy = await DeviceIsBusy(device);
                if (isDeviceBusy != null)
                {
                    return Content(HttpStatusCode.Conflict, isDeviceBusy);
                }

                // The service's ActionResult is returned unchanged, so its status and body reach
                // the client as they are.
                return await _chatIntegrationService.AddParticipantToRoomAsync(
                    userPublicId,
                    roomId,
                    request,
                    device.DeviceName,
                    async () =>
                    {
                        await HasPermission();
                    });
            }
            catch (TimeoutException)
            {
                return Content(HttpStatusCode.RequestTimeout, Resources.Error_GetOrCreateRoom_DeviceIsUnreachable);
            }
            catch (Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models.DeviceMissingException ex)
            {
                _logger.LogError(ex, "Device missing");
                return Content(HttpStatusCode.UnprocessableEntity, new DeviceMissingContract
                {
                    DeviceId = ex.DeviceId,
                    Details = ex.Message
                });
            }
            catch (ParticipantAlreadyInSessionException ex)
            {
                var participant = (await _chatIntegrationService.GetParticipantsByIds(new List<Guid> { ex.ParticipantId })).FirstOrDefault();
                // Unlike GetOrCreateRoom, the session type reported to the client comes from the
                // exception instead of being fixed to a support session.
                var isDeviceBusy = await GetParticipantInSessionContract(ex.DeviceId, device.DeviceName, participant, ex.ChatSessionType);
                return Content(HttpStatusCode.Conflict, isDeviceBusy);
            }
            catch (PublicSecurityException)
            {
                // This should never happen here since the checks being performed on the backend is exactly the same as the one being performed on the client(XDS/MellerexController).
                var permissionModel = new PermissionError { Permission = permission };
                return Content(HttpStatusCode.Forbidden, permissionModel);
            }

            async Task HasPermission()
            {
                // The rule is the same as in GetOrCreateRoom: a missing connection ID defaults to
                // 1, and a denied permission throws PublicSecurityException for the catch above.
                if (!await _permissionService.HasPermissionToDevice(permission, device.McConnectionId.GetValueOrDefault(1), device.McDeviceId))
                {
                    throw new PublicSecurityException();
                }
            }
        }


        /// <summary>
        /// Test method to be used by StressTest tool
        /// </summary>
        [HttpPost]
        [ClaimAuthorize("Service", "StressTest")]
        [Route("testroom")]
        public async Task<IActionResult> GetOrCreateRoom(CreateRoomRequest request)
        {
            // Reachable only with the Service claim valued StressTest. It skips the
            // access-control, device, OS, package and busy checks, uses the device ID as the
            // device name, and passes a permission callback that does nothing.
            ArgumentNullException.ThrowIfNull(request);

            var userPublicId = User.Identity.GetUserInfoPublicId();

            try
            {
                var room = await _chatIntegrationService.GetOrCreateRoomAsync(userPublicId, request, request.DeviceId, () => Task.CompletedTask);
                var response = new CreateRoomResponse { RoomId = room.Id, DeviceParticipantId = request.DeviceId };
                return Ok(response);
            }
            catch (TimeoutException)
            {
                return Content(HttpStatusCode.RequestTimeout, Resources.Error_GetOrCreateRoom_DeviceIsUnreachable);
            }
            catch (Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models.DeviceMissingException ex)
            {
                return Content(HttpStatusCode.UnprocessableEntity, new DeviceMissingContract
                {
                    DeviceId = ex.DeviceId,
                    Details = ex.Message
                });
            }
            catch (ParticipantAlreadyInSessionException)
            {
                // The conflict body is an empty contract, so no device or participant details are
                // fetched here.
                return Content(HttpStatusCode.Conflict, new ParticipantInSessionContract());
            }
            catch (PublicSecurityException)
            {
                // With a no-op permission callback, this catch applies only if the service itself
                // throws PublicSecurityException. The 403 body is an empty string.
                return Content(HttpStatusCode.Forbidden, string.Empty);
            }
        }

        /// <summary>
        /// Get mellerex user preference of logged in user/technician
        /// </summary>
        [HttpGet]
        [Route("preference")]
        [LicenseAuthorize]
        public async Task<MellerexUserPreference> GetMellerexUserPreferences()
        {
            // Reads the stored preferences through the participant preference service and maps the
            // entity to the API contract.
            var result = await _userPreferenceService.GetMellerexUserPreferences();
            return result.ToContract();
        }

        /// <summary>
        /// Update mellerex user preference of logged in user/technician
        /// </summary>
        [HttpPut]
        [Route("preference")]
        [LicenseAuthorize]
        public async Task<MellerexUserPreference> UpdateMellerexUserPreferences([FromBody] MellerexUserPreference mellerexUserPreference)
        {
            // A null body is answered with 400 and a plain-text message before anything is stored.
            if (mellerexUserPreference == null)
            {
                throw new System.Web.Http.HttpResponseException(new System.Net.Http.HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new System.Net.Http.StringContent("Provided invalid payload")
                });
            }
            // The contract is converted to an entity for storage. The response echoes the request
            // object instead of re-reading what was saved.
            await _userPreferenceService.UpdateMellerexUserPreferences(mellerexUserPreference.ToEntity());
            return mellerexUserPreference;
        }

        /// <summary>
        /// Download SR creates a ZIP archive with the CSV report.
        /// </summary>
        [HttpPost]
        [Route("supportrequest/csv")]
        [LicenseAuthorize]
        public async Task<IActionResult> DownloadSupportRequests([FromBody] SupportRequestCsvGetConfig config)
        {
            ArgumentNullException.ThrowIfNull(config);

            var userPublicId = User.Identity.GetUserInfoPublicId();

            // For example, FileName "march" gives march.csv inside the archive, while the download
            // itself is always named SR.zip.
            var fileName = $"{config.FileName}.csv";

            var zippedFileName = "SR.zip";
            // Headers have to be set before the service writes to the body, because ASP.NET Core
            // sends headers once the response starts.
            Context.Response.ContentType = "application/zip";
            Context.Response.Headers.ContentDisposition = new StringValues($"filename={zippedFileName}");

            // The service writes the ZIP straight into the response pipe, and AsStream(false)
            // means that disposing the stream completes the pipe writer. Because the body is
            // already written, the action returns EmptyResult so MVC adds nothing.
            await _supportRequestService.Value.StreamSupportRequestsCsv(userPublicId, config, fileName, Context.Response.BodyWriter.AsStream(false));

            return new EmptyResult();
        }

        /// <summary>
        /// Download chat history creates a ZIP archive with the chat itself and metadata.
        /// </summary>
        [HttpGet]
        [LicenseAuthorize]
        [ConfigurationEnabled("IsChatLogEnabled", true)]
        [Route("room/{roomId:Guid}/history")]
        public async Task<IActionResult> DownloadChatHistory(Guid roomId, [FromQuery] int tzOffset)
        {
            var userPublicId = User.Identity.GetUserInfoPublicId();

            // A null result gives 404 before any header is set.
            var roomInfo = await _chatArchiveService.GetRoomDataExtended(userPublicId, roomId);
            if (roomInfo == null)
            {
                return NotFound();
            }

            var roomName = roomInfo.Room.Name;
            // Unnamed rooms are named after the other participants: everyone whose ExternalId
            // differs, case-insensitively, from the caller's public ID, sorted and joined. For
            // example, participants Tech (the caller), Tablet-7 and Alice give "Alice, Tablet-7".
            if (string.IsNullOrEmpty(roomName))
            {
                var technicianId = User.Identity.GetUserInfoPublicId().ToString();
                var participants = roomInfo.Participants.Where(p => !p.ExternalId.Equals(technicianId, StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.DisplayName).ToArray();
                Array.Sort(participants);

                roomName = string.Join(", ", participants);
                if (string.IsNullOrEmpty(roomName))
                {
                    // If only the caller is in the room, the join is empty and the resource text
                    // for an empty room is used instead.
                    roomName = Dratavo.Mellerex.Share.Properties.Resources.ChatTranscript_EmptyRoom;
                }
            }

            // Shifts the current UTC time by tzOffset minutes for the name stamp. For example,
            // 10:00 UTC with tzOffset 120 gives 12-00-00. A missing tzOffset binds as 0, which
            // leaves UTC.
            var utcTime = DateTime.UtcNow + TimeSpan.FromMinutes(tzOffset);
            // The same base name is used for the text file inside the archive and for the ZIP
            // download.
            var readableFileName = $"{roomName} _ {utcTime:yyyy-MM-dd-HH-mm-ss}";
            var fileName = readableFileName + ".txt";

            var zippedFileName = readableFileName + ".zip";
            Context.Response.ContentType = "application/zip";
            // the double quotation marks here needed in case the filename contains a comma
            Context.Response.Headers.ContentDisposition = new StringValues($"filename=\"{zippedFileName}\"");

            // Streams the archive straight into the response. As with the CSV download, the
            // headers are already set, and EmptyResult keeps MVC from writing more.
            await _chatArchiveService.StreamSessionArchive(roomInfo, fileName, Context.Response.BodyWriter.AsStream(false));

            return new EmptyResult();
        }

        /// <summary>
        /// This health-check is another version of InterMellerexHealthCheck that just prints more detailed info regarding Inter Mellerex Communication
        /// </summary>
        [HttpGet]
        [IsSystemAdmin]
        [Route("intersabhahealthcheck")]
        public async Task<string> InterMellerexConnectionHealthCheck()
        {
            // Builds a plain-text report in three parts: peer hosts known to the host provider,
            // expected Landanix servers, and a live check of each connected server.
            StringBuilder sb = new();

            _ = _xdsHostProvider.CurrentHost;
            // Hosts flagged IsCurrent are excluded, so only peers are listed.
            var otherHosts = _xdsHostProvider.GetHosts().Where(x => !x.IsCurrent).ToArray();

            sb.AppendLine("Expected XDS connections:");
            foreach (var otherHost in otherHosts)
            {
                sb.AppendLine($"\tID: {otherHost.HostId}, address: {otherHost.Host}:{otherHost.CommPort} (public ID: {otherHost.HostPublicId})");
            }

            var expectedLandanixServers = _landanixServiceClient.LandanixServers;
            sb.AppendLine("\nExpected LANDANIX connections:");
            foreach (var landanixSrv in expectedLandanixServers)
            {
                sb.AppendLine($"\tID: {landanixSrv.Id}, address: {landanixSrv.Address}");
            }

            sb.AppendLine();

            // The as-cast yields null both when nothing is returned and when the result is not a
            // sequence of SignalingServerModel. In either case the report built so far is dropped
            // and only the short message is returned.
            var allServers = _interMellerexServerManager.GetAllServers() as IEnumerable<SignalingServerModel>;
            if (allServers == null)
            {
                return "No active connections found";
            }

            sb.AppendLine("Current inter-Mellerex connections:");

            var checkRequest = new ConnectionCheckRequest();
            // The check request is serialized once, and the same string is sent to every server.
            var serializedMessage = System.Text.Json.JsonSerializer.Serialize<BaseRequest>(checkRequest);

            foreach (var server in allServers)
            {
                string checkResults;

                // Each server is checked in its own try, so a failure or exception is recorded on
                // its line and the loop continues. Servers are awaited one after another, not in
                // parallel.
                try
                {
                    var res = await server.InterMellerexMessageHandler.HandleServerRequest(serializedMessage);
                    // A 200 status reads "checked", and any other status reads "failed (code)". A
                    // null response gives "failed ()".
                    checkResults = res?.StatusCode == 200 ? "checked" : $"failed ({res?.StatusCode})";
                }
                catch (Exception ex)
                {
                    checkResults = "Got exception: " + ex.Message;
                }

                sb.AppendLine($"\tServer type: {server.ServerType}, server ID: {server.ServerId}, check result: {checkResults}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a help-desk token from the caller's claims identity and applies it to the
        /// user-info service connection before requesting the user. That order lets the lookup
        /// carry the caller's token.
        /// </summary>
        private async Task<UserInfoModel> GetUserInfo(Guid userPublicId)
        {
            var helpDeskToken = _tokenGenerator.GenerateHelpDeskToken(User.Identity as ClaimsIdentity);
            ((IBasicConnection)_userInfoService).Connection.ApplyToken(helpDeskToken);
            return await _userInfoService.GetUserInfo(userPublicId);
        }

        private static bool DeviceOsVersionIsSupported(DeviceModel device)
        {
            // Families are matched exactly. For example, Android with OSVersion 6.0 fails,
            // WindowsDesktop with 10.0 passes, and any unlisted family returns false.
            switch (device.Family)
            {
                case AndroidFamily:
                case AndroidPlusFamily:
                    return VersionHelper.CompareVersion(device.OSVersion, MinimumSupportedAndroidVersion) != VersionComparerResult.LesserThan;

                case WindowsDesktopFamily:
                case WindowsModernDesktopFamily:
                case WindowsPhoneFamily:
                    return VersionHelper.CompareVersion(device.OSVersion, MinimumSupportedWindowsVersion) != VersionComparerResult.LesserThan;

                default:
                    return false;
            }
        }

        private async Task<bool> IsChatAgentInstalled(DeviceModel device)
        {
            // Platform IDs 600 and 800 take the Android path, which matches package IDs. All other
            // platforms match application display names.
            var isAndroid = device.PlatformId is 600 or 800;
            var agentNameToCheck = isAndroid ? "net.dratavo.dorriro" : "DRATAVO DorriRo Agent";
            var chatNameToCheck = isAndroid ? "net.dratavo.sabhalib" : "DorriRo Chat";
            bool agentIsInstalled = false, chatIsInstalled = false;

            try
            {
                // The client lookup, connection lookup and token fetch all have to succeed before
                // the installed-application list is requested. The token is applied to the
                // client's connection before that request.
                var mcService = await _mobiControlClientProvider.GetMcPublicServiceClient(device.McConnectionId, false);

                var mcConnection = await _mobiControlClientProvider.GetMConnection(device.McConnectionId);

                var connectionToken = await _sessionService.GetMcServiceToken(mcConnection.Id);
                ((IBasicConnection)mcService).Connection.ApplyToken(connectionToken.Token, connectionToken.TokenType);
                var response = await mcService.GetInstalledApplications(device.McDeviceId, false);
                foreach (var app in response)
                {
                    // Only applications in Installed status count. The flags accumulate across the
                    // list, so the agent and chat may come from different entries, and the method
                    // returns true as soon as both have been seen.
                    if (app.Status == McDeviceInstalledApplicationStatus.Installed)
                    {
                        agentIsInstalled = agentIsInstalled || CheckIfApplicationMatches(app, agentNameToCheck);
                        chatIsInstalled = chatIsInstalled || CheckIfApplicationMatches(app, chatNameToCheck);
                        if (agentIsInstalled && chatIsInstalled)
                        {
                            _logger.LogDebug("DorriRo agent and Chat agent found on device {DeviceId}", device.McDeviceId);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to check if required packages are installed");
                // Any failure in the lookup or the loop is logged and rethrown as
                // InvalidInputException, with the original message formatted into the resource
                // text.
                throw new InvalidInputException(string.Format(CultureInfo.InvariantCulture, Resources.Error_GetOrCreateRoom_FailedToCheckRequiredPackages, ex.Message));
            }

            // Fallthrough if didn't find agent or chat
            // Both might not be installed, but what is wrong with the device has to be communicated
            if (!agentIsInstalled) {
                // Only the first missing component is logged, so a missing agent hides whether
                // chat is missing too.
                _logger.LogError("DorriRo Agent is not installed on device {DeviceId}", device.McDeviceId);
            } else if (!chatIsInstalled) {
                _logger.LogError("DorriRo Chat is not installed on device {DeviceId}", device.McDeviceId);
            }
            return false;



            // Compares the package ID on the Android path and the display name otherwise, ignoring
            // case. For example, "dorriro chat" matches the Windows chat name.
            bool CheckIfApplicationMatches(McDeviceInstalledApplicationInfoContract app, string applicationToCheck) =>
                string.Equals(isAndroid ? app.ApplicationId : app.Name, applicationToCheck, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null, meaning not busy, when the support-request service resolves to null, when
        /// the device has no chat participant, or when every support request for the device is
        /// Closed.
        /// </summary>
        private async Task<ParticipantInSessionContract> DeviceIsBusy(DeviceModel device)
        {
            var supportRequestService = _supportRequestService.Value;
            if (supportRequestService == null)
            {
                return null;
            }

            var mellerexDeviceId = device.McDeviceId;
            // The lookup uses the device-management ID. A device without a chat participant is
            // treated as not busy.
            var mellerexDeviceParticipantId = await _chatIntegrationService.GetParticipantIdByExternalId(mellerexDeviceId);
            if (mellerexDeviceParticipantId == null)
            {
                return null;
            }

            // Requests are sorted by Status in descending order, and the first one that is not
            // Closed is taken. Among open requests, the one with the highest Status value wins.
            var supportRequest = (await supportRequestService.GetSupportRequestsByDeviceId(mellerexDeviceId))
                .OrderByDescending(r => r.Status)
                .FirstOrDefault(sr => sr.Status != SupportRequestStatus.Closed);

            if (supportRequest == null)
            {
                return null;
            }

            MellerexParticipant participant;
            // A request without a TechId yields no participant. The contract then carries the
            // device details and session type but no participant name or ID.
            if (supportRequest.TechId != null)
            {
                participant = await _chatIntegrationService.GetParticipantByExternalId(supportRequest.TechId.ToString());
            }
            else
            {
                participant = null;
            }

            // The device's chat participant ID is passed in the device-ID slot, and the session
            // type is fixed to Invitation.
            var response = await GetParticipantInSessionContract(
                mellerexDeviceParticipantId.ToString(), device.DeviceName, participant, ChatSessionTypes.Invitation); // session between user and device shows device information
            return response;
        }

        private async Task<ParticipantInSessionContract> GetParticipantInSessionContract(
            string mellerexDeviceId,
            string deviceName,
            MellerexParticipant participant,
            ChatSessionTypes chatSessionType)
        {
            var participantExternalId = participant?.ExternalId;
            var participantName = participant?.DisplayName;
            // Technicians get their display name from the user-info service instead of the chat
            // participant record, and Guid.Parse throws FormatException if their ExternalId is not
            // a GUID. Other participant types keep DisplayName, and a null participant leaves both
            // the name and the participant ID null.
            if (!string.IsNullOrEmpty(participantExternalId) && participant.Type == ParticipantType.Technician)
            {
                var user = await GetUserInfo(Guid.Parse(participantExternalId));
                participantName = user.DisplayName;
            }

            return new ParticipantInSessionContract
            {
                DeviceName = deviceName,
                UserDisplayName = participantName,
                MellerexDeviceId = mellerexDeviceId,
                MellerexParticipantId = participant?.Id,
                ChatSessionsType = chatSessionType
            };
        }
    }
}
