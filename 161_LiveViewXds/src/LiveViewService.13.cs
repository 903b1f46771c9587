/*
 * Handles LiveView requests: saving view drafts with role permissions, stopping a view, answering
 * feed requests, starting or resuming sessions, and saving shared-topic bundles. Start picks one
 * of three paths: replaying a saved session, resuming a session already held by
 * _liveViewActiveManager, or creating a new session through _landanixReportDataProvider. Later
 * steps, such as SetPositionSessionSettings, find the session again through the active manager, so
 * it must be stored there first. Replies go back either on the request message or on the session's
 * WebSocket, and Start sends its OK reply before any follow-up data.
 */
using LiveView.Xds.Database;
using LiveView.Xds.Helpers;
using LiveView.Xds.Models;
using LiveView.Xds.Helpers.Calculations;
using LiveView.Xds.Helpers.Calculations.Algorithms;
using LiveView.Xds.Helpers.Heatmaps;
using LiveView.Xds.SqlParser.Normalization;
using LiveView.Xds.SqlParser.Processor;
using LiveView.Xds.SqlParser.Utils;
using Dratavo.Agilis.LiveView;
using Dratavo.Agilis.LiveView.Model;
using Dratavo.Agilis.DorriRo.Utils.Common;
using Dratavo.Comm;
using Dratavo.Comm.Protocol.V2.Connections;
using Dratavo.Comm.Protocol.V2.Handlers;
using Dratavo.Comm.Protocol.V2.Messages;
using Dratavo.Comm.Protocol.V2.Messages.DataMessages;
using Dratavo.Agilis.DorriRo.Utils.Database;
using Dratavo.Agilis.DorriRo.Utils.Common.ComponentName;
using Dratavo.HelpDesk.Common.Contract.Concurrency;
using Dratavo.HelpDesk.Common.Contract.Concurrency.Locks;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Dratavo.HelpDesk.Framework.Utilities.Connection.Http;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.DataTypes.MessageRouter.Agilis;
using Dratavo.MobiControl.DataTypes.MessageRouter.Contracts.LiveView;
using Dratavo.MobiControl.DataTypes.MessageRouter.Contracts.LiveView.Heatmaps;
using Dratavo.MobiControl.Installation;
using Dratavo.Utilities.Services;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Hosting.Client;
using Dratavo.DorriRo.XdsService.BulkData;
using Dratavo.DorriRo.XdsService.Session;
using Dratavo.DorriRo.XdsService.Utils;
using System;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using Landanix.Contracts;
using Dratavo.HelpDesk.Framework.RestApi.Models.V2.LiveView.DevicePositions;
using LiveView.Xds.Models.SearchClicks;
using System.Net.Http;
using Dratavo.DorriRo.XdsService.HttpFilter;
using Dratavo.MobiControl.Contracts.PublicApi;
using Microsoft.Data.SqlClient;
using System.Collections.Concurrent;
using System.Net.Http.Json;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using DratavoWifi = Dratavo.HelpDesk.Common.Contract.LiveView.Wifi;
using Dratavo.MobiControl.MDMConnector.DataTypes;
using Dratavo.DorriRo.XdsService.Utils.Script;

