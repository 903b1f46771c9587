/*
 * Routes incoming LiveViewMessage objects to their handlers. It also forwards speed tests to a
 * device's LANDANIX agent, asks a location client to locate devices, renames views, and pauses or
 * resumes sessions. Live sessions sit in m_SessionStorage: pause and resume look them up by
 * message.Connection, while speed-test replies and indoor resume look them up by session id.
 * Resuming a session refreshes its activity time, sends an OK reply with its flags, then sends the
 * session state. It then resumes indoor positioning for offline devices if the session shows them.
 * Shutdown closes the host sessions tied to the current process.
 */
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
        public async Task<bool> IsUserAllowed(ClaimsIdentity userClaims, string[] permissions) => await m_AccessControlService.IsUserAllowed(userClaims, permissions);

        /// <summary>
        /// Being async void, callers cannot await this. Any failure is logged here, and then the
        /// closing "shut down" log line is skipped.
        /// </summary>
        public async void Shutdown()
        {
            m_Logger.Info($"Service app is shutting down.");
            try
            {
                // Only sessions recorded under this process's host session id are closed, so
                // sessions held by other processes stay open.
                var hostSessionId = GetCurrentProcessSessionId();

                await m_LiveViewDataProvider.CloseHostSessions(hostSessionId);
            }
            catch (Exception ex)
            {
                m_Logger.Error($"Error while shutting down sessions.", ex);
                return;
            }

            m_Logger.Info("Service app has been shut down.");
        }

        /// <summary>
        /// The inner task returned is always already completed, so all real work happens before
        /// this method's own task finishes.
        /// </summary>
        private async Task<Task> RunSpeedTest(LiveViewMessage message)
        {
            // Requests are forwarded to the device's LANDANIX agent. "resp" messages carry results back
            // to the socket of the matching session, and are dropped when no session matches.
            if (message.Mode == "req")
            {
                var landanixService = await GetLandanixServiceForDevice(message.DeviceId);

                if (landanixService.IsNull())
                {
                    m_Logger.Error($"{message.Connection}: LANDANIX not found");
                    // The caller still gets an OK reply, and the missing LANDANIX shows only in the
                    // m_Logger.
                    message.SendOkResponse();
                    return Task.CompletedTask;
                }

                // A failed validation is reported inside the message body, and the reply still
                // goes out as OK rather than as an error.
                if (!SpeedTestValidator.Validate(message, out var validationError))
                {
                    SpeedTestValidator.AttachSpeedTestError(message, validationError);
                    message.SendOkResponse();
                    return Task.CompletedTask;
                }

                // The request is handed to the agent as JSON and gets no reply from here. Any
                // result comes back later as a "resp" message.
                landanixService.Process(message.ToJson());
            }
            else if (message.Mode == "resp" && m_SessionStorage.TryGetValue(message.SessionId, out var session))
            {
                session.WebSocket.Send(message);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// This is async void, so errors from the lookup or the resume are only logged. An unknown
        /// sessionId does nothing.
        /// </summary>
        public async void ResumeIndoorSession(int sessionId)
        {
            try
            {
                if (m_SessionStorage.TryGetValue(sessionId, out var session))
                {
                    await ResumeIndoorPositionSession(session);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error($"Error while resuming indoor sessions.", ex);
            }
        }

        private async Task SessionPause(LiveViewMessage message)
        {
            m_Logger.Info($"{message.Connection}: LiveView service Pause()");

            // LastActivity is refreshed only when this connection has a stored session; otherwise
            // session stays null for the save step below.
            if (m_SessionStorage.TryGetValue(message.Connection, out var session))
            {
                session.LastActivity = DateTime.Now;
            }
            message.State = "paused";
            PrepareMessage(message, true);

            await HandleSavePauseState(session);
        }

        /// <summary>
        /// Message types with no route in m_Routes fall through to _liveViewMessageHandler without
        /// the permission check below.
        /// </summary>
        public async Task Process(LiveViewMessage message)
        {
            if (m_Routes.TryGetValue(message.Type, out var handler))
            {
                try
                {
                    // Only message types listed in m_LandanixServices need the
                    // ManageSharedTopicAccess permission. All other types with a registered
                    // handler run without a permission check here.
                    var isHandlerAuthorized = !m_LandanixServices.Contains(message.Type) ||
                                              await m_AccessControlService.IsUserAllowed(message.GetUserClaimIdentity(), new[] { "ManageSharedTopicAccess" });

                    if (!isHandlerAuthorized)
                    {
                        message.SendUnauthorizedResponse();
                        return;
                    }
                    await handler(message);
                }
                catch (Exception e)
                {
                    m_Logger.Error($"LiveView: Error processing message {message.Type} on connection {message.Connection}");
                    m_Logger.Error(e);

                    // Errors from the permission check or the handler are logged for every
                    // message. The exception text goes back to the client only for request
                    // messages that have a connection.
                    if (message.Connection is not null && message.Mode == "req")
                    {
                        message.SendResponse(e.Message);
                    }
                }
            }
            else
            {
                await _liveViewMessageHandler.Process(message);
            }
        }

        /// <summary>
        /// The argument checks throw before any mode test, so even "resp" messages without MCId or
        /// DeviceIds fail. Process catches the exception and returns its text for request messages.
        /// </summary>
        private async Task<Task> LocateDevices(LiveViewMessage message)
        {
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

                // MCId was checked above, so GetValueOrDefault here yields the given id and never
                // the default.
                IMobiControlLocationClient locator = await m_LocationClientFactory.CreateSystemClient(message.MCId.GetValueOrDefault());

                // Locate is given the session id along with the device ids, and this method sends
                // no reply of its own.
                await locator.Locate(deviceIds, message.SessionId);
            }

            return Task.CompletedTask;
        }

        private async Task RenameView(LiveViewMessage message)
        {
            // Renaming needs access to the Topic resource for the caller's claims. A denied caller
            // gets an unauthorized reply and nothing changes.
            var hasAccess = await IsResourceAccessAllowed(ResourceType.Topic, message.GetUserClaimIdentity(), message);

            if (hasAccess)
            {
                m_Logger.Info($"{message.Connection}: LiveView service RenameView({message.ViewId}, {message.ViewName})");
                await m_LiveViewDataProvider.RenameView(message.ViewId, message.ViewName, message.IsSession);
                
                // The OK reply is sent only after the rename has completed, so a failed rename
                // reaches Process's error path instead.
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        private async Task SessionResume(LiveViewMessage message)
        {
            m_Logger.Info($"{message.Connection}: LiveView service Resume()");
            
            if (m_SessionStorage.TryGetValue(message.Connection, out var session))
            {
                session.LastActivity = DateTime.Now;
            }

            message.State = "live";

            // The session's flags are attached to the message before the OK reply is sent.
            var sessionFlags = await m_LiveViewDataProvider.GetSessionFlags(message.SessionId);
            message.FlagInfo = sessionFlags;
            
            message.SendOkResponse();

            SendSessionState(message);

            // Indoor positions resume only after the client has been told the session is live. A
            // null session (unknown connection) is ignored inside the call.
            await ResumeIndoorPositionSession(session);
        }

        private async Task ResumeIndoorPositionSession(LiveViewSession liveViewSession)
        {
            // A null session gives null, which is not true, so it returns here just like a session
            // with ShowOfflineDevices false.
            if (liveViewSession?.ShowOfflineDevices != true)
            {
                return;
            }

            var offlineDeviceIds = await m_LiveViewDataProvider.GetOfflineDeviceIds(liveViewSession.SessionId);

            // The coordinator returns the ids it actually resumed, and only those are reported to
            // the session's socket.
            var resumedDeviceIds = await LiveViewClientPositionCoordinator.ResumeSession(liveViewSession.SessionId, offlineDeviceIds);

            SendResumedDevices(liveViewSession.WebSocket, resumedDeviceIds);
        }
    }
}
