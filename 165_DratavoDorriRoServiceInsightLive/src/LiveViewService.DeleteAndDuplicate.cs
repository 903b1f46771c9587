/*
 * Handles LiveView requests that delete, duplicate or look up stored items, each arriving as a
 * LiveViewMessage that also carries the reply. Most handlers read the caller's claim identity,
 * check it through IsAuthorized or the access control service, act through the data provider and
 * role service, and then answer with an OK or unauthorized response on the same message. Delete
 * handlers remove the stored data first and its resource permissions second. ForwardToSession
 * instead relays the message to an open session's WebSocket.
 */
using Landanix.Contracts;
using Dratavo.Comm;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
{
    /// <summary>
    /// Deletes the agent-permissions bundle named by ProfileId and then its permission entries;
    /// ProfileId must hold a value for the permission step.
    /// </summary>
    private async Task DeleteAgentPermissionsConfigBundle(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        
        if (await IsAuthorized(ResourceType.AgentPermissionsConfigBundle, claimIdentity, message))
        {
            m_Logger.Info($"{message.Connection}: LiveView service DeleteAgentPermissionsConfigBundle()");
            await m_LiveViewDataProvider.DeleteBundle(message.ProfileId, ResourceType.AgentPermissionsConfigBundle);
            // Runs only after DeleteBundle completes, so an exception there leaves the permissions
            // in place and sends no response.
            await m_RoleService.DeleteResourcePermissions(message.ProfileId!.Value, ResourceType.AgentPermissionsConfigBundle);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    /// <summary>
    /// Same authorize, delete data, delete permissions, reply sequence, applied to LV config
    /// bundles.
    /// </summary>
    private async Task DeleteLvConfigBundle(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        
        if (await IsAuthorized(ResourceType.LvConfigBundle, claimIdentity, message))
        {
            m_Logger.Info($"{message.Connection}: LiveView service DeleteLvConfigBundle()");
            await m_LiveViewDataProvider.DeleteBundle(message.ProfileId, ResourceType.LvConfigBundle);
            await m_RoleService.DeleteResourcePermissions(message.ProfileId!.Value, ResourceType.LvConfigBundle);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    /// <summary>
    /// Uses SavedSessionId as the key for both the stored session and its permissions.
    /// </summary>
    private async Task DeleteSavedSession(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        
        if (await IsAuthorized(ResourceType.SavedSession, claimIdentity, message))
        {
            m_Logger.Info($"{message.Connection}: LiveView service DeleteSavedSession({message.SavedSessionId})");
            await m_LiveViewDataProvider.DeleteSavedSession(message.SavedSessionId);
            await m_RoleService.DeleteResourcePermissions(message.SavedSessionId, ResourceType.SavedSession);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    /// <summary>
    /// Deletes the bundle identified by BId with ResourceType.SavedSession as its type, and replies
    /// OK without reading the caller's identity.
    /// </summary>
    private async Task DeleteBundle(LiveViewMessage message)
    {
        m_Logger.Info($"{message.Connection}: Shared Topics service DeleteBundle()");
        await m_LiveViewDataProvider.DeleteBundle(message.BId, ResourceType.SavedSession);
        message.SendOkResponse();
    }

    /// <summary>
    /// Removes the view by ViewId, then the permissions held on that view.
    /// </summary>
    private async Task DeleteView(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        
        if (await IsAuthorized(ResourceType.LvView, claimIdentity, message))
        {
            m_Logger.Info($"{message.Connection}: LiveView service DeleteView({message.ViewId})");
            await m_LiveViewDataProvider.DeleteView(message.ViewId);
            await m_RoleService.DeleteResourcePermissions(message.ViewId, ResourceType.LvView);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    /// <summary>
    /// Duplicating needs two rights: full access on the source view itself and the general right to
    /// create views.
    /// </summary>
    private async Task DuplicateView(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        var isAllowedFullAccess = await m_AccessControlService.IsUserAllowedFeature(claimIdentity, ResourceType.LvView, message.ViewId, ["LvViewFullAccess"]);
        
        // The feature check has already been awaited, so the create check runs only when full
        // access was granted.
        if (isAllowedFullAccess && await IsAuthorized(claimIdentity, "LvViewCreateAccess"))
        {
            m_Logger.Info($"{message.Connection}: LiveView service DuplicateView({message.ViewId})");
            // The copy takes ViewName; this handler adds no permission entries for it.
            await m_LiveViewDataProvider.DuplicateView(message.ViewId, message.ViewName);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    private async Task GetNetworkDevices(LiveViewMessage message)
    {
        await RequestNetworkDevices(message);
    }

    /// <summary>
    /// A SessionId missing from m_SessionStorage drops the message with no reply.
    /// </summary>
    private async Task ForwardToSession(LiveViewMessage message)
    {
        if (m_SessionStorage.TryGetValue(message.SessionId, out var session))
        {
            // For "dc" messages in sessions that show offline devices, DeviceInfo is replaced with
            // the provider's offline record, parsed through FromJson.
            if (message.Style == "dc" && session.ShowOfflineDevices)
            {
                var dc = await m_LiveViewDataProvider.GetOfflineDeviceInfo(message.GetUserId(), message.DeviceId);
                message.DeviceInfo = LiveViewMessage.FromJson(dc).DeviceInfo;
            }

            session.WebSocket.Send(message);
        }
    }

    /// <summary>
    /// Gated by the ManageAgentPermission feature rather than by a per-bundle check.
    /// </summary>
    private async Task GetAgentPermissionsConfigBundleById(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();

        if (await IsAuthorized(claimIdentity, "ManageAgentPermission"))
        {
            var userId = GetUserId(message);

            m_Logger.Info($"{message.Connection}: LiveView service GetAgentPermissionsConfigBundleById()");
            var resultJson = await m_LiveViewDataProvider.GetBundleById(userId, message.ProfileId, ResourceType.AgentPermissionsConfigBundle);
            // The provider's result passes through HandleXml before FromJson parses it into a
            // message.
            var msg = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(resultJson));
            
            // Copies five fields from the loaded bundle onto the incoming message, so the OK
            // response returns them to the caller.
            message.AgentConfig = msg.AgentConfig;
            message.McConnectionId = msg.McConnectionId;
            message.PlatformId = msg.PlatformId;
            message.ProfileName = msg.ProfileName;
            message.Filter = msg.Filter;

            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }
}
