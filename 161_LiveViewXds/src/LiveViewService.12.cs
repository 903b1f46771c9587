/*
 * Handles save requests that arrive as LiveViewMessage objects: agent-permission and LiveView
 * config bundles, device flags, saved sessions and views. Four of the five handlers first check
 * IsAuthorized for a resource type and send an unauthorized response if refused. They then persist
 * through dataProvider and write role permissions through accessControl, keyed by the id the store
 * returns. SaveDeviceFlags and Save need an active session found in sessions by the message's
 * connection, refresh its LastActivity, and otherwise send an inactive response. Results are
 * pushed to other XDS or Landanix servers, and each handler answers the message itself.
 */
namespace LiveView.Xds
{
    using Dratavo.Utilities;
    using Dratavo.ValraNix.Framework.Core;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Security.Claims;
    using System.Security.Cryptography;
    using log4net;
    using MobiControl;
    using MobiControl.Implementation;
    using Dratavo.Comm;
    using Dratavo.HelpDesk.Framework.Protocols;
    using Dratavo.HelpDesk.Framework.Communication.XdsComms;
    using Dratavo.MobiControl.DataTypes.Network;
    using Dratavo.MobiControl.DataTypes;
    using Models;
    using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
    using Dratavo.DorriRo.Framework.Connections;
    using Dratavo.DorriRo.Framework.Session.Services;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using Configuration;
    using Dratavo.ValraNix.Framework.RestApi;
    using Dratavo.DorriRo.Framework.Connections.Common;
    using Dratavo.HelpDesk.Framework.XdsClient;
    using Dratavo.HelpDesk.Framework.XdsClient.Sessions;
    using Dratavo.HelpDesk.Framework.XdsClient.MobiControl;
    using Dratavo.HelpDesk.Framework.Session;
    using Dratavo.HelpDesk.Framework.Session.Services;
    using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
    using Dratavo.ValraNix.Framework.Security;
    using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
    using Dratavo.DorriRo.Framework.MobiControl.Client;
    using Landanix.Contracts;
    using Result = Dratavo.Comm.Protocol.Result;
    using Dratavo.Comm.Connection.Session;
    using ResourceType = Dratavo.HelpDesk.Framework.Security.Models.AccessControl.ResourceType;
    using Dratavo.HelpDesk.Framework.Security;
    using Microsoft.Data.SqlClient;
    using Dratavo.ValraNix.Framework.Configuration;
    using Dratavo.MobiControl.Contracts.PublicApi;
    using Dratavo.MobiControl.DataTypes.Location;
    using Dratavo.DorriRo.LocationService.Hosting.Client;
    using Dratavo.DorriRo.LocationService.Framework.Contracts;
    using Dratavo.DorriRo.LocationService.Framework.Contracts.Business;
    using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
    using Dratavo.ValraNix.Service.Contracts.OnPremise.Alerts;
    using Web.Client.Security;
    using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Injectables;
    using Dratavo.DorriRo.Framework.CommConnections.Common.Injectables;

