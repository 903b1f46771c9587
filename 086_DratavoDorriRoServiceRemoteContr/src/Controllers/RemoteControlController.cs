/*
 * Serves the remote-control REST endpoints for a hosted ASP.NET Core service. The endpoints cover
 * a sign-in exchange that ends in a redirect, a websocket upgrade handed to the remote-control
 * server, read and update pairs for four configuration sections, host and session listings, and
 * the creation of a signed attachment download. Every endpoint uses services injected into the
 * constructor and kept in properties. Each update action checks its body in a fixed order and
 * throws on the first failing rule; only input that passes every check reaches the configuration
 * provider. CreateDownload adds claims to the caller's identity and applies a fresh token to the
 * activity connection before the attachment connection, so each service call runs with a token
 * built from the claims added so far.
 */
#region

using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Account.RestApi.Services;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.RemoteControl;
using Dratavo.DorriRo.Service.RemoteControl.Providers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using RemoteControlSessionModel = Dratavo.DorriRo.Service.Contracts.RemoteControl.RemoteControlSessionModel;
using RC_Properties = Dratavo.DorriRo.Service.RemoteControl.RestApi.Properties.Resources;

#endregion


namespace Dratavo.DorriRo.Service.RemoteControl.RestApi.Controllers
{
    /// <summary>
    /// Remote Control RESTful API using controller class.
    /// </summary>
    [Authorize]
    [Route("")]
    public class RemoteControlController : BasicController, IRemoteControlService
    {
        #region Fields

        /// <summary>
        /// One static logger is shared by every controller instance; the trace calls on it bracket
        /// the work in each action.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(RemoteControlController));
        /// <summary>
        /// Used only by AssumeRoleLogin to turn the signed query into a signed-in user.
        /// </summary>
        private readonly ILoginService _loginService;

        #endregion

        #region Properties and Indexers

        private IConfigurationProvider ConfigurationProvider { get; set; }
        private IRemoteControlServerService RemoteControlServer { get; set; }
        private IRemoteControlSessionProvider RemoteControlSessionProvider { get; set; }
        private ITokenGenerator TokenGenerator { get; set; }
        private IAttachmentActivityService AttachmentActivitySvc { get; set; }
        private IActivityService ActivitySvc { get; set; }
        /// <summary>
        /// Resolved on the first read of Value in CreateDownload and reused afterwards; a null
        /// result means there is no standalone remote-control activity to check attachments
        /// against.
        /// </summary>
        private Lazy<int?> StandaloneRcActivityId { get; set; }

        #endregion

        #region Constructors

        // All parameters are filled by Dependency Injection
        /// <summary>
        /// Initializes the <see cref="RemoteControlController"/> class.
        /// </summary>
        /// <param name="configurationProvider">The configuration provider.</param>
        /// <param name="remoteControlServer">The remote control server.</param>
        /// <param name="remoteControlSessionProvider">The remote control session provider.</param>
        /// <param name="standaloneRcActivityId">The standalone remote control activity id getter.</param>
        /// <param name="tokenGenerator">The token generator.</param>
        /// <param name="activitySvc">The activity service.</param>
        /// <param name="attachmentActivitySvc">The attachment activity service.</param>
        /// <param name="loginService">The login service.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="activitySvc"/> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="attachmentActivitySvc"/> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="loginService"/> is null.</exception>
        public RemoteControlController(IConfigurationProvider configurationProvider,
            IRemoteControlServerService remoteControlServer, IRemoteControlSessionProvider remoteControlSessionProvider,
            Lazy<int?> standaloneRcActivityId, ITokenGenerator tokenGenerator, IActivityService activitySvc,
            IAttachmentActivityService attachmentActivitySvc, ILoginService loginService)
        {
            // Only activitySvc, attachmentActivitySvc and loginService are null-checked; the other
            // dependencies are stored as given, so a null one only shows up when an endpoint that
            // uses it runs.
            Log.TraceBegin();
            RemoteControlServer = remoteControlServer;
            ConfigurationProvider = configurationProvider;
            RemoteControlSessionProvider = remoteControlSessionProvider;
            StandaloneRcActivityId = standaloneRcActivityId;
            TokenGenerator = tokenGenerator;
            ActivitySvc = activitySvc ?? throw new ArgumentNullException(nameof(activitySvc));
            AttachmentActivitySvc = attachmentActivitySvc ??
                                    throw new ArgumentNullException(nameof(attachmentActivitySvc));
            _loginService = loginService ?? throw new ArgumentNullException(nameof(loginService));
            Log.TraceEnd();
        }

        #endregion

