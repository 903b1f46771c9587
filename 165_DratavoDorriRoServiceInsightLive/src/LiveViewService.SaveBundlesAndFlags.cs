/*
 * Saves agent-permission and LiveView configuration bundles, device flags and offline session
 * positions for LiveView clients. Each bundle save checks permissions first, then builds a new
 * message from the incoming profile fields with IsEnabled forced to true. It stores that message
 * through the data provider, applies role permissions to the returned bundle id and replies OK
 * with that id. SaveDeviceFlags needs an active session, persists the flags, updates local
 * sessions and forwards the result to other XDS servers. SaveSession reads offline positions for a
 * time window ending at the session's last activity and hands them to SaveSessionPositionTitle,
 * which stores them in batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Landanix.Contracts;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
{
    public async Task SaveAgentPermissionsConfigBundle(LiveViewMessage message)
    {
        var connectionId = message.Connection;

        if (await HasPermissions(
            ResourceType.AgentPermissions,
            message.GetUserClaimIdentity(),
            message))
        {
            m_Logger.Info($"{connectionId}: LiveView service SaveAgentPermissionsConfigBundle()");

            JsonNode? ccp = null;
            // When a password already exists, the hashed password (fdConf.Ccp) is read back from
            // the stored bundle so it can be written into the new configuration.
            if (message.ApPasswordExists is true)
            {
                Guid userId = GetUserId(message);
                m_Logger.Info($"{connectionId}: LiveView service GetAgentPermissionsConfigBundleById()");
                string bundle = await m_LiveViewDataProvider.GetBundleById(userId, message.ProfileId, ResourceType.AgentPermissions);
                // The stored bundle is passed through HandleXml before FromJson, and the
                // AgentConfig it yields must be a boxed JsonElement or the cast throws.
                JsonElement agentConfig = (JsonElement)LiveViewMessage.FromJson(LiveViewMessage.HandleXml(bundle)).AgentConfig;

                ccp = JsonNode.Parse(agentConfig.GetRawText()).AsObject()["fdConf"]["Ccp"];
            }

            FindDeviceConfiguration fdc = new FindDeviceConfiguration(
                message.FdPassword,
                message.FdHuntAllowed,
                message.FdSearchAllowed,
                message.FdLogoff,
                message.FdFilter,
                message.FdAttributes
            );

            if (ccp != null)
            {
                // O and Kxq are parsed as integers from their text, so non-numeric stored values
                // throw a FormatException here.
                fdc.Ccp = new FindDeviceConfiguration.HashedPassword(
                ccp["Nf"].ToString(),
                ccp["Uu"].ToString(),
                Convert.ToInt32(ccp["O"].ToString()),
                Convert.ToInt32(ccp["Kxq"].ToString()),
                ccp["Md"].ToString()
            );
            }

            JsonElement agentConfigJson = (JsonElement)message.AgentConfig;
            var fdConfigNode = JsonNode.Parse(agentConfigJson.GetRawText()).AsObject();
            // The whole fdConf node is replaced: it becomes JSON null when no stored hash was
            // carried over, so the incoming Fd* values are kept only when Ccp is set.
            fdConfigNode["fdConf"] = fdc.Ccp == null ? null : JsonSerializer.SerializeToNode(fdc);
            message.AgentConfig = JsonSerializer.SerializeToElement(fdConfigNode);

            // Only these fields go into the stored bundle; any other data on the request is not
            // persisted.
            var liveViewMessage = new LiveViewMessage
            {
                ProfileName = message.ProfileName,
                ProfileId = message.ProfileId,
                Filter = message.Filter,
                AgentConfig = message.AgentConfig,
                McConnectionId = message.McConnectionId,
                PlatformId = message.PlatformId,
                IsEnabled = true
            };

            // SetBundle returns the new bundle id as an object, which is converted to int here and
            // below.
            object nBId = await m_LiveViewDataProvider.SetBundle(liveViewMessage.ToJson(), ResourceType.AgentPermissions);

            // Unlike SaveLvConfigBundle, the role update runs even when RolePermissions is null.
            await m_RoleService.UpdateResourcesRolePermissions(Convert.ToInt32(nBId), ResourceType.AgentPermissions, message.RolePermissions);
            message.BId = Convert.ToInt32(nBId);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    public async Task SaveLvConfigBundle(LiveViewMessage message)
    {
        var connectionId = message.Connection;

        if (await HasPermissions(
            ResourceType.LiveViewConfiguration,
            message.GetUserClaimIdentity(),
            message))
        {
            m_Logger.Info($"{connectionId}: LiveView service SaveLvConfigBundle()");

            var liveViewMessage = new LiveViewMessage
            {
                ProfileName = message.ProfileName,
                ProfileId = message.ProfileId,
                Filter = message.Filter,
                AgentConfig = message.AgentConfig,
                McConnectionId = message.McConnectionId,
                PlatformId = message.PlatformId,
                IsEnabled = true
            };

            object nBId = await m_LiveViewDataProvider.SetBundle(liveViewMessage.ToJson(), ResourceType.LiveViewConfiguration);

            // A null RolePermissions skips the role update and leaves the bundle's roles as the
            // provider created them.
            if (message.RolePermissions != null)
            {
                await m_RoleService.UpdateResourcesRolePermissions(Convert.ToInt32(nBId), ResourceType.LiveViewConfiguration, message.RolePermissions);
            }

            message.BId = Convert.ToInt32(nBId);
            message.SendOkResponse();
        }
        else
        {
            message.SendUnauthorizedResponse();
        }
    }

    public async Task SaveDeviceFlags(LiveViewMessage message)
    {
        m_Logger.Info($"{message.Connection}: LiveView service SaveDeviceFlags()");

        if (m_SessionStorage.TryGetValue(message.Connection, out var session))
        {
            // Refreshing LastActivity matters because SaveSession later uses it as the session's
            // end time.
            session.LastActivity = DateTime.Now;

            // Only FlagInfo is serialized, so the provider receives just the flag payload for this
            // device.
            var message2 = new LiveViewMessage
            {
                FlagInfo = message.FlagInfo
            };

            var (FlagSumIdx, FlagInfo, RevisedList) = await m_LiveViewDataProvider.SaveDeviceFlags(message.DeviceId, message2.ToJson());

            message.FlagInfo = FlagInfo;
            message.FlagSumIdx = FlagSumIdx;

            // Local sessions are updated before the reply; remote servers are updated after it,
            // from RevisedList.
            UpdateLiveViewFlags(message.DeviceId, FlagSumIdx, m_SessionStorage.SessionIds);

            message.SendOkResponse();

            // RevisedList is brace-delimited array text, for example "{{2,17},{3,5}}", which the
            // replacements turn into the JSON "[[2,17],[3,5]]".
            if (!string.IsNullOrEmpty(RevisedList))
            {
                // Convert the input string to an array of arrays
                int[][] messageArray = JsonSerializer.Deserialize<int[][]>(RevisedList.Replace('{', '[').Replace('}', ']'));

                // Create a dictionary to hold server IDs and their corresponding device contents
                Dictionary<int, HashSet<int>> deviceTable = new Dictionary<int, HashSet<int>>();

                // Process the input and build the dictionary
                for (int i = 0; i < messageArray.Length; i++)
                {
                    int[] device = messageArray[i];
                    // Entries with fewer than two numbers are skipped, and any numbers after the
                    // second are ignored.
                    if (device != null && device.Length >= 2)
                    {
                        // Entries are grouped by server id, so "{{2,17},{2,18},{3,5}}" yields 2 →
                        // {17,18} and 3 → {5}, with duplicates collapsed by the set.
                        if (deviceTable.TryGetValue(device[0], out var contents))
                        {
                            contents.Add(device[1]);
                        }
                        else
                        {
                            deviceTable[device[0]] = new HashSet<int> { device[1] };
                        }
                    }
                }

                foreach (var pair in deviceTable)
                {
                    // The current host is skipped because its sessions were already updated by the
                    // local UpdateLiveViewFlags call.
                    if (m_HostProvider.CurrentHost.HostId != pair.Key)
                    {
                        var toServer = m_XdsServiceClient.GetXdsServer(pair.Key);
                        if (toServer != null)
                        {
                            toServer.UpdateLiveViewFlags(message.DeviceId, FlagSumIdx, pair.Value);
                        }
                        else
                        {
                            // A missing connection is only logged, and the loop goes on to the
                            // other servers.
                            m_Logger.Error($"{message.Connection}: XDS connection to server {pair.Key} not found");
                        }
                    }
                }
            }
        }
        else
        {
            m_Logger.Error($"{message.Connection}: LiveView service error: No active session");

            // Without a session nothing is saved and the client gets an inactive response.
            message.SendInactiveResponse();
        }
    }

    private async Task SaveSession(LiveViewMessage message, LiveViewSession session)
    {
        JsonElement? savedList = (JsonElement?)message.SavedList;
        var listLength = savedList?.GetArrayLength();
        // Only the last entry of SavedList is used; a missing or empty list leads to the
        // log-and-return below.
        var element = listLength is > 0 ? savedList?[listLength.Value - 1] : null;
        SaveSessionDetail? sessionDetail = element.HasValue
            ? JsonSerializer.Deserialize<SaveSessionDetail>(element.Value)
            : null;

        if (!sessionDetail.HasValue)
        {
            m_Logger.Info("SaveSession could not be found for fetching offline devices.");
            return;
        }

        var sessionEndTime = session.LastActivity.ToUniversalTime();
        var offlineLocationBuffer = await GetOfflineLocationBuffer();
        // The window ends at the last activity in UTC and starts the buffer's minutes earlier, for
        // example 10:30 with a buffer of 15 gives 10:15 to 10:30.
        var fromTime = sessionEndTime.AddMinutes(-offlineLocationBuffer);

        try
        {
            // MCId falls back to 1 when the message has none.
            var keys = await LiveViewClientPositionCoordinator.GetOfflinePositions(message.MCId ?? 1, session.SessionId, fromTime, sessionEndTime);
            await SaveSessionPositionTitle(keys, sessionDetail.Value.SessionId);
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so the caller carries on as if the save had
            // finished.
            m_Logger.Error($"Error while retrieving offline data for LiveView Session {session.SessionId}", ex);
        }
    }

    private async Task SaveSessionPositionTitle(List<string> payloads, int sessionId)
    {
        // The condition is <= rather than <, so 2500 payloads give batches of 1000, 1000 and 500.
        // Exactly 2000 payloads or an empty list add one empty pass, which the whitespace check
        // skips.
        for (var i = 0; i * 1000 <= payloads.Count; i++)
        {
            var data = payloads.Skip(i * 1000).Take(1000);
            // Each batch is sent as a single comma-joined string, one provider call per batch of
            // up to 1000 keys.
            var payload = string.Join(",", data);

            if (string.IsNullOrWhiteSpace(payload))
            {
                continue;
            }

            await m_LiveViewDataProvider.SaveSessionDevice(sessionId, payload);
        }
    }
}
