/*
 * Ends LiveView sessions, deletes LiveView-related resources, and fills in device details in
 * answer to protocol messages. Sessions are closed either by connection (Process) or by session id
 * (CloseSession); both take the entry out of the shared _sessions store, send a Stop notification,
 * release local resources and ask the Landanix HTTP client to close the session, logging any
 * failure instead of throwing it. Most delete handlers resolve the caller's identity, check
 * authorization for one resource type, delete the item remotely, remove its permissions and then
 * reply OK or Unauthorized on the message.
 */
using System;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using LiveView.Xds.Models;

using Microsoft.Data.SqlClient;

using Dratavo.Comm;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;

using Landanix.Contracts;

namespace LiveView.Xds
{
    internal sealed partial class LiveViewService : ILiveViewXdsService
    {
        #region ProtocolHandler

        public async Task<bool> Process(IConnection connection)
        {
            // Removing the entry first means a repeated Process call for the same connection finds
            // nothing and returns false.
            if (!_sessions.TryRemove(connection, out var session))
            {
                // This device does not have an active liveview session - nothing more to do.
                return false;
            }

            var message = new LiveViewMessage
            {
                Type = "Stop",
                Mode = "notify",
                SessionId = session.SessionId,
            };

            // Here the Stop notification goes out before resources are released; CloseSession does
            // these two steps in the opposite order.
            NotifyMyMobi(message);

            await ReleaseSessionResources(session);

            // A failed remote close is only logged, so Process still returns true once the local
            // session has been removed.
            try
            {
                await _landanixLiveViewHttpClient.CloseSession(session.SessionId);
                _log.Info($"{connection}: LiveView session {session.SessionId} closed.");
            }
            catch (Exception ex)
            {
                _log.Error($"{connection}: LiveView: Error closing session.");
                _log.Error(ex);
            }

            _log.Info($"{connection}: LiveView session closed");

            return true;
        }

        #endregion

        #region ILiveViewService

        /// <summary>
        /// Unlike Process, the notification and the remote close run even when no local session
        /// matches the id, so the remote side is still told to close it.
        /// </summary>
        public async Task CloseSession(int sessionId)
        {
            if (_sessions.TryRemove(sessionId, out var session))
            {
                await ReleaseSessionResources(session);
            }
            var message = new LiveViewMessage
            {
                Type = "Stop",
                Mode = "notify",
                SessionId = sessionId,
            };

            NotifyMyMobi(message);

            try
            {
                await _landanixLiveViewHttpClient.CloseSession(sessionId);
                _log.Info($"LiveView API session {sessionId} closed.");
            }
            catch (Exception ex)
            {
                _log.Error("LiveView API session: Error closing session.");
                _log.Error(ex);
            }
        }

        public async Task DeleteLvConfigBundle(LiveViewMessage message)
        {
            var identity = RequestIdentity(message);

            if (await IsAuthorized(ResourceType.Streaming, identity, message))
            {
                _log.Info($"{message.Connection}: LiveView service DeleteLvConfigBundle()");

                // The remote bundle is deleted before its permissions; with no try/catch here, an
                // exception from either call leaves this method without sending a response.
                await _landanixLiveViewHttpClient.DeleteBundle(message.ProfileId, (int)ResourceType.Streaming);
                // ProfileId must be set: the null-forgiving operator followed by .Value throws if
                // it is null.
                await _permissionsServiceClient.DeleteResourcePermissions(message.ProfileId!.Value, ResourceType.Streaming);

                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        public async Task DeleteAgentPermissionsConfigBundle(LiveViewMessage message)
        {
            var identity = RequestIdentity(message);

            if (await IsAuthorized(ResourceType.AgentRemoteControl, identity, message))
            {
                _log.Info($"{message.Connection}: LiveView service DeleteAgentPermissionsConfigBundle()");

                // Same flow as DeleteLvConfigBundle, but scoped to the AgentRemoteControl resource
                // type for the authorization check, the bundle and the permissions.
                await _landanixLiveViewHttpClient.DeleteBundle(message.ProfileId, (int)ResourceType.AgentRemoteControl);
                await _permissionsServiceClient.DeleteResourcePermissions(message.ProfileId!.Value, ResourceType.AgentRemoteControl);

                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        public async Task DeleteView(LiveViewMessage message)
        {
            var identity = RequestIdentity(message);

            if (await IsAuthorized(ResourceType.LiveViewView, identity, message))
            {
                _log.Info($"{message.Connection}: LiveView service DeleteView({message.ViewId})");

                // ViewId identifies both the remote view and its permission entry.
                await _landanixLiveViewHttpClient.DeleteView(message.ViewId);
                await _permissionsServiceClient.DeleteResourcePermissions(message.ViewId, ResourceType.LiveViewView);

                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        public async Task DeleteSavedSession(LiveViewMessage message)
        {
            var identity = RequestIdentity(message);

            if (await IsAuthorized(ResourceType.LiveViewSavedSession, identity, message))
            {
                _log.Info($"{message.Connection}: LiveView service DeleteSavedSession({message.SavedSessionId})");

                // SavedSessionId keys both the remote delete and the permission removal under
                // LiveViewSavedSession.
                await _landanixLiveViewHttpClient.DeleteSavedSession(message.SavedSessionId);
                await _permissionsServiceClient.DeleteResourcePermissions(message.SavedSessionId, ResourceType.LiveViewSavedSession);

                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        public async Task DeleteSharedTopicsBundle(LiveViewMessage message)
        {
            // No identity lookup, authorization check or permission removal happens here. The
            // bundle is deleted by BId under the LiveViewSavedSession type code, and the reply is
            // always OK.
            _log.Info($"{message.Connection}: Shared Topics service DeleteBundle()");

            await _landanixLiveViewHttpClient.DeleteBundle(message.BId, (int)ResourceType.LiveViewSavedSession);

            message.SendOkResponse();
        }

        public async Task DeleteSharedTopicsCompositeBundle(LiveViewMessage message)
        {
            // The try covers identity lookup, authorization and both deletes, so any failure is
            // passed to HandleError with the message instead of propagating.
            try
            {
                var identity = RequestIdentity(message);

                if (await IsAuthorized(ResourceType.AgentSharedTopic, identity, message))
                {
                    _log.Info($"{message.Connection}: Shared Topics service DeleteBundle()");

                    await _landanixLiveViewHttpClient.DeleteBundle(message.ProfileId!.Value, (int)ResourceType.AgentSharedTopic);
                    await _permissionsServiceClient.DeleteResourcePermissions(message.ProfileId!.Value, ResourceType.AgentSharedTopic);

                    message.SendOkResponse();
                }
                else
                {
                    message.SendUnauthorizedResponse();
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, message);
            }
        }

        public async Task GetDeviceDetailsResponse(string deviceId, LiveViewMessage message)
        {
            var str = await _landanixLiveViewHttpClient.GetDeviceDetails(deviceId);

            // Parsing the JSON literal null gives null through the ?. operator; text that is not
            // valid JSON, or JSON that is not an object, throws.
            var settingsJson = JsonNode.Parse(str)?.AsObject();

            var offlineDeviceResponse = await _landanixLiveViewHttpClient.GetOfflineDeviceInfo(deviceId);

            var offlineDeviceJson = JsonNode.Parse(offlineDeviceResponse)?.AsObject();
            // The processor takes the offline info first and the settings second. The result is
            // only stored on the message, and no response is sent here.
            message.DeviceInfo = await _configBundleProcessor.ProcessDeviceDetails(offlineDeviceJson, settingsJson);
        }
        #endregion
    }
}
