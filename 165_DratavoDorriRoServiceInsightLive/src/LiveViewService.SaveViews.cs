/*
 * Handles requests from live view clients to save an active session, save a view or a view draft,
 * and store a shared-topics bundle. Save, SaveView and SaveViewDraft each check the caller's
 * permission for a resource type first and send an unauthorized response if it fails. Save finds
 * the connection's session in m_SessionStorage and persists it through the data provider. It then
 * copies role permissions from the saved view onto the new bundle and passes the refreshed saved
 * list to Multicast. Finally it replies ok and pushes a view config over the session's WebSocket.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;

using System.Runtime.InteropServices;
using System.Security.Claims;

using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using Landanix.Contracts;
using Microsoft.AspNetCore.Builder;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    internal sealed partial class LiveViewService: ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        public async Task Save(LiveViewMessage message)
        {
            var userId = message.GetUserId();
            if (await CheckPermission(ResourceType.Bundle, message.GetUserClaimIdentity(), message))
            {
                m_Logger.Info($"{message.Connection}: LiveView service Save(${message.SessionName})");
                // Without a session for this connection the client gets an inactive response and
                // nothing is persisted.
                if (!m_SessionStorage.TryGetValue(message.Connection, out var session))
                {
                    m_Logger.Error($"{message.Connection}: LiveView service error: No active session");
                    message.SendInactiveResponse();
                    return;
                }

                // The activity time is refreshed before the IsSaved check, so a repeated save
                // still counts as activity.
                session.LastActivity = DateTime.Now;
                // An already saved session replies ok with its existing SessionId and does not
                // call SaveSession again.
                if (session.IsSaved)
                {
                    message.SessionId = session.SessionId;
                    message.SendOkResponse();
                    return;
                }
                // SaveSession returns the stored bundle's database id, the id of a view and that
                // view's type, which drive the permission copy below.
                var (sessionDbId, viewId, viewType) = await m_LiveViewDataProvider.SaveSession(userId, session.SessionId, message.SessionName);
                message.SessionId = session.SessionId;
                message.SavedSessionId = sessionDbId;
                var roles = await m_RoleService.GetResourceRolePermissions(ResourceType.Savedview, viewId);
                // The view's role entries are grouped by RoleId: for example, (role 1, A), (role
                // 1, B) and (role 2, C) become role 1 with [A, B] and role 2 with [C]. Each group
                // is tagged with viewType cast to ResourceType.
                await m_RoleService.UpdateResourcesRolePermissions(sessionDbId, ResourceType.Bundle, roles.GroupBy(r => r.RoleId).Select(r => new UpdateResourceRolesEntity
                {
                    RoleId = r.Key,
                    IdentityIds = r.Select(i => i.IdentityId).ToList(),
                    ResourcesType = (ResourceType)viewType
                }));

                // The saved list is re-read after the save so that the payload includes the new
                // session, then parsed back through FromJson to take its SavedList.
                var dashboardList = await m_LiveViewDataProvider.GetSavedSessionList(userId);
                message.SavedList = LiveViewMessage.FromJson(dashboardList).SavedList;
                var payload = message.ToJson();
                Multicast((_, client) => client.SavedSessionIds(payload));

                // The ok response goes out before SendViewConfig pushes the separate Feed message.
                message.SendOkResponse();
                await SendViewConfig(session, message);
                return;
            }

            message.SendUnauthorizedResponse();
        }

        public async Task SaveView(LiveViewMessage message)
        {
            if (await CheckPermission(ResourceType.Savedview, message.GetUserClaimIdentity(), message))
            {
                m_Logger.Info($"{message.Connection}: LiveView service SaveView({message.ViewId}, {message.ViewName})");

                var msg = new LiveViewMessage();
                // The stored JSON is built from a new message filled by CopyPropertiesToMessage
                // rather than from the request itself.
                CopyPropertiesToMessage(msg, message);

                var json = msg.ToJson();
                // A zero ViewId or ViewVersion is passed as null; for example, ViewId 0 with
                // ViewVersion 3 sends (null, 3).
                var id = await m_LiveViewDataProvider.SaveView(json, msg.ViewId != 0 ? msg.ViewId : null, msg.ViewVersion != 0 ? msg.ViewVersion : null, message.IsDynamic);

                // Role permissions are updated only when the request carries them.
                if (message.RolePermissions != null)
                {
                    await m_RoleService.UpdateResourcesRolePermissions(id, ResourceType.Savedview,
                    message.RolePermissions);
                }
                
                message.SendOkResponse();
                return;
            }

            message.SendUnauthorizedResponse();
        }

        public async Task SaveViewDraft(LiveViewMessage message)
        {
            if (await CheckPermission(ResourceType.Savedview, message.GetUserClaimIdentity(), message))
            {
                m_Logger.Info($"{message.Connection}: LiveView service SaveViewDraft({message.ViewId}");
                var msg = new LiveViewMessage();
                CopyPropertiesToMessage(msg, message);

                var json = msg.ToJson();
                // Zero ids and versions become null here too; the returned id is then used for the
                // permission update.
                var viewId = await m_LiveViewDataProvider.SaveViewDraft(json, msg.ViewId != 0 ? msg.ViewId : null, msg.ViewVersion != 0 ? msg.ViewVersion : null);
                await m_RoleService.UpdateResourcesRolePermissions(viewId, ResourceType.Savedview, message.RolePermissions);
                message.SendOkResponse();
                return;
            }

            message.SendUnauthorizedResponse();
        }

        private async Task SendViewConfig(LiveViewSession session, LiveViewMessage message)
        {
            // The response carries fixed Feed/resp/ok values plus the session's id and the
            // request's Style.
            var response = new LiveViewMessage
            {
                Type = "Feed",
                Mode = "resp",
                Status = "ok",
                State = "resp",
                SessionId = session.SessionId,
                Style = message.Style
            };
            // LoadViewConfig fills the response from the device id and user id before it is sent
            // on the session's socket.
            await LoadViewConfig(response, message.DeviceId, message.GetUserId());
            session.WebSocket.Send(response.ToJson());
        }

        public async Task SetSharedTopicsBundle(LiveViewMessage message)
        {
            // No permission check runs in this handler.
            m_Logger.Info($"{message.Connection}: Shared Topics service SetBundle()");
            var bundle = new LiveViewMessage
            {
                ProfileName = message.BName,
                ProfileId = message.BId,
                Filter = message.Filter,
                ProfileConfig = new LiveViewMessage
                {
                    TopicList = message.TopicList,
                    TargetType = message.TargetType
                },
                McConnectionId = message.MCId,
                PlatformId = message.PlatformId,
                IsEnabled = true
            };
            // The bundle is serialized with its topic list nested inside ProfileConfig and is
            // always marked enabled.
            var bundleId = await m_LiveViewDataProvider.SetBundle(bundle.ToJson(), 10);
            // The id returned by SetBundle is converted to int and stored in BId before the ok
            // response is sent.
            message.BId = Convert.ToInt32(bundleId);
            message.SendOkResponse();
        }
    }
}