    internal sealed partial class LiveViewService :
            ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        /// <summary>
        /// Stores a bundle of kind 12 after rebuilding the fdConf section of AgentConfig from the
        /// message's Fd fields. When ApPasswordExists is true, the Ccp value is read back from the
        /// bundle already stored for this user and ProfileId and carried into the new
        /// configuration.
        /// </summary>
        private async Task SaveAgentPermissionsConfigBundle(LiveViewMessage message)
        {
            if (await IsAuthorized(ResourceType.AgentPermissionsConfig, LiveViewService.GetIdentity(message), message))
            {
                logger.Info($"{message.Connection}: LiveView service SaveAgentPermissionsConfigBundle()");
                JsonNode jsonNode = null;
                // Only in this branch is the stored bundle fetched. Otherwise jsonNode stays null
                // and no stored Ccp is copied.
                if (message.ApPasswordExists == true)
                {
                    Guid userId = LiveViewService.GetUserId(message);
                    logger.Info($"{message.Connection}: LiveView service GetAgentPermissionsConfigBundleById()");
                    // The stored result goes through HandleXml and then FromJson. Unboxing
                    // AgentConfig to JsonElement throws if it is null; the ! only silences
                    // nullable warnings.
                    JsonElement jsonElement = (JsonElement)LiveViewMessage.FromJson(LiveViewMessage.HandleXml(await this.dataProvider.GetBundleById(userId, message.ProfileId, 12))).AgentConfig!;
                    // Walks AgentConfig to fdConf and then Ccp. A missing fdConf gives null, so
                    // indexing Ccp on it throws.
                    jsonNode = JsonNode.Parse(jsonElement.GetRawText())!.AsObject()["fdConf"]!["Ccp"];
                }
                FindDeviceConfiguration findDeviceConfiguration = new FindDeviceConfiguration(message.FdPassword, message.FdHuntAllowed, message.FdSearchAllowed, message.FdLogoff, message.FdFilter!, message.FdAttributes!);
                if (jsonNode != null)
                {
                    // Rebuilds Ccp from the five stored fields Nf, Uu, O, Kxq and Md. O and Kxq
                    // are parsed from their text with Convert.ToInt32, so a non-numeric value
                    // throws FormatException.
                    findDeviceConfiguration.Ccp = new FindDeviceConfiguration.HashedPassword(jsonNode["Nf"]!.ToString(), jsonNode["Uu"]!.ToString(), Convert.ToInt32(jsonNode["O"]!.ToString()), Convert.ToInt32(jsonNode["Kxq"]!.ToString()), jsonNode["Md"]!.ToString());
                }
                JsonElement jsonElement2 = (JsonElement)message.AgentConfig!;
                JsonObject jsonObject = JsonNode.Parse(jsonElement2.GetRawText())!.AsObject();
                // If Ccp is still null at this point, fdConf is written as JSON null rather than
                // as the serialized configuration.
                jsonObject["fdConf"] = ((findDeviceConfiguration.Ccp == null) ? null : JsonSerializer.SerializeToNode(findDeviceConfiguration));
                // Writes the rewritten config back onto message so that the bundle copy below
                // picks it up.
                message.AgentConfig = JsonSerializer.SerializeToElement(jsonObject);
                // Copies only the bundle fields and forces IsEnabled to true, so other request
                // fields never reach the store.
                LiveViewMessage liveViewMessage = new LiveViewMessage
                {
                    ProfileName = message.ProfileName,
                    ProfileId = message.ProfileId,
                    Filter = message.Filter,
                    AgentConfig = message.AgentConfig,
                    McConnectionId = message.McConnectionId,
                    PlatformId = message.PlatformId,
                    IsEnabled = true
                };
                // SetBundle returns the bundle id as an object. It is converted once for the
                // role-permission update and once for BId in the response.
                object obj = await this.dataProvider.SetBundle(liveViewMessage.ToJson(), 12);
                // Permissions are written after the bundle exists because they are keyed by its
                // id.
                await this.accessControl.UpdateResourcesRolePermissions(Convert.ToInt32(obj), ResourceType.AgentPermissionsConfig, message.RolePermissions);
                message.BId = Convert.ToInt32(obj);
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        /// <summary>
        /// Has no authorization check, only the active-session check. dataProvider.SaveDeviceFlags
        /// returns a tuple: Item1 is sent back as FlagSumIdx, Item2 as FlagInfo, and Item3 lists
        /// pairs for forwarding to other XDS servers.
        /// </summary>
        private async Task SaveDeviceFlags(LiveViewMessage message)
        {
            logger.Info($"{message.Connection}: LiveView service SaveDeviceFlags()");
            LiveViewSession liveViewSession;
            if (!this.sessions.TryGetValue(message.Connection, out liveViewSession))
            {
                logger.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
            }
            else
            {
                liveViewSession.LastActivity = DateTime.Now;
                LiveViewMessage liveViewMessage = new LiveViewMessage
                {
                    FlagInfo = message.FlagInfo
                };
                (int, string, string) value = await this.dataProvider.SaveDeviceFlags(message.DeviceId, liveViewMessage.ToJson());
                message.FlagInfo = value.Item2;
                message.FlagSumIdx = value.Item1;
                // Updates this host with all local session ids before the OK response. Other hosts
                // are updated after the response has been sent.
                this.UpdateLiveViewFlags(message.DeviceId, value.Item1, this.sessions.SessionIds);
                message.SendOkResponse();
                if (!string.IsNullOrEmpty(value.Item3))
                {
                    // Item3 uses braces, so they are swapped for brackets before parsing. For
                    // example, "{{1,5},{2,7}}" becomes "[[1,5],[2,7]]", which deserializes to
                    // int[][].
                    int[][] entries =
                        JsonSerializer.Deserialize<int[][]>(value.Item3.Replace('{', '[').Replace('}', ']'));

                    // Groups the second value of each pair under its first value, which is a host
                    // id. For example, [[1,5],[1,6],[2,7],[1,5]] gives {1:{5,6}, 2:{7}}; the
                    // repeated pair collapses in the set.
                    Dictionary<int, HashSet<int>> xdsEntries = new Dictionary<int, HashSet<int>>();
                    for (int i = 0; i < entries.Length; i++)
                    {
                        int[] entry = entries[i];
                        // Null entries and entries with fewer than two items are skipped. Items
                        // after the second are ignored.
                        if (entry != null && entry.Length >= 2)
                        {
                            HashSet<int> deviceEntries;
                            if (xdsEntries.TryGetValue(entry[0], out deviceEntries))
                            {
                                deviceEntries.Add(entry[1]);
                            }
                            else
                            {
                                xdsEntries[entry[0]] = new HashSet<int>(){entry[1]};
                            }
                        }
                    }

                    foreach (KeyValuePair<int, HashSet<int>> entry in xdsEntries)
                    {
                        if (this.hostRegistry.CurrentHost.HostId != entry.Key)
                        {
                            IXdsServerCommands xdsServer = xdsServers.GetXdsServer(entry.Key);
                            if (xdsServer != null)
                            {
                                xdsServer.UpdateLiveViewFlags(message.DeviceId, value.Item1, entry.Value);
                            }
                            else
                            {
                                // A missing server is only logged, and the loop goes on to the
                                // remaining hosts.
                                logger.Error($"{message.Connection}: XDS connection to server {entry.Key} not found");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like SaveAgentPermissionsConfigBundle but stores bundle kind 11. AgentConfig is
        /// stored exactly as received, with no fdConf rewriting.
        /// </summary>
        private async Task SaveLvConfigBundle(LiveViewMessage message)
        {
            if (await IsAuthorized(ResourceType.LiveViewConfig, LiveViewService.GetIdentity(message), message))
            {
                logger.Info($"{message.Connection}: LiveView service SaveLvConfigBundle()");
                LiveViewMessage liveViewMessage = new LiveViewMessage
                {
                    ProfileName = message.ProfileName,
                    ProfileId = message.ProfileId,
                    Filter = message.Filter,
                    AgentConfig = message.AgentConfig,
                    McConnectionId = message.McConnectionId,
                    PlatformId = message.PlatformId,
                    IsEnabled = true
                };
                object obj = await this.dataProvider.SetBundle(liveViewMessage.ToJson(), 11);
                await this.accessControl.UpdateResourcesRolePermissions(Convert.ToInt32(obj), ResourceType.LiveViewConfig, message.RolePermissions);
                message.BId = Convert.ToInt32(obj);
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        /// <summary>
        /// Saves the active session under SessionName when IsSaved is false. An already saved
        /// session only gets its SessionId and an OK response. The user id is read before
        /// authorization runs.
        /// </summary>
        private async Task Save(LiveViewMessage message)
        {
            Guid userId = LiveViewService.GetUserId(message);
            if (await this.IsAuthorized(ResourceType.SavedSession, LiveViewService.GetIdentity(message), message))
            {
                logger.Info($"{message.Connection}: LiveView service Save(${message.SessionName})");
                LiveViewSession liveViewSession;
                if (!this.sessions.TryGetValue(message.Connection, out liveViewSession))
                {
                    this.logger.Error($"{message.Connection}: LiveView service error: No active session");
                    message.SendInactiveResponse();
                }
                else if (!liveViewSession.IsSaved)
                {
                    liveViewSession.LastActivity = DateTime.Now;
                    // SaveSession returns a tuple. Item1 is the new saved-session id, and Item2 is
                    // the resource id whose LiveViewWindow role permissions are copied onto it.
                    var bytes = await this.dataProvider.SaveSession(userId, liveViewSession.SessionId, message.SessionName);
                    message.SessionId = liveViewSession.SessionId;
                    message.SavedSessionId = bytes.Item1;
                    IEnumerable<MobiControlConnectionRole> mobiControlConnectionRoles = await this.accessControl.GetResourceRolePermissions(ResourceType.LiveViewWindow,bytes.Item2);
                    // Keeps the first entry for each RoleId, so duplicate roles yield one update.
                    // Permission Id 68 maps to 71 and every other id maps to 70, keeping
                    // IsAllowed. For example, {68 allowed, 69 denied} becomes {71 allowed, 70
                    // denied}. The query is deferred and runs when UpdateResourcesRolePermissions
                    // enumerates it.
                    IEnumerable<UpdateResourceRolesEntity> updateResourceRoleEntities = from r in mobiControlConnectionRoles
                        group r by r.RoleId into r
                        select r.First() into r
                        select new UpdateResourceRolesEntity
                        {
                            RoleId = r.RoleId,
                            Permissions = from p in r.Permissions
                                select new PermissionUpdate
                                {
                                    Id = p.Id == 68 ? 71 : 70,
                                    IsAllowed = p.IsAllowed
                                }
                        };
                    await this.accessControl.UpdateResourcesRolePermissions(bytes.Item1, ResourceType.SavedSession,updateResourceRoleEntities);

                    // Reloads the user's saved-session list into message before serializing it, so
                    // the broadcast payload includes the new list.
                    string obj = await this.dataProvider.GetSavedSessionList(userId);
                    message.SavedList = LiveViewMessage.FromJson(obj).SavedList;
                    string payload = message.ToJson();
                    // Sends the same payload to every Landanix server with commands.LVMessage. The
                    // calls are not awaited, and the OK response follows them.
                    this.ForEachLandanixServer(delegate(int landanixId, ILiveViewLandanixService landanixServer)
                    {
                        landanixServer.SendLiveViewMessage_Async(commands.LVMessage, payload, landanixId, hostRegistry, serverContext);
                    });
                    message.SendOkResponse();
                }
                else
                {
                    liveViewSession.LastActivity = DateTime.Now;
                    message.SessionId = liveViewSession.SessionId;
                    message.SendOkResponse();
                }
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        /// <summary>
        /// Copies the view fields into a new message with CopyView and stores that copy, not the
        /// whole request. The id returned by SaveView keys the LiveViewWindow role permissions, but
        /// it is not placed on the response.
        /// </summary>
        private async Task SaveView(LiveViewMessage message)
        {
            if (await IsAuthorized(ResourceType.LiveViewWindow, LiveViewService.GetIdentity(message), message))
            {
                logger.Info($"{message.Connection}: LiveView service SaveView({message.ViewId}, {message.ViewName})");
                LiveViewMessage liveViewMessage = new LiveViewMessage();
                LiveViewService.CopyView(liveViewMessage, message);
                string liveViewMessageJson = liveViewMessage.ToJson();
                // A ViewId or ViewVersion of 0 is passed as null. For example, ViewId 0 passes no
                // id, while ViewId 5 and ViewVersion 3 pass 5 and 3.
                int id = await this.dataProvider.SaveView(liveViewMessageJson, (liveViewMessage.ViewId == 0) ? default(int?) : new int?(liveViewMessage.ViewId), (liveViewMessage.ViewVersion == 0) ? default(int?) : new int?(liveViewMessage.ViewVersion), message.IsDynamic);
                await this.accessControl.UpdateResourcesRolePermissions(id, ResourceType.LiveViewWindow, message.RolePermissions);
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }
    }
}