namespace LiveView.Xds
{
    internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        public async Task StartView(LiveViewMessage message)
        {
            if (await IsAccessAllowed(ResourceType.LiveView, GetClaimsIdentity(message), message))
            {
                _log.Info($"{message.Connection}: LiveView service SaveViewDraft({message.ViewId}");
                
                // The draft is serialized from a copy made without settings, so the request
                // message itself is left as it is.
                var newMessage = new LiveViewMessage();
                CopyMessageWithoutSettings(newMessage, message);
                
                var view = newMessage.ToJson();
                // A ViewId or ViewVersion of 0 is passed as null. For example, ViewId 0 with
                // ViewVersion 3 sends (view, null, 3).
                var id = await _landanixReportDataProvider.SaveViewDraft(view, (newMessage.ViewId != 0) ? newMessage.ViewId : null, (newMessage.ViewVersion != 0) ? newMessage.ViewVersion : null);
                // Role permissions are attached to the id returned by the save, not to
                // message.ViewId, so a draft saved with ViewId 0 still gets its permissions.
                await _securityProvider.UpdateResourcesRolePermissions(id, ResourceType.LiveView, message.RolePermissions);
                message.SendOkResponse();
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        public async Task StopView(LiveViewMessage message)
        {
            _log.Info($"{message.Connection}: LiveView service Stop()");

            // The boolean from StopLiveView decides the reply: true sends OK and false sends an
            // inactive reply.
            var shouldResponseOk = await StopLiveView(message.Connection);

            // State is set to "off" before either reply is sent.
            message.State = "off";
            if (shouldResponseOk)
            {
                message.SendOkResponse();
            }
            else
            {
                message.SendInactiveResponse();
            }            
        }

        public async Task Feed(LiveViewSession session, LiveViewMessage message)
        {
            var response = new LiveViewMessage
            {
                Type = "Feed",
                Mode = "resp",
                Status = "ok",
                State = "resp",
                SessionId = session.SessionId,
                Style = message.Style
            };
            // The response goes through SendFeed first, and only after that finishes is it
            // serialized and sent on the session's socket.
            await SendFeed(response, message.DeviceId);
            session.WebSocket.Send(response.ToJson());
        }

        public async Task Start(LiveViewMessage message)
        {
            // Both checks must pass: the general AccessLV check and the feature check for this
            // particular ViewId. Failing either one sends an unauthorized reply.
            if (await _accessControlService.IsUserAllowed(GetClaimsIdentity(message), new[] { "AccessLV" })
                && await _accessControlService.IsUserAllowedFeature(GetClaimsIdentity(message), ResourceType.LiveView, message.ViewId, new[] { "LvViewAccess", "LvViewFullAccess" }))
            {
                _log.Info($"{message.Connection}: LiveView service Start({message.ViewId}, {message.SessionId})");

                var isRestore     = false;
                string sessionId = default;
                var requestSessionId = message.SessionId;
                // A request counts as a saved session only when its SessionId is non-zero and its
                // State is exactly "saved". A non-zero id with any other state falls through to
                // the active-session lookup.
                var isSavedSession = requestSessionId != 0 && message.State == "saved";
                // At this point sessionId is still default. The new-session path fills in View and
                // SessionId later.
                var session = new LiveViewSession(message.Connection , requestSessionId, sessionId, isSavedSession);
                if (isSavedSession)
                {
                    _log.Info($"{message.Connection}: LiveView get saved session ({requestSessionId}). generating data.");
                    var (view, legendInfo, deviceInfo) =
                        await _landanixReportDataProvider.GetSavedSession(requestSessionId);
                    CopyMessageWithoutSettings(message, view);
                    var deserializedLegendInfo = LiveViewMessage.FromJson(legendInfo);
                    var deserializedDeviceInfo = LiveViewMessage.FromJson(deviceInfo);
                    message.LegendInfo = deserializedLegendInfo.LegendInfo;
                    message.DeviceInfo = deserializedDeviceInfo.DeviceInfo;

                    // The session is stored before its bulk device data is loaded. The
                    // saved-session data is then stored separately under the same
                    // requestSessionId, which the check after the OK reply looks up.
                    _liveViewActiveManager.StoreSession(session);
                    var deviceBulkDataString = await _landanixReportDataProvider.GetSavedSessionDeviceBulkData(requestSessionId);
                    var savedSessionDevicesData = new LiveViewSavedSession(requestSessionId, deviceBulkDataString, _log);
                    _liveViewActiveManager.StoreSavedSession(savedSessionDevicesData);
                }
                else if (_liveViewActiveManager.TryGetValue(requestSessionId, out var viewSession))
                {
                    CopyMessageWithoutSettings(message, viewSession.View);
                    AssigningOfflineDevicesToMessage(message);
                    viewSession.LastActivity = DateTime.Now;
                }
                else
                {
                    // The new-session path creates a session in the data provider and gets back
                    // its id, view, legend and device info.
                    var sessionCorrelationGuid = GetCorrelationGuid(message);
                    var sessionSiteGuid = GetSiteGuid();
                    int viewType = message.ViewType;
                    var newMessage = new LiveViewMessage
                    {
                        Filter = message.Filter,
                    };
                    string legendInfo;
                    string deviceInfo;
                    // View type 0 uses the shorter overload. Other types also pass a JSON message
                    // that holds only the Filter, along with message.ProfileId.
                    if (viewType == 0)
                    {
                        (requestSessionId, sessionId, legendInfo, deviceInfo) = await _landanixReportDataProvider.NewSession(message.ViewId, sessionCorrelationGuid, sessionSiteGuid, message.MCId, message.ViewType);
                    }
                    else
                    {
                        (requestSessionId, sessionId, legendInfo, deviceInfo) = 
                            await _landanixReportDataProvider.NewSession(
                                message.ViewId, sessionCorrelationGuid, sessionSiteGuid, message.MCId, 
                                message.ViewType, newMessage.ToJson(), message.ProfileId);
                    }
                    // The request's SessionId is replaced by the id the provider returns.
                    // Everything after this, including SetPositionSessionSettings, uses that new
                    // id.
                    message.SessionId = requestSessionId;
                    // The string returned alongside the id is copied into the message here and is
                    // also kept as session.View, which the resume path reads back later.
                    CopyMessageWithoutSettings(message, sessionId);
                    var deserializedLegendInfo = LiveViewMessage.FromJson(legendInfo);
                    var deserializedDeviceInfo = LiveViewMessage.FromJson(deviceInfo);
                    message.LegendInfo = deserializedLegendInfo.LegendInfo;
                    message.DeviceInfo = deserializedDeviceInfo.DeviceInfo;
                    _log.Info($"{message.Connection}: LiveView session ({requestSessionId}) created");
                    session.LastActivity = DateTime.Now;
                    // Offline devices are shown only when OfflineDevices equals 1; any other
                    // value, including 0, turns them off.
                    session.ShowOfflineDevices = message.OfflineDevices == 1;
                    AssigningOfflineDevicesToMessage(message);
                    session.View = sessionId;
                    session.SessionId = requestSessionId;                    
                    _liveViewActiveManager.StoreSession(session);
                    // isRestore is set only on this new-session path, so position settings are
                    // applied only to newly created sessions.
                    isRestore = true;
                }

                // The OK reply is sent before position settings and saved-session devices, so the
                // client gets it before any notify or device-list messages.
                message.SendOkResponse();

                if (isRestore)
                {
                    await SetPositionSessionSettings(message);
                }

                // This succeeds only if the saved-session data stored earlier on the saved path is
                // still present in the active manager.
                if (isSavedSession && _liveViewActiveManager.TryGetSavedSession(requestSessionId, out var savedSession))
                {
                    var savedSessionDevices = new LiveViewMessage
                    {
                        Type = "Feed",
                        Mode = "notify",
                        Status = "ok",
                        State = "saved",
                        SessionId = session.SessionId,
                        Style = message.Style
                    };
                    // Picks the devices that match the requested message.Time from the saved bulk
                    // data and sends them as a notify feed tagged "saved".
                    var currentTimeDevices = LiveViewMessage.FromJson(savedSession.GetDevicesDispTimeSlice(message.Time));
                    savedSessionDevices.DeviceList = currentTimeDevices.DeviceList;
                    session.WebSocket.Send(savedSessionDevices);
                }

                session = null;
            }
            else
            {
                message.SendUnauthorizedResponse();
            }
        }

        private async Task SetPositionSessionSettings(LiveViewMessage message)
        {
            // Nothing is done unless offline devices were requested, that is, OfflineDevices
            // equals 1.
            if (message.OfflineDevices == 1)
            {
                var claimsIdentity = GetClaimsIdentity(message);

                // A null MCId falls back to 1. The ids returned for the session's Filter and
                // DeviceInfo are sent as the offline device list.
                var landanixIds = await _positionCoordinator.StartSession(message.MCId ?? 1, message.SessionId, message.Filter, message.DeviceInfo, claimsIdentity);
                // The list is sent only if the session is still stored under message.SessionId;
                // otherwise it is dropped without an error.
                if (_liveViewActiveManager.TryGetValue(message.SessionId, out var liveViewSession))
                {
                    SendOfflineDevicesList(liveViewSession.WebSocket, landanixIds);
                }
            }
        }

        public async Task SetBundle(LiveViewMessage message)
        {
            _log.Info($"{message.Connection}: Shared Topics service SetBundle()");

            // create json for Agilis bundle
            var profileConfig = new LiveViewMessage()
            {
                TopicList = message.TopicList,
                TargetType = message.TargetType
            };

            // Wraps the bundle name, id, filter, connection and platform into one message, with
            // the topic list and target type nested as ProfileConfig, and always marks it enabled.
            var liveViewMessage = new LiveViewMessage
            {
                ProfileName = message.BName,
                ProfileId = message.BId,
                Filter = message.Filter,
                ProfileConfig = profileConfig,
                McConnectionId = message.MCId,
                PlatformId = message.PlatformId,
                IsEnabled = true
            };

            var json = liveViewMessage.ToJson();

            var id = await _landanixReportDataProvider.SetBundle(json, 10);

            // The id returned by the provider is written back into BId before the OK reply, so the
            // reply carries the stored bundle's id.
            message.BId = Convert.ToInt32(id);

            message.SendOkResponse();
        }

        private async Task<ILiveViewLandanixService> TryGetLandanixByDeviceId(string deviceId)
        {
            var landanixId = await _landanixReportDataProvider.TryGetDeviceLandanixId(deviceId);
            // A value of -1 from the provider means the device was not found. The failure is
            // logged and null is returned, so callers must check for null.
            if (landanixId == -1)
            {
                _log.Error("TryGetLandanixByDeviceId(): failed to find device " + deviceId);
                return null;
            }

            return GetLandanixService(landanixId);
        }
    }
}