        /// <summary>
        /// Lets callers reach this action without being signed in, overriding the class-level
        /// Authorize; the sign-in itself happens inside the action through the login service.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public async Task<IActionResult> AssumeRoleLogin()
        {
            // Read before sign-in. If the query has several deviceId values, StringValues.ToString
            // joins them with commas, and the escaping below turns each comma into %2C.
            StringValues deviceId = Context.Request.Query["deviceId"];
            await _loginService.SignInWithSignedUriExchange(Context);

            // Escaping makes the id safe as both a path segment and a query value, e.g. "ab c/1"
            // becomes "ab%20c%2F1".
            string encodedDeviceId = Uri.EscapeDataString(deviceId.ToString());
            return Redirect($"{Request.RequestUri.GetLeftPart(UriPartial.Authority)}/sotixsight/rc/{encodedDeviceId}?xdmt={encodedDeviceId}");
        }

        /// <summary>
        /// Initializes the websocket connection.
        /// </summary>
        /// <param name="mcConnectionId">The mobicontrol connection identifier.</param>
        /// <returns></returns>
        [Route("wss/{mcConnectionId}")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task InitializeWebsocketConnection(int mcConnectionId)
        {
            Log.TraceBegin();
            // Only genuine websocket upgrade requests are accepted; plain HTTP calls to this route
            // fall through to the 400 below.
            if (Context.WebSockets.IsWebSocketRequest)
            {
                // The server must agree to the "mobicontrol-rc-v1" subprotocol. The using block
                // disposes the socket as soon as the awaited server call returns, so the session
                // lasts only as long as that call.
                using (WebSocket socket = await Context.WebSockets.AcceptWebSocketAsync("mobicontrol-rc-v1"))
                {
                    // The authenticated User is passed along with the connection id so the server
                    // can tie the socket to the caller.
                    await RemoteControlServer.InitializeWebSocketConnection(mcConnectionId, socket, User);
                }
            }
            else
            {
                // Sets the status code and writes no body.
                Context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
            }
            Log.TraceEnd();
        }

        #region Configuration

        /// <summary>
        /// Gets the screen capture configuration.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("config/screencapture")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<ScreenCaptureConfig> GetScreenCaptureConfig()
        {
            Log.TraceBegin();
            // The read is synchronous; Task.FromResult only adapts it to the Task-returning
            // service interface.
            var result = ConfigurationProvider.ReadConfiguration<ScreenCaptureConfig>();
            Log.TraceEnd();
            return Task.FromResult(result);
        }

        /// <summary>
        /// Updates the screen capture configuration.
        /// </summary>
        /// <param name="screenCaptureConfig">The screen capture configuration.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">The screenCaptureConfig is null</exception>
        /// <exception cref="HttpResponseException">Screen image quality must be between 10 and 100.</exception>
        /// <exception cref="HttpResponseException">Unrecognized image format.</exception>
        /// <exception cref="HttpResponseException">Bit depth must either be 24 or 32.</exception>
        [HttpPut]
        [Route("config/screencapture")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<ScreenCaptureConfig> UpdateScreenCaptureConfig([FromBody] ScreenCaptureConfig screenCaptureConfig)
        {
            Log.TraceBegin();
            if (screenCaptureConfig == null)
            {
                throw new ArgumentNullException(nameof(screenCaptureConfig));
            }

            string imageFormat = screenCaptureConfig.ImageFormat;
            // Case-insensitive allow-list, so "jpeg" or "Png" pass and "TIFF" fails. A null format
            // matches none of the values and is rejected with 400.
            if (!(string.Equals(imageFormat, "PNG", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(imageFormat, "JPG", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(imageFormat, "JPEG", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(imageFormat, "GIF", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(imageFormat, "BMP", StringComparison.OrdinalIgnoreCase)))
            {
                throw new HttpResponseException(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new StringContent(RC_Properties.Error_UnrecognizedImageFormat)
                });
            }

            // The quality must be present and lie in the inclusive range 10 to 100, so 10 and 100
            // pass while 9, 101 or a missing value get 400.
            if (!(screenCaptureConfig.ImageQuality.HasValue &&
                  screenCaptureConfig.ImageQuality.Value >= 10 && screenCaptureConfig.ImageQuality.Value <= 100))
            {
                throw new HttpResponseException(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new StringContent(RC_Properties.Error_InvalidImageQuality)
                });
            }

            // The only accepted depths are exactly 24 or 32; 16 or a missing value gets 400.
            if (!(screenCaptureConfig.BitDepth.HasValue &&
                  (screenCaptureConfig.BitDepth.Value == 24 || screenCaptureConfig.BitDepth.Value == 32)))
            {
                throw new HttpResponseException(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new StringContent(RC_Properties.Error_InvalidBitDepth)
                });
            }

            // Runs only after all three checks pass, and returns whatever the provider gives back
            // after the update.
            var result = ConfigurationProvider.UpdateConfiguration<ScreenCaptureConfig>(screenCaptureConfig);
            Log.TraceEnd();
            return Task.FromResult(result);
        }

        /// <summary>
        /// Gets the video recording configuration.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("config/videorecording")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<VideoRecordingUserConfig> GetVideoRecordingConfig()
        {
            Log.TraceBegin();
            // Same read pattern as the screen capture getter, for the video recording section.
            var result = ConfigurationProvider.ReadConfiguration<VideoRecordingUserConfig>();
            Log.TraceEnd();
            return Task.FromResult(result);
        }

        /// <summary>
        /// Gets all Hosts.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("hosts")]
        [IsSystemAdmin]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<IEnumerable<string>> GetAllHosts()
        {
            Log.TraceBegin();
            // Guarded by IsSystemAdmin as well as the shared policy; the list comes straight from
            // the remote-control server service.
            var result = RemoteControlServer.GetAllHostAddresses();
            Log.TraceEnd();
            return Task.FromResult(result);
        }

        /// <summary>
        /// Updates the video recording configuration.
        /// </summary>
        /// <param name="videoRecordingConfig">The video recording configuration.</param>
        /// <returns></returns>
        /// <exception cref="HttpResponseException">If the VideoRecording <paramref name="videoRecordingConfig"/> is null.</exception>
        /// <exception cref="ArgumentNullException">The videoRecordingConfig is null.</exception>
        [Route("config/videorecording")]
        [HttpPut]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<VideoRecordingUserConfig> UpdateVideoRecordingConfig(
            [FromBody] VideoRecordingUserConfig videoRecordingConfig)
        {
            Log.TraceBegin();
            if (videoRecordingConfig == null)
            {
                throw new ArgumentNullException(nameof(videoRecordingConfig));
            }

            // All three flags must be set, but their true or false values are not checked. For
            // example, RecordMouseClicks left null gives 400 even when the other two are present.
            if (!(videoRecordingConfig.RecordMouseMovement.HasValue &&
                  videoRecordingConfig.RecordMouseClicks.HasValue && videoRecordingConfig.IncludeDeviceSkin.HasValue))
            {
                throw new HttpResponseException(new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new StringContent(RC_Properties.Error_NullVideoRecordingSetting)
                });
            }

            // Reached only when all three flags have values.
            var result = ConfigurationProvider.UpdateConfiguration(videoRecordingConfig);
            Log.TraceEnd();
            return Task.FromResult(result);
        }

        /// <summary>
        /// Gets the device log configuration.
        /// </summary>
        /// <returns></returns>
        [Route("config/devicelogSettings")]
        [HttpGet]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<DeviceLogConfig> GetDeviceLogConfig()
        {
            Log.TraceBegin();
            var result = ConfigurationProvider.ReadConfiguration<DeviceLogConfig>();
            Log.TraceEnd();
            return Task.FromResult(result);
        }

        /// <summary>
        /// Updates the device log configuration.
        /// </summary>
        /// <param name="deviceLogConfig">The device log configuration.</param>
        /// <returns></returns>
        [Route("config/devicelogSettings")]
        [HttpPut]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<DeviceLogConfig> UpdateDeviceLogConfig(DeviceLogConfig deviceLogConfig)
        {
            Log.TraceBegin();
            // Only the null check applies here; the fields of the device log section are stored as
            // received.
            if (deviceLogConfig == null)
            {
                throw new ArgumentNullException(nameof(deviceLogConfig));
            }

            var result = ConfigurationProvider.UpdateConfiguration(deviceLogConfig);
            Log.TraceEnd();
            return Task.FromResult(result);
        }

        /// <summary>
        /// Gets the screen settings configuration.
        /// </summary>
        /// <returns></returns>
        [Route("config/screenSettings")]
        [HttpGet]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<ScreenSettingsConfig> GetScreenSettingsConfig()
        {
            Log.TraceBegin();
            var result = ConfigurationProvider.ReadConfiguration<ScreenSettingsConfig>();
            Log.TraceEnd();
            return Task.FromResult(result);
        }

        /// <summary>
        /// Updates the screen settings configuration.
        /// </summary>
        /// <param name="screenSettingsConfig">The screen settings configuration.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">The screenSettingsConfig is null</exception>
        /// <exception cref="FormatException">Color quality value is not one of '2bpp', '4bpp', '8bpp', '16bpp', or '32bpp'.</exception>
        [Route("config/screenSettings")]
        [HttpPut]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public Task<ScreenSettingsConfig> UpdateScreenSettingsConfig(
            [FromBody] ScreenSettingsConfig screenSettingsConfig)
        {
            Log.TraceBegin();
            if (screenSettingsConfig == null)
            {
                throw new ArgumentNullException(nameof(screenSettingsConfig));
            }

            string colourQuality = screenSettingsConfig.ColourQuality;
            // Case-insensitive allow-list, so "16BPP" passes and "24bpp" or null fails.
            if (!(string.Equals(colourQuality, "2bpp", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(colourQuality, "4bpp", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(colourQuality, "8bpp", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(colourQuality, "16bpp", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(colourQuality, "32bpp", StringComparison.OrdinalIgnoreCase)))
            {
                // Here a bad value throws FormatException, where the screen capture checks throw
                // HttpResponseException with a 400 message.
                throw new FormatException(RC_Properties.Error_UnrecognizedColourQuality);
            }

            var result = ConfigurationProvider.UpdateConfiguration<ScreenSettingsConfig>(screenSettingsConfig);
            Log.TraceEnd();
            return Task.FromResult(result);
        }

        #endregion

        #region Remote Control session
        /// <summary>
        /// Gets all device informations.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("rcsessions")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        [IsSystemAdmin]
        [ExcludeFromCodeCoverage]
        public Task<IEnumerable<RemoteControlSessionModel>> GetAllRemoteControlSessions()
        {
            Log.TraceBegin();
            // Guarded by IsSystemAdmin in addition to the shared policy; the provider supplies the
            // current sessions.
            var result = RemoteControlSessionProvider.GetRCSessions();
            Log.TraceEnd();
            return Task.FromResult(result);
        }
        #endregion

        #region Attachment Download

        /// <summary>
        /// Generates a signed attachment that can be used to create a download link, regardless of whether a user is logged in.
        /// </summary>
        /// <param name="createDownloadModel">The model used to authorise and generate the download.</param>
        /// <returns>A signed attachment identifier that can be used to create a download link.</returns>
        /// <exception cref="ArgumentNullException">The argument wasn't populated.</exception>
        /// <exception cref="NotFoundException">The RC activity or attachment activity weren't found.</exception>
        /// <exception cref="SecurityException">The user identity wasn't valid, or the user wasn't the creator.</exception>
        [HttpPost]
        [Route("rcsessions/createDownload")]
        [Authorize(Policy = "DefaultOrAssumeRcRole")]
        public async Task<string> CreateDownload([FromBody] CreateDownload createDownloadModel)
        {
            Log.TraceBegin();
            // The claim checks below need a ClaimsIdentity; any other identity type is refused at
            // once.
            var id = User.Identity as ClaimsIdentity;
            if (id == null)
            {
                throw new SecurityException();
            }
            if (createDownloadModel == null)
            {
                throw new ArgumentNullException(nameof(createDownloadModel));
            }
            // The claim is added to the request's own identity, so it stays on User for the rest
            // of this request and goes into the token generated next.
            id.AddClaim(new Claim("Service", "Activity"));
            var token = TokenGenerator.GenerateHelpDeskToken(id);
            // Must come before the activity lookup so that call is made with the caller's token.
            ActivitySvc.Connection.ApplyToken(token);

            // Get the data for the ongoing RC activity we have cached. We need to confirm it's an active RC activity
            var rcActivityId = StandaloneRcActivityId.Value;
            // Without a standalone remote-control activity there is nothing to check the
            // attachment against, so the request is treated as not found.
            if (!rcActivityId.HasValue)
            {
                throw new NotFoundException();
            }

            // Looking the attachment up as a child of the remote-control activity confirms it
            // belongs to that activity; an attachment id from another activity comes back null and
            // ends in NotFound.
            var rcActivityModel = await ActivitySvc.GetChildActivity(rcActivityId.Value, createDownloadModel.AttachmentActivityId);
            // The type check is an exact, case-sensitive comparison with "attachment".
            if (rcActivityModel == null || rcActivityModel.ActivityType != "attachment")
            {
                throw new NotFoundException();
            }

            // The caller's UserId claim must equal the creator's public id in string form; a
            // different user or a missing claim gives SecurityException.
            if (id?.HasClaim("UserId", rcActivityModel.CreationUserPublicId.ToString()) != true)
            {
                throw new SecurityException();
            }

            // Only the attachment activity id and the file name from the request are passed to the
            // download call.
            var data = new AttachmentActivityModel
            {
                ActivityId = createDownloadModel.AttachmentActivityId,
                FileName = createDownloadModel.Filename,
            };

            // The identity now holds both Service=Activity and Service=Attachment claims, and the
            // second token is built from both.
            id?.AddClaim(new Claim("Service", "Attachment"));

            token = TokenGenerator.GenerateHelpDeskToken(id);
            // Applied just before the attachment call so it authenticates with the token that
            // carries the Attachment claim.
            AttachmentActivitySvc.Connection.ApplyToken(token);

            string attachmentId = await AttachmentActivitySvc.CreateDownload(createDownloadModel.AttachmentActivityId, data, true, null, false);
            Log.TraceEnd();
            // The returned identifier is what the caller turns into a download link.
            return attachmentId;
        }

        #endregion
    }
}
