/*
 * Helper members of the live-view service that move data between session messages, the position
 * coordinator and client connections. ProcessUpdate takes the per-session payloads the coordinator
 * builds from one position update and sends each to the matching session in m_SessionStorage.
 * Pause and stop requests reach the coordinator only for sessions that show offline devices. The
 * other helpers copy view settings between messages, read the user id claim tied to a message's
 * connection, pull device ids out of a JSON device list and send a batch of payloads over one
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Controllers;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using Landanix.Contracts;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        private bool ConnectionAlive(ILiveViewLandanixService service)
        {
            // True only when the service is a ServiceChannelFactory.Proxy whose data link reports
            // connected; a null connection or data link makes the comparison with true fail, so it
            // returns false.
            return service is ServiceChannelFactory.Proxy proxy
                   && proxy.Connection?.DataLink?.IsConnected == true;
        }

        private static void ApplyViewSettings(LiveViewMessage target, string json)
        {
            var source = LiveViewMessage.FromJson(json);
            // The JSON is parsed into a whole message, but only the view settings are copied, so
            // target keeps every other field it already had.
            ApplyViewSettings(target, source);
        }

        private static void ApplyViewSettings(LiveViewMessage target, LiveViewMessage source)
        {
            // Assigns fifteen view-setting properties from source; any property not listed here
            // stays as it was on target.
            target.Filter = source.Filter;
            target.TopicList = source.TopicList;
            target.MCId = source.MCId;
            target.PlatformId = source.PlatformId;
            target.ViewId = source.ViewId;
            target.ViewName = source.ViewName;
            target.ViewVersion = source.ViewVersion;
            target.ViewType = source.ViewType;
            target.IconConfig = source.IconConfig;
            target.DefaultView = source.DefaultView;
            target.SnapToRoad = source.SnapToRoad;
            target.InactivityTimeout = source.InactivityTimeout;
            target.OfflineDevices = source.OfflineDevices;
            target.IsDynamic = source.IsDynamic;
            target.RolePermissions = source.RolePermissions;
        }

        private static Guid GetUserId(LiveViewMessage message)
        {
            var user = LiveViewController.GetUserByConnection(message.Connection);
            if (user == null)
            {
                // A connection with no known user yields Guid.Empty instead of an error.
                return default;
            }

            var identity = (ClaimsIdentity)user.Identity;
            string userId = identity?.GetClaimValue("UserId", false);
            return new Guid(userId);
        }

        private static IEnumerable<string> GetDeviceIds(LiveViewMessage message)
        {
            // Only a JsonElement device list is read; any other value, including null, gives an
            // empty sequence.
            if (message.DeviceList is JsonElement deviceList)
            {
                // Each array entry contributes its "dId" string, and entries without that property
                // are dropped; for example [{"dId":"a"},{"x":1}] yields just "a". The query is
                // lazy and runs when the caller enumerates it.
                return deviceList.EnumerateArray()
                    .Select(d => d.TryGetProperty("dId", out var deviceId) ? deviceId.GetString() : null)
                    .Where(dId => dId != null);
            }

            return Array.Empty<string>();
        }

        private Guid GetHostPublicId()
        {
            return m_HostProvider.CurrentHost.HostPublicId;
        }

        Task SendConfig(LiveViewMessage message)
        {
            // Runs the synchronous overload with true and reports completion at once.
            SendConfig(message, true);
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task<IList<int>> ProcessUpdate(LiveViewPositionUpdate update)
        {
            // This counter rises once per update, while the known and unknown counters below rise
            // once per session entry, so their totals need not match it.
            _telemetry.Increment("LiveView", "Positions.Updates.All", 1);
            var unknownSessions = new List<int>();

            // Each pair maps a session id to the payload for that session; ids with no entry in m_SessionStorage
            // are returned so the caller can act on sessions this host does not hold.
            foreach (var kvp in LiveViewClientPositionCoordinator.ProcessUpdate(update))
            {
                if (m_SessionStorage.TryGetValue(kvp.Key, out var session))
                {
                    session.WebSocket.Send(kvp.Value);
                    _telemetry.Increment("LiveView", "Positions.Updates.KnownSessions", 1);
                }
                else
                {
                    unknownSessions.Add(kvp.Key);
                    _telemetry.Increment("LiveView", "Positions.Updates.UnknownSessions", 1);
                }
            }

            return Task.FromResult<IList<int>>(unknownSessions);
        }

        private Task PauseSessionAsync(LiveViewSession session)
        {
            // Sessions that do not show offline devices return a completed task at once, so LiveViewClientPositionCoordinator is
            // never asked to pause them.
            if (!session.ShowOfflineDevices)
            {
                return Task.CompletedTask;
            }

            return LiveViewClientPositionCoordinator.PauseSession(session.SessionId);
        }

        private Task StopSessionAsync(LiveViewSession session)
        {
            // Same rule as pausing: only sessions showing offline devices are stopped in LiveViewClientPositionCoordinator.
            if (!session.ShowOfflineDevices)
            {
                return Task.CompletedTask;
            }

            return LiveViewClientPositionCoordinator.StopSession(session.SessionId);
        }

        private void SendPayloads(IConnection connection, IEnumerable<string> payloads)
        {
            // Payloads go out one by one in the order the sequence yields them, all on the same
            // connection.
            foreach (var payload in payloads)
            {
                connection.Send(payload);
            }
        }
    }
}
