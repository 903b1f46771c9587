/*
 * Serves live view requests that push a device's saved location to a web socket, close the user's
 * host sessions, probe a map-service key, and authorize access to views, sessions, indoor
 * configurations and agent permission configurations. UpdateDeviceLocation adds fresh device
 * details to the saved response and sends it, or stops indoor tracking when nothing is saved. Both
 * authorization methods let a system administrator through first, then require a base permission
 * and a per-resource check; only the permission variant treats an id of zero as creation.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;
using log4net;
using LiveView.Xds.Models;
using Dratavo.Comm;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Dratavo.MobiControl.SystemClient.Consumers;
using Dratavo.MobiControl.UserManagement.Security;
using Dratavo.Utilities;
using Dratavo.DorriRo.Common.Consumers;
using Dratavo.DorriRo.Framework.CommConnections.Helpers;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds.Messages.XdsToXdsServices;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Hosting.Client;
using Dratavo.DorriRo.Session;
using Dratavo.DorriRo.Web.Proxy.Core.Security;
using Dratavo.DorriRo.Framework.MobiControl.Client.Providers;
using Landanix.Contracts;
using Landanix.Contracts.Models;

namespace LiveView.Xds;

#pragma warning disable CA1416
internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
{
    /// <summary>
    /// Sends the stored response for message.DeviceId over the session's web socket with fresh
    /// device details added, or stops indoor tracking when the saved session holds nothing for that
    /// device.
    /// </summary>
    private async Task UpdateDeviceLocation(LiveViewSession session, LiveViewMessage message, LiveViewSavedSession liveViewSavedSession)
    {
        // A missing entry becomes null through ?., so absent and empty entries both take the else
        // branch.
        var jsonString = liveViewSavedSession.GetDevice("response", message.DeviceId)?.ToString();
        if (!string.IsNullOrEmpty(jsonString))
        {
            var o = JsonNode.Parse(jsonString);
            var deviceDetails = await _landanixClient.GetDeviceDetails(message.DeviceId);
            var d = JsonNode.Parse(deviceDetails);
            // Any existing devInfo is replaced, not merged; for device "A1" the result holds
            // devInfo.details.A1 set to the parsed details document.
            o!["devInfo"] = new JsonObject
            {
                ["details"] = new JsonObject
                {
                    [message.DeviceId] = d
                }
            };
            // The OK reply is sent before the payload, so the client gets the answer to its
            // request ahead of the location data.
            message.SendOkResponse();
            session.WebSocket.Send(o.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
        else 
        {
            await StopIndoorLocationTracking(session, message);
        }
    }

    /// <summary>
    /// Because the method is async void, no caller can await it or see its failures, so every
    /// exception is caught and logged here instead of escaping.
    /// </summary>
    private async void CloseHostSessions()
    {
        try
        {
            var userId = GetUserId();
            await _landanixClient.CloseHostSessions(userId);
        }
        catch (Exception ex)
        {
            LogManager.GetLogger(typeof(LiveViewService)).Error("Failed to close host sessions.", ex);
        }
    }

    /// <summary>
    /// Posts an empty JSON body to the Azure Maps reverse-geocode batch endpoint with authToken as
    /// subscription key. It returns true for every status but 401, so a 400 or 500 also yields
    /// true. Network failures surface as exceptions from PostAsync.
    /// </summary>
    private static async Task<bool> IsAuthTokenError(string authToken)
    {
        var requestUrl =
            "https://atlas.microsoft.com/search/address/reverse/batch/sync/json?api-version=1.0&subscription-key=" +
            authToken;
        var jsonContent = new StringContent("{}", Encoding.UTF8, "application/json");
        using var client = new HttpClient();
        var response = await client.PostAsync(requestUrl, jsonContent);
        return response.StatusCode != HttpStatusCode.Unauthorized;
    }

    /// <summary>
    /// A nonzero id asks the access control service for full access to that resource, and an id of
    /// zero, or a null ProfileId, is treated as creation and needs the create permission. For
    /// example, ViewId 42 checks LvViewFullAccess on view 42, and ViewId 0 checks
    /// LvViewCreateAccess. Types not listed return false.
    /// </summary>
    private async Task<bool> IsUserPermissionAuthorized(ClaimsIdentity userClaims, LiveViewMessage message, ResourceType resourceType)
    {
        var result = false;
        if (await _accessControlService.IsUserSystemAdmin(GetUserId(message))) 
        {
            return true;
        }

        switch (resourceType) 
        {
            case ResourceType.SavedUserView: 
            {
                // && short-circuits, so when the base permission check fails the second check is
                // never awaited.
                result = await IsPermissionCheckRequired(userClaims, ["AccessLV"]) &&
                         (message.ViewId != 0
                             ? await _accessControlService.IsUserAllowedFeature(userClaims, ResourceType.SavedUserView,
                                 message.ViewId, ["LvViewFullAccess"])
                             : await IsPermissionCheckRequired(userClaims, ["LvViewCreateAccess"]));
                break;
            }
            case ResourceType.SavedSession:
            {
                result = await IsPermissionCheckRequired(userClaims, ["AccessLV"]) &&
                         (message.SavedSessionId != 0
                             ? await _accessControlService.IsUserAllowedFeature(userClaims, ResourceType.SavedSession,
                                 message.SavedSessionId, ["LvSavedSessionFullAccess"])
                             : await IsPermissionCheckRequired(userClaims, ["LvSavedSessionCreateAccess"]));
                break;
            }
            case ResourceType.IndoorConfiguration:
            {
                result = await IsPermissionCheckRequired(userClaims, ["AccessLV"]) &&
                         (message.ProfileId.GetValueOrDefault() != 0
                             ? await _accessControlService.IsUserAllowedFeature(userClaims, ResourceType.IndoorConfiguration,
                                 message.ProfileId.Value, ["LvConfigurationFullAccess"])
                             : await IsPermissionCheckRequired(userClaims, ["LvConfigurationCreateAccess"]));
                break;
            }
            case ResourceType.AgentPermissionConfiguration:
            {
                // This type is gated by ManageAgentPermission rather than AccessLV.
                result = await IsPermissionCheckRequired(userClaims, ["ManageAgentPermission"]) &&
                         (message.ProfileId.GetValueOrDefault() != 0
                             ? await _accessControlService.IsUserAllowedFeature(userClaims,
                                 ResourceType.AgentPermissionConfiguration, message.ProfileId.Value,
                                 ["AgentPermissionConfigurationFullAccess"])
                             : await IsPermissionCheckRequired(userClaims, ["CreateAgentPermissionConfiguration"]));
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Unlike IsUserPermissionAuthorized, this has no creation path: apart from the administrator
    /// shortcut, the user needs the base permission plus full access to the given id, and an id of
    /// zero is passed on as it is. Types not listed return false.
    /// </summary>
    private async Task<bool> IsUserResourceAuthorized(ClaimsIdentity userClaims, LiveViewMessage message, ResourceType resourceType)
    {
        var result = false;
        if (await _accessControlService.IsUserSystemAdmin(GetUserId(message)))
        {
            return true;
        }

        switch (resourceType)
        {
            case ResourceType.SavedUserView:
            {
                result = await IsPermissionCheckRequired(userClaims, ["AccessLV"]) &&
                         await _accessControlService.IsUserAllowedFeature(userClaims, ResourceType.SavedUserView,
                             message.ViewId, ["LvViewFullAccess"]);
                break;
            }
            case ResourceType.SavedSession:
            {
                result = await IsPermissionCheckRequired(userClaims, ["AccessLV"]) &&
                         await _accessControlService.IsUserAllowedFeature(userClaims, ResourceType.SavedSession,
                             message.SavedSessionId, ["LvSavedSessionFullAccess"]);
                break;
            }
            case ResourceType.IndoorConfiguration:
            {
                // ProfileId must hold a value here; reading Value on a null ProfileId throws
                // InvalidOperationException once the base permission check has passed.
                result = await IsPermissionCheckRequired(userClaims, ["AccessLV"]) &&
                         await _accessControlService.IsUserAllowedFeature(userClaims, ResourceType.IndoorConfiguration,
                             message.ProfileId.Value, ["LvConfigurationFullAccess"]);
                break;
            }
            case ResourceType.AgentPermissionConfiguration:
            {
                result = await IsPermissionCheckRequired(userClaims, ["ManageAgentPermission"]) &&
                         await _accessControlService.IsUserAllowedFeature(userClaims,
                             ResourceType.AgentPermissionConfiguration, message.ProfileId.Value,
                             ["AgentPermissionConfigurationFullAccess"]);
                break;
            }
        }
        return result;
    }
}
