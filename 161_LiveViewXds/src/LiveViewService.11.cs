/*
 * Dispatches incoming LiveView messages to registered handlers and implements several of them:
 * permission checks, device location, relaying live-view traffic to a per-device client, renaming
 * views, and resuming or pausing sessions. ProcessAsync looks up a handler by message type,
 * requires an extra permission for monitor-update types, and passes unknown types to the routers.
 * Handlers answer through the message itself with an OK, unauthorized or error reply. They share
 * the _sessions map, the session store and the topic queues with the rest of the partial class. On
 * resume, sessions that show offline devices get their offline devices' topic updates sent back
 * over the WebSocket.
 */
#nullable enable
#pragma warning disable CS8602

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using MobiControl;
using MobiControl.Implementation;
using Dratavo.HelpDesk.Framework.Security.AccessControl;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Dratavo.ValraNix.Framework.Configuration;
using Dratavo.ValraNix.Framework.Core;
using Dratavo.ValraNix.Framework.SelfHost;
using Dratavo.ValraNix.Service.Contracts.Model;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.Framework.Session;
using Landanix.Contracts;
using LiveView.Xds.Contracts;
using LiveView.Xds.Extensions;
using LiveView.Xds.Models;
using Dratavo.ValraNix.Framework.Client;
using Dratavo.ValraNix.Framework.Contracts;
using Dratavo.MobiControl.Contracts.PublicApi.Contracts.Model;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.LocationService.Framework.Contracts.RestServices;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SessionService.TopicQueue;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SessionService.Models.Notification;
using Unity;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using LiveView.Xds.Model;
using LiveView.Xds.Models.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.Comm;
using Dratavo.MobiControl.DataTypes.Addresses;

namespace LiveView.Xds
{
    internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        /// <summary>
        /// Resource type used by the per-resource permission check when a view is renamed.
        /// </summary>
        private const ResourceType ViewResourceType = (ResourceType)9;

        /// <summary>
        /// Passes the claims and permission names to the access-control component and returns its
        /// answer unchanged.
        /// </summary>
        public async Task<bool> UserClaimsAllowedAsync(ClaimsIdentity userClaims, params string[] permissions)
        {
            return await _ac.IsUserAllowed(userClaims, permissions);
        }
        
        public async Task ProcessAsync(LiveViewMessage message)
        {
            if (_messageHandlers.TryGetValue(message.Type, out var handler))
            {
                try
                {
                    // Message types in the monitor-updates filter also need
                    // ManageSharedTopicAccess in the header claims. On refusal an unauthorized
                    // reply is sent and the handler never runs.
                    if (_monitorUpdatesFilter.Contains(message.Type))
                    {
                        var allowed = await _ac.IsUserAllowed(GetClaimsFromHeader(message), new[] { "ManageSharedTopicAccess" });

                        if (!allowed)
                        {
                            message.SendUnauthorizedResponse();
                            return;
                        }
                    }

                    await handler(message);
                }
                catch (Exception e)
                {
                    // Failures are logged. Only request-mode messages that have a connection get
                    // the exception text back, so a failing response or notification sends nothing
                    // to the sender.
                    _logger.Error($"LiveView: Error processing message {message.Type} on connection {message.Connection}");
                    _logger.Error(e);
                    
                    if (message.Connection is not null && message.Mode == "req")
                        message.SendResponse(e.Message);
                }
            }
            else
            {
                // Types with no registered handler go to the routers instead.
                await _routers.Process(message);
            }
        }

    #region Message Handlers
        
        /// <summary>
        /// A missing MCId or DeviceIds throws ArgumentException, which ProcessAsync catches so a
        /// requester receives the message text.
        /// </summary>
        private async Task<Task> HandleLocateDevicesMessageAsync(LiveViewMessage message)
        {
            if (message.MCId is null) throw new ArgumentException("Invalid query - McConnectionId not specified!");
            if (message.DeviceIds is null) throw new ArgumentException("Invalid query - DeviceIds not specified!");

            if (message.Mode == "req")
            {
                var deviceIDs = message.DeviceIds ?? Array.Empty<string>();
                // A system client is created for the connection id and asked to locate the
                // devices, tagged with the session id. This handler sends no reply itself.
                var client = await _mcfLocation.CreateSystemClient(message.MCId.GetValueOrDefault());
                await client.Locate(deviceIDs, message.SessionId);
            }

            // The outer task carries the work; the inner task it yields is already complete.
            return Task.CompletedTask;
        }
        
