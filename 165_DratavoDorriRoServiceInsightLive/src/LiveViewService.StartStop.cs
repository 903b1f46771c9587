/*
 * Handles the start and stop requests of live view sessions, sharing session state through the
 * session storage. Start first authorizes the user, then takes one of three paths: it loads a
 * saved session's view, legend, device info and bulk data; it reuses a stored session with the
 * same id; or it asks the data provider for a new session and stores it. After the OK response, a
 * new session gets a summary that may push offline device payloads, and a saved session gets a
 * feed of the devices for the requested time. Stop removes the connection's session and answers ok
 * or inactive.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Security.Claims;
using System.Security.Principal;
using log4net;
using Dratavo.Comm;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using Landanix.Contracts;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
{
    private async Task Start(LiveViewMessage message)
    {
        int sessionId = message.SessionId;
        // A session counts as saved only with a nonzero id and state "saved", so session 0 with
        // state "saved" takes the live path.
        bool saved = sessionId != 0 && message.State == "saved";
        int viewType = message.ViewType;

        // View type 1 passes without any check, and the short-circuit skips the admin lookup in
        // that case.
        bool allowed = viewType == 1 || await this.m_AccessControlService.IsUserSystemAdmin(message.GetUserId());
        if (!allowed)
        {
            IEnumerable<string> features;
            if (saved)
            {
                features = ["LvSavedSessionViewAccess", "LvSavedSessionFullAccess"];
            }
            else
            {
                features = ["LvViewAccess", "LvViewFullAccess"];
            }

            // Saved sessions are checked against the saved-session resource and the session id,
            // while live sessions are checked against the live view resource and the ViewId.
            allowed = await this.m_AccessControlService.IsUserAllowedFeature(
                message.GetUserClaimIdentity(),
                saved ? ResourceType.LiveViewSavedSession : ResourceType.LiveView,
                saved ? sessionId : message.ViewId,
                features);
        }

        if (!allowed)
        {
            message.SendUnauthorizedResponse();
            return;
        }

        this.m_Logger.Info(message.Connection + ": LiveView service Start(" + message.ViewId + ", " + message.SessionId + ")");

        // View stays null unless a new session is created, so the session built below holds a null
        // View on the saved path.
        string view = null;
        bool isNew = false;
        LiveViewSession session = new LiveViewSession(message.Connection, sessionId, view, saved);

        if (saved)
        {
            this.m_Logger.Info(message.Connection + ": LiveView get saved session (" + sessionId + "). generating data.");

            // The tuple items are the view, the legend JSON and the device info JSON, in that
            // order.
            var dataTuple = await this.m_LiveViewDataProvider.GetSavedSession(sessionId);
            EncodeView(message, dataTuple.Item1);

            LiveViewMessage legend = LiveViewMessage.FromJson(dataTuple.Item2);
            LiveViewMessage devices = LiveViewMessage.FromJson(dataTuple.Item3);

            message.LegendInfo = legend.LegendInfo;
            message.DeviceInfo = devices.DeviceInfo;

            this.m_SessionStorage.StoreSession(session);
            string bulk = await this.m_LiveViewDataProvider.GetSavedSessionDeviceBulkData(sessionId);

            var savedSession = new LiveViewSavedSession(sessionId, bulk, this.m_Logger);

            this.m_SessionStorage.StoreSavedSession(savedSession);
        }
        else
        {
            LiveViewSession oldSession;
            // When a session with this id is already stored, its view is encoded again and its
            // activity time is refreshed; the session object built above is not stored.
            if (this.m_SessionStorage.TryGetValue(sessionId, out oldSession))
            {
                EncodeView(message, oldSession.View);
                this.FilterMessageDevices(message);
                oldSession.LastActivity = DateTime.Now;
            }
            else
            {
                Guid user = message.GetUserId();
                Guid appInstance = this.GetAppInstanceId();

                LiveViewMessage filter = new LiveViewMessage() { Filter = message.Filter };

                (int newSessionId, string newView, string newLegend, string newDeviceInfo) = viewType switch
                {
                    0 => await this.m_LiveViewDataProvider.NewSession(message.ViewId, user, appInstance, message.MCId, viewType, null, null),
                    _ => await this.m_LiveViewDataProvider.NewSession(message.ViewId, user, appInstance, message.MCId, viewType, filter.ToJson(), message.ProfileId)
                };

                sessionId = newSessionId;
                view = newView;
                LiveViewMessage legend = LiveViewMessage.FromJson(newLegend);
                LiveViewMessage deviceInfo = LiveViewMessage.FromJson(newDeviceInfo);

                // The message carries the new id, so both the response and SendLvSummary use it.
                message.SessionId = sessionId;

                EncodeView(message, view);

                message.LegendInfo = legend.LegendInfo;
                message.DeviceInfo = deviceInfo.DeviceInfo;
                message.ViewType = viewType;

                this.m_Logger.Info(message.Connection + ": LiveView session (" + sessionId + ") created");

                session.LastActivity = DateTime.Now;
                session.ShowOfflineDevices = message.OfflineDevices == 1;
                this.FilterMessageDevices(message);
                session.View = view;
                session.SessionId = sessionId;
                // Every field is set before the session is stored, so readers of the storage never
                // see a session without its view or id.
                this.m_SessionStorage.StoreSession(session);
                isNew = true;
            }
        }

        // The OK response goes out before the summary or feed, so the client gets it first.
        message.SendOkResponse();
        if (isNew)
        {
            await this.SendLvSummary(message);
        }

        LiveViewSavedSession savedSessionData;
        // Only saved sessions get the initial feed, looked up by the unchanged session id.
        if (saved && this.m_SessionStorage.TryGetSavedSession(sessionId, out savedSessionData))
        {
            LiveViewMessage feed = new LiveViewMessage()
            {
                Type = "Feed",
                Mode = "notify",
                Status = "ok",
                State = "saved",
                SessionId = session.SessionId,
                Style = message.Style,
            };

            // The device list comes from the saved bulk data at the slice for message.Time.
            LiveViewMessage deviceList = LiveViewMessage.FromJson(
                savedSessionData.GetDevicesDispTimeSlice(message.Time)
            );
            feed.DeviceList = deviceList.DeviceList;

            session.WebSocket.Send(feed);
        }
    }

    private async Task Stop(LiveViewMessage message)
    {
        this.m_Logger.Info(message.Connection + ": LiveView service Stop()");

        // The state is set to "off" in both cases, and an inactive response is sent when no
        // session was removed.
        bool stopped = await this.RemoveSession(message.Connection);

        message.State = "off";
        if (stopped)
        {
            message.SendOkResponse();
        }
        else
        {
            message.SendInactiveResponse();
        }
    }

    private async Task SendLvSummary(LiveViewMessage message)
    {
        // Offline device payloads are only requested when OfflineDevices is 1, and a null MCId
        // falls back to 1.
        if (message.OfflineDevices == 1)
        {
            ClaimsIdentity user = message.GetUserClaimIdentity();

            IEnumerable<string> addOfflineDevs = await this.LiveViewClientPositionCoordinator.StartSession(
                message.MCId ?? 1,
                message.SessionId,
                message.Filter,
                message.DeviceInfo,
                user
            );

            // The payloads are dropped if the session has left storage while StartSession was
            // running.
            if (this.m_SessionStorage.TryGetValue(message.SessionId, out var session))
            {
                this.SendPayloads(session.WebSocket, addOfflineDevs);
            }
        }
    }

    private async Task<ILiveViewLandanixService> TryGetLandanixByDeviceId(string deviceId)
    {
        int landanixId = await this.m_LiveViewDataProvider.TryGetDeviceLandanixId(deviceId);
        // -1 marks an unknown device, which is logged, and the method returns null without asking
        // GetLandanix.
        if (landanixId == -1)
        {
            this.m_Logger.Error("TryGetLandanixByDeviceId(): failed to find device " + deviceId);
            return null;
        }

        return this.GetLandanix(landanixId);
    }
}
