/*
 * Handles LiveView traffic for the partial service class. It reads the default saved-session
 * window, with a fallback. It routes "req"/"resp" action messages either to a device's LANDANIX
 * service or to a pending connection. It answers agent-info and session-restore requests from the
 * device details JSON, or falls back to LANDANIX. Two permission helpers let system admins through
 * first, then branch on resource type. A message with no resource id (0 or null) needs a
 * group-level create permission, while a given id needs full access on that specific resource.
 */
using System.Buffers;
using System.Text.Json;
using Dratavo.Comm;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Session;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using System.Threading.Tasks;
using System;
using Microsoft.Extensions.Caching.Distributed;
using Dratavo.DorriRo.Service.Contracts;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using System.Text.Json.Nodes;
using Landanix.Contracts;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using System.Net.WebSockets;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.CommConnections.Common;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        public async Task<int> GetDefaultSaveSessionWindow()
        {
            try
            {
                var savedSessionWindowGap = await _liveViewApiSettings.GetDefaultSaveSessionWindow();
                // A zero or negative setting is replaced by 480. For example, a stored 0 returns
                // 480 and a stored 600 returns 600, so the result is always positive.
                return savedSessionWindowGap > 0 ? savedSessionWindowGap : 480;
            }
            catch (Exception ex)
            {
                m_Logger.Error("Error while attempting to fetch the default save session window size", ex);
                // Any exception from the settings store gives the same 480 default instead of
                // propagating to the caller.
                return 480;
            }
        }
        
        #region ILiveViewService Methods

        /// <summary>
        /// "req" forwards the message to the device's LANDANIX service; "resp" closes out a pending
        /// request by its session id. Any other mode is ignored without a reply.
        /// </summary>
        async public Task RequestAction(LiveViewMessage message)
        {
            if (message.Mode == "req")
            {
                m_Logger.Info($"{message.Connection}: LiveView service GetXtSchema()");
                // The session id must be set before serializing, since the LANDANIX reply is matched
                // back by it.
                message.SessionId = GetSession(message);
                // A null result means no LANDANIX service was found for this device id, so the
                // client gets "Device not found" and nothing is forwarded.
                var liveViewLandanixService = await GetLiveViewLandanixServiceOrNull(message.DeviceId);
                if (liveViewLandanixService.IsNull())
                {
                    m_Logger.Error($"{message.Connection}: LANDANIX not found");
                    message.SendResponse("Device not found");
                    return;
                }

                var messageText = message.ToJson();
                liveViewLandanixService.Process(messageText);
            }
            else if (message.Mode == "resp")
            {
                // Removing the entry by session id means a second "resp" with the same id finds
                // nothing. When no entry exists, Connection becomes null before the OK response is
                // sent.
                message.Connection = _webSocketByConnectionId.TryRemove(message.SessionId, out var session) ? session?.WebSocket : null;
                message.SendOkResponse();
            }
        }

        public async Task RequestAgentInfo(LiveViewMessage message, LiveViewSession session)
        {
            var deviceDetails = await m_LiveViewDataProvider.GetDeviceDetails(message.GetUserId(), message.DeviceId);
            // An empty string or a literal "{}" from the data provider is answered as
            // unauthorized, and no JSON parsing is attempted.
            if (string.IsNullOrEmpty(deviceDetails) || deviceDetails == "{}")
            {
                message.SendUnauthorizedResponse();
            }
            else
            {
                using var deviceDocument = JsonDocument.Parse(deviceDetails);
                var jsonDevice = deviceDocument.RootElement;
                // GetProperty throws if "isOnline" is missing, and GetInt32 throws if the value is
                // not an integer number. Neither case is caught here.
                jsonDevice = jsonDevice.GetProperty("isOnline");
                // Online devices answer directly; otherwise agent info is fetched through LANDANIX.
                if (jsonDevice.GetInt32() == 1)
                {
                    SendAgentInfo(message, true);
                }
                else
                {
                    await GetAgentInfoLandanixIndirectly(session, message);
                }
            }
        }

        public async Task RestoreSession(LiveViewMessage message, LiveViewSession session, LiveViewSavedSession liveViewSavedSession)
        {
            // Looks up the saved "response" payload for this device in the saved session. If there
            // is none, the method falls through to the same LANDANIX path used for offline
            // devices.
            var liveViewSavedSessionData = liveViewSavedSession.GetDevice( "response", message.DeviceId, false, 1 )?.ToString();
            if (!string.IsNullOrEmpty( liveViewSavedSessionData ))
            {
                var responseData = JsonNode.Parse(liveViewSavedSessionData);
                var deviceDetails = await m_LiveViewDataProvider.GetDeviceDetails(message.GetUserId(), message.DeviceId);
                if (string.IsNullOrEmpty(deviceDetails) || deviceDetails == "{}")
                {
                    message.SendUnauthorizedResponse();
                }
                else
                {
                    var deviceDetailsNode = JsonNode.Parse(deviceDetails);
                    // Overwrites any devInfo already in the saved payload with the current device
                    // details keyed by device id, giving a shape like
                    // {"devInfo":{"details":{"<deviceId>":{...}}}}.
                    responseData["devInfo"] = new JsonObject() { ["details"] = new JsonObject() { [message.DeviceId] = deviceDetailsNode } };
                    // The OK response is sent before the restored payload goes out on the session
                    // socket. WebSocket is asserted non-null here, so a session without one would
                    // throw.
                    message.SendOkResponse();
                    session.WebSocket!.Send(responseData.ToJsonString(new JsonSerializerOptions { WriteIndented = true}));
                }

                responseData = null;
            }
            else
            {
                await GetAgentInfoLandanixIndirectly(session, message);
            }
        }

        #endregion

        #region private functions
        /// <summary>
        /// Decides whether the sender may act on a resource, treating a zero or missing id as
        /// creation. For agent permission configurations, ManageAgentPermission is required first.
        /// Because &amp;&amp; short-circuits, the create or full-access check is only awaited when
        /// that first check passes. Unrecognized resource types are denied.
        /// </summary>
        private async Task<bool> PermittedForMessage(ClaimsIdentity userClaims, LiveViewMessage message, ResourceType resourceType)
        {
            if (await m_AccessControlService.IsUserSystemAdmin(message.GetUserId()))
            {
                return true;
            }
        
            // Example: ViewId 0 checks the group permission "LvViewCreateAccess", while ViewId 12
            // checks "LvViewFullAccess" on view 12. Saved sessions follow the same rule with
            // SavedSessionId. Configurations follow it with ProfileId, where null counts the same
            // as 0.
            return resourceType switch
            {
                ResourceType.LiveView => message.ViewId == 0
                    ? await ValidateGroupPermission(userClaims, "LvViewCreateAccess")
                    : await m_AccessControlService.IsUserAllowedFeature(userClaims, ResourceType.LiveView, message.ViewId, new[] { "LvViewFullAccess" }),
                ResourceType.LiveViewSavedSession => message.SavedSessionId == 0
                    ? await ValidateGroupPermission(userClaims, "LvSavedSessionCreateAccess")
                    : await m_AccessControlService.IsUserAllowedFeature(userClaims, ResourceType.LiveViewSavedSession, message.SavedSessionId, new[] { "LvSavedSessionFullAccess" }),
                ResourceType.LiveViewConfiguration => (message.ProfileId is null or 0)
                    ? await ValidateGroupPermission(userClaims, "LvConfigurationCreateAccess")
                    : await m_AccessControlService.IsUserAllowedFeature(userClaims, ResourceType.LiveViewConfiguration, message.ProfileId.Value, new[] { "LvConfigurationFullAccess" }),
                ResourceType.LiveViewAgentPermissionConfiguration =>
                    await ValidateGroupPermission(userClaims, "ManageAgentPermission")
                    && (message.ProfileId is null or 0
                        ? await ValidateGroupPermission(userClaims, "CreateAgentPermissionConfiguration")
                        : await m_AccessControlService.IsUserAllowedFeature(userClaims, ResourceType.LiveViewAgentPermissionConfiguration, message.ProfileId.Value, new[] { "AgentPermissionConfigurationFullAccess" })),
                _ => false
            };
        }

        /// <summary>
        /// Like PermittedForMessage, but it never takes a create branch and always checks full
        /// access on the id in the message. For the two configuration types, ProfileId must be set,
        /// because ProfileId.Value throws when it is null. The admin check uses
        /// GetUserIdFromMessage rather than message.GetUserId.
        /// </summary>
        private async Task<bool> PermittedForExistingResource(ClaimsIdentity userClaims, LiveViewMessage message, ResourceType resourceType)
        {
            if (await m_AccessControlService.IsUserSystemAdmin(GetUserIdFromMessage(message)))
            {
                return true;
            }

            // Agent permission configurations again need ManageAgentPermission before the
            // per-profile full-access check runs. Any other resource type returns false.
            return resourceType switch
            {
                ResourceType.LiveView =>
                    await m_AccessControlService.IsUserAllowedFeature(userClaims, ResourceType.LiveView, message.ViewId, new[] { "LvViewFullAccess" }),
                ResourceType.LiveViewSavedSession =>
                    await m_AccessControlService.IsUserAllowedFeature(userClaims, ResourceType.LiveViewSavedSession, message.SavedSessionId, new[] { "LvSavedSessionFullAccess" }),
                ResourceType.LiveViewConfiguration =>
                    await m_AccessControlService.IsUserAllowedFeature(userClaims, ResourceType.LiveViewConfiguration, message.ProfileId.Value, new[] { "LvConfigurationFullAccess" }),
                ResourceType.LiveViewAgentPermissionConfiguration =>
                    await ValidateGroupPermission(userClaims, "ManageAgentPermission")
                    && await m_AccessControlService.IsUserAllowedFeature(userClaims, ResourceType.LiveViewAgentPermissionConfiguration, message.ProfileId.Value, new[] { "AgentPermissionConfigurationFullAccess" }),
                _ => false
            };
        }
        #endregion
    }
}
