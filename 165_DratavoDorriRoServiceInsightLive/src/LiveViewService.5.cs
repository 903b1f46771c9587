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
    private async Task DeleteAgentPermissionsConfigBundle(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        
        if (await IsAuthorized(ResourceType.AgentPermissionsConfigBundle, claimIdentity, message))
        {
            _log.Info($"{message.Connection}: LiveView service DeleteAgentPermissionsConfigBundle()");
            await _service.DeleteBundle(message.ProfileId, ResourceType.AgentPermissionsConfigBundle);
            await _permissionService.DeleteResourcePermissions(message.ProfileId!.Value, ResourceType.AgentPermissionsConfigBundle);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    private async Task DeleteLvConfigBundle(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        
        if (await IsAuthorized(ResourceType.LvConfigBundle, claimIdentity, message))
        {
            _log.Info($"{message.Connection}: LiveView service DeleteLvConfigBundle()");
            await _service.DeleteBundle(message.ProfileId, ResourceType.LvConfigBundle);
            await _permissionService.DeleteResourcePermissions(message.ProfileId!.Value, ResourceType.LvConfigBundle);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    private async Task DeleteSavedSession(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        
        if (await IsAuthorized(ResourceType.SavedSession, claimIdentity, message))
        {
            _log.Info($"{message.Connection}: LiveView service DeleteSavedSession({message.SavedSessionId})");
            await _service.DeleteSavedSession(message.SavedSessionId);
            await _permissionService.DeleteResourcePermissions(message.SavedSessionId, ResourceType.SavedSession);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    private async Task DeleteBundle(LiveViewMessage message)
    {
        _log.Info($"{message.Connection}: Shared Topics service DeleteBundle()");
        await _service.DeleteBundle(message.BId, ResourceType.SavedSession);
        message.SendOkResponse();
    }

    private async Task DeleteView(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        
        if (await IsAuthorized(ResourceType.LvView, claimIdentity, message))
        {
            _log.Info($"{message.Connection}: LiveView service DeleteView({message.ViewId})");
            await _service.DeleteView(message.ViewId);
            await _permissionService.DeleteResourcePermissions(message.ViewId, ResourceType.LvView);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    private async Task DuplicateView(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();
        var isAllowedFullAccess = await _accessControlService.IsUserAllowedFeature(claimIdentity, ResourceType.LvView, message.ViewId, ["LvViewFullAccess"]);
        
        if (isAllowedFullAccess && await IsAuthorized(claimIdentity, "LvViewCreateAccess"))
        {
            _log.Info($"{message.Connection}: LiveView service DuplicateView({message.ViewId})");
            await _service.DuplicateView(message.ViewId, message.ViewName);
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

    private async Task ForwardToSession(LiveViewMessage message)
    {
        if (_sessions.TryGetValue(message.SessionId, out var session))
        {
            if (message.Style == "dc" && session.ShowOfflineDevices)
            {
                var dc = await _service.GetOfflineDeviceInfo(message.GetUserId(), message.DeviceId);
                message.DeviceInfo = LiveViewMessage.FromJson(dc).DeviceInfo;
            }

            session.WebSocket.Send(message);
        }
    }

    private async Task GetAgentPermissionsConfigBundleById(LiveViewMessage message)
    {
        var claimIdentity = message.GetUserClaimIdentity();

        if (await IsAuthorized(claimIdentity, "ManageAgentPermission"))
        {
            var bId = GenerateGuid(message);

            _log.Info($"{message.Connection}: LiveView service GetAgentPermissionsConfigBundleById()");
            var resultJson = await _service.GetBundleById(bId, message.ProfileId, ResourceType.AgentPermissionsConfigBundle);
            var msg = LiveViewMessage.FromJson(LiveViewMessage.HandleXml(resultJson));
            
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
