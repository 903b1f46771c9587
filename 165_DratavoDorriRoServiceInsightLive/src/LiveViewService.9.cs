using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using log4net;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Validators;
using Dratavo.Comm;
using Landanix.Contracts;
using IProtocolHandler = Dratavo.Comm.IProtocolHandler;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <summary>
    /// Implementation class for ILiveViewService.
    /// </summary>
    internal sealed partial class LiveViewService : IProtocolHandler, ILiveViewService, ILiveViewXdsService, ILiveViewIndoorService
    {
        public async Task<bool> IsUserAllowed(ClaimsIdentity userClaims, string[] permissions) => await _securityService.IsUserAllowed(userClaims, permissions);

        /// <summary>
        /// The method is async void, so the caller gets no task to observe. Every exception must
        /// therefore be caught here.
        /// </summary>
        public async void Shutdown()
        {
            _logger.Info($"Service app is shutting down.");
            try
            {
                var hostSessionId = GetCurrentProcessSessionId();

                await _liveViewSessionMongoHandlerClient.CloseHostSessions(hostSessionId);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error while shutting down sessions.", ex);
                // Returning here means the completion message is logged only when host sessions
                // closed without error.
                return;
            }

            _logger.Info("Service app has been shut down.");
        }

        private async Task<Task> RunSpeedTest(LiveViewMessage message)
        {
            // Requests are forwarded to the device's LANDANIX agent. "resp" messages carry results back
            // to the socket of the matching session, and are dropped when no session matches.
            if (message.Mode == "req")
            {
                var landanixService = await GetLandanixServiceForDevice(message.DeviceId);

                if (landanixService.IsNull())
                {
                    _logger.Error($"{message.Connection}: LANDANIX not found");
                    // The caller still gets an OK reply, and the missing LANDANIX shows only in the
                    // log.
                    message.SendOkResponse();
                    return Task.CompletedTask;
                }

                if (!SpeedTestValidator.Validate(message, out var validationError))
                {
                    // Validation errors travel inside the message under an OK reply, not as an
                    // error response.
                    SpeedTestValidator.AttachSpeedTestError(message, validationError);
                    message.SendOkResponse();
                    return Task.CompletedTask;
                }

                landanixService.Process(message.ToJson());
            }
            else if (message.Mode == "resp" && _sessions.TryGetValue(message.SessionId, out var session))
            {
                session.WebSocket.Send(message);
            }

            return Task.CompletedTask;
        }

        public async void ResumeIndoorSession(int sessionId)
        {
            try
            {
                // A session ID with no live session is ignored without logging.
                if (_sessions.TryGetValue(sessionId, out var session))
                {
                    await ResumeIndoorPositionSession(session);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Error while resuming indoor sessions.", ex);
            }
        }

        private async Task SessionPause(LiveViewMessage message)
        {
            _logger.Info($"{message.Connection}: LiveView service Pause()");

            if (_sessions.TryGetValue(message.Connection, out var session))
            {
                session.LastActivity = DateTime.Now;
            }
            message.State = "paused";
            PrepareMessage(message, true);

            await HandleSavePauseState(session);
        }

        public async Task Process(LiveViewMessage message)
        {
            if (_messageHandlers.TryGetValue(message.Type, out var handler))
            {
                try
                {
                    // Only message types listed in _authenticatedMessageTypes need the
                    // ManageSharedTopicAccess permission. All other types with a registered
                    // handler run without a permission check here.
                    var isHandlerAuthorized = !_authenticatedMessageTypes.Contains(message.Type) ||
                                              await _securityService.IsUserAllowed(message.GetUserClaimIdentity(), new[] { "ManageSharedTopicAccess" });

                    if (!isHandlerAuthorized)
                    {
                        message.SendUnauthorizedResponse();
                        return;
                    }
                    await handler(message);
                }
                catch (Exception e)
                {
                    _logger.Error($"LiveView: Error processing message {message.Type} on connection {message.Connection}");
                    _logger.Error(e);

                    // An error reply goes back only for requests on a known connection. Other
                    // failures are only logged.
                    if (message.Connection is not null && message.Mode == "req")
                    {
                        message.SendResponse(e.Message);
                    }
                }
            }
            else
            {
                // Types with no registered handler are passed unchanged to the data provider, with
                // no permission check at this level.
                await _dataProvider.Process(message);
            }
        }

        private async Task<Task> LocateDevices(LiveViewMessage message)
        {
            // These checks run before the mode test, so a response message missing MCId or
            // DeviceIds also throws. Process turns the exception into an error reply when the
            // message is a request.
            if (!message.MCId.HasValue)
            {
                throw new ArgumentException("Invalid query - McConnectionId not specified!");
            }

            if (message.DeviceIds == null)
            {
                throw new ArgumentException("Invalid query - DeviceIds not specified!");
            }

            if (message.Mode == "req")
            {
                var deviceIds = message.DeviceIds ?? Array.Empty<string>();

                IMobiControlLocationClient locator = await mcLocClientFactory.CreateSystemClient(message.MCId.GetValueOrDefault());

                await locator.Locate(deviceIds, message.SessionId);
            }

            return Task.CompletedTask;
        }

        private async Task RenameView(LiveViewMessage message)
        {
            var hasAccess = await IsResourceAccessAllowed(ResourceType.Topic, message.GetUserClaimIdentity(), message);

            if (hasAccess)
            {
                _logger.Info($"{message.Connection}: LiveView service RenameView({message.ViewId}, {message.ViewName})");
                await _liveViewSessionMongoHandlerClient.RenameView(message.ViewId, message.ViewName, message.IsSession);
                
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        private async Task SessionResume(LiveViewMessage message)
        {
            _logger.Info($"{message.Connection}: LiveView service Resume()");
            
            if (_sessions.TryGetValue(message.Connection, out var session))
            {
                session.LastActivity = DateTime.Now;
            }

            message.State = "live";

            // Flags are loaded before the OK reply so that the reply carries them. The session
            // state is sent after the reply, and offline devices are resumed last.
            var sessionFlags = await _liveViewSessionMongoHandlerClient.GetSessionFlags(message.SessionId);
            message.FlagInfo = sessionFlags;
            
            message.SendOkResponse();

            SendSessionState(message);

            await ResumeIndoorPositionSession(session);
        }

        private async Task ResumeIndoorPositionSession(LiveViewSession liveViewSession)
        {
            // A null session also returns here, because null does not compare equal to true.
            if (liveViewSession?.ShowOfflineDevices != true)
            {
                return;
            }

            var offlineDeviceIds = await _liveViewSessionMongoHandlerClient.GetOfflineDeviceIds(liveViewSession.SessionId);

            // Only the IDs that the location service reports as resumed are sent to the socket.
            // This can be fewer than the stored offline IDs.
            var resumedDeviceIds = await _liveViewLocationService.ResumeSession(liveViewSession.SessionId, offlineDeviceIds);

            SendResumedDevices(liveViewSession.WebSocket, resumedDeviceIds);
        }
    }
}