        #endregion

        #region Requests
        
        private async Task HandleRenameViewMessageAsync(LiveViewMessage message)
        {
            // Permission is checked against the view resource type using the header claims and the
            // message itself.
            var allowed = await IsUserAllowedForResourceAsync(
                ViewResourceType,
                GetClaimsFromHeader(message),
                message);

            if (allowed)
            {
                _logger.Info($"{message.Connection}: LiveView service RenameView({message.ViewId}, {message.ViewName})");
                // IsSession is passed through so the session store knows which kind of view to
                // rename before the OK reply.
                await _session.RenameView(message.ViewId, message.ViewName, message.IsSession);
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }
        
        /// <summary>
        /// Requests are serialized to JSON and handed to the client for the message's device.
        /// Responses are written to the WebSocket of the session whose key matches SessionId.
        /// </summary>
        private async Task<Task> HandleLiveViewMessageAsync(LiveViewMessage message)
        {
            if (message.Mode == "req")
            {
                var landanix = await CreateLandanix(message.DeviceId);
                
                // When no client exists, the error is logged but the requester still receives an
                // OK reply.
                if (landanix.IsNull())
                {
                    _logger.Error($"{message.Connection}: LANDANIX not found");
                    message.SendOkResponse();
                    return Task.CompletedTask;
                }
                
                var msg = message.ToJson();
                landanix.Process(msg);
            }
            //Check if this message is a response to an earlier request from XDS
            else if (message.Mode == "resp" && _sessions.TryGetValue(message.SessionId, out var session))
                session.WebSocket.Send(message);

            return Task.CompletedTask;
        }
        
        #endregion

    #region Resume/Pause/Stop LiveView

        private async Task HandleResumeLiveViewMessageAsync(LiveViewMessage message)
        {
            _logger.Info($"{message.Connection}: LiveView service Resume()");
            // Looks up the session by connection; if one is found, its last-activity time is
            // refreshed.
            if(_sessions.TryGetValue(message.Connection, out var sessionInfo))
                sessionInfo.LastActivity = DateTime.Now;
            message.State = "live";
            
            // The session flags for SessionId are attached to the OK reply.
            var flags = await _session.GetSessionFlags(message.SessionId, 0);

            message.FlagInfo = flags;
            message.SendOkResponse();
            // The reply and broadcast go out before the session replay, so clients see the live
            // state before any offline-device updates arrive.
            SendMessagesToAllAppsForLog(message);
            if (sessionInfo is not null)
                await ResumeSessionAsync(sessionInfo);
        }

        private async Task HandlePauseLiveViewMessageAsync(LiveViewMessage message)
        {
            _logger.Info($"{message.Connection}: LiveView service Pause()");
            if (_sessions.TryGetValue(message.Connection, out var sessionInfo))
            {
                sessionInfo.LastActivity = DateTime.Now;
            }
            // The state is set before broadcasting so every app receives it as paused.
            message.State = "paused";
            SendMessagesToAllApps(message, true);
            await PauseSessionAsync(sessionInfo);
        }

        #endregion
        /// <summary>
        /// Because this is async void, callers cannot await it, so exceptions are caught and logged
        /// here instead of escaping.
        /// </summary>
        private async void ResumeIndoorSessions(int sessionId)
        {
            try
            {
                if (_sessions.TryGetValue(sessionId, out var session))
                    await ResumeSessionAsync(session);
            }
            catch (Exception e)
            {
                _logger.Error("Error while resuming indoor sessions.", e);
            }
        }
    
        /// <summary>
        /// Does nothing unless the session shows offline devices. Otherwise it fetches their ids
        /// from the session store, and the topic queues resume the session for them. The devices
        /// returned are sent over the session's WebSocket along with their total count.
        /// </summary>
        private async Task ResumeSessionAsync(LiveViewSession session)
        {
            if (!session.ShowOfflineDevices)
                return;

            var offlineDeviceIds = await _session.GetOfflineDeviceIds(session.SessionId);
            
            var devices = await _topicQueues.ResumeSession(session.SessionId, offlineDeviceIds);

            SendTopicUpdatesAndTotalCount(session.WebSocket, devices);
        }
    }
}
