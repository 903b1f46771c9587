/*
 * Serves LiveView clients and relays their traffic to LANDANIX servers. Client messages arrive as
 * a raw stream or a JSON string, are parsed into LiveViewMessage and handed to
 * PassMessageToLandanix; LANDANIX replies come back through Feed, where device results may be
 * enriched before they are pushed to the session's web socket. Two pieces of state are shared
 * across these paths: m_SessionStorage, which finds sessions by connection or by session id, and
 * _landanixServices, the open LANDANIX channels keyed by connection id. When a connection closes,
 * a live session gets a Stop notification before it is removed from storage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.Utilities;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using Dratavo.DorriRo.LocationService.Hosting.Client;
using Dratavo.DorriRo.Service.Contracts.Location;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Controllers;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.DTO;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl;
using Landanix.Contracts;
using DeviceInfo = Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models.DeviceInfo;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

/// <summary>
/// This is a specialized Xds message handler, which handles incoming requests from the LiveView client, and
/// utilizes the LiveView framework
/// </summary>
internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
{
    #region Fields

    private const int DefaultInterval = 300;
    private const int DefaultTzOffset = 60;

    private readonly ILog m_Logger = LogManager.GetLogger(typeof(LiveViewService));

    private readonly ILiveViewSessionStorage m_SessionStorage;
    private readonly ILiveViewDataProvider m_LiveViewDataProvider;
    private readonly IDataWarehouseDataProvider m_DwDataProvider;
    private readonly IReadOnlyHostProvider m_HostProvider;
    private readonly ILocationClient m_LocationClient;
    /// <summary>
    /// Created with an initial and maximum count of 1, so at most one caller holds it at a time.
    /// </summary>
    private readonly SemaphoreSlim m_LocationClientLock = new(1, 1);
    private readonly ITokenGenerator m_ActivationTokenGenerator;
    private readonly ClaimsIdentity _identity;
    private readonly IXdsServiceClient m_XdsServiceClient;
    private readonly IMemoryCache m_cache;
    private readonly IAccessControlService m_AccessControlService;
    private readonly IXSightRoleService m_RoleService;
    /// <summary>
    /// The four names here also appear in m_Routes, where they map to GetXdsApiAsync;
    /// "GetAppSignature" maps there as well but is not in this list.
    /// </summary>
    private readonly List<string> m_LandanixServices = ["GetShTopBndLst", "GetShTopBnd", "DeleteShTopBnd", "SaveShTopBnd"];
    private readonly IMobiControlLocationClientFactory m_LocationClientFactory;
    private readonly IMobiControlLiveViewClientFactory m_MobiControlLiveViewClientFactory;
    private readonly CommTracerSettingsManager m_CommTracerSettingsManager;
    private readonly LiveViewApiSettings _liveViewApiSettings;
    private readonly IApiQueryParser _IApiQueryParser;
    private readonly IApiRequestBuilder _IApiRequestBuilder;
    private readonly ITowerInfoService _towerInfoService;
    /// <summary>
    /// Holds one channel per LANDANIX connection id. The connect and disconnect handlers add and
    /// remove entries, and OnConnectionClosed checks Count before sending Stop, so these paths
    /// touch it concurrently.
    /// </summary>
    private readonly ConcurrentDictionary<int, ILiveViewLandanixService> _landanixServices = new();
    private readonly IPositionCoordinator LiveViewClientPositionCoordinator;
    private readonly ITelemetryPublisher _telemetry;

    private readonly ILiveViewMessageHandler _liveViewMessageHandler;
    private readonly ILocToAddressService _locToAddressService;
    /// <summary>
    /// Looks up a handler by the message Type. It is built without a comparer, so matching is
    /// ordinal and case-sensitive: "getview" would not find the "GetView" entry.
    /// </summary>
    private readonly Dictionary<string, Func<LiveViewMessage, Task>> m_Routes;

    #endregion

    #region c-tor

    public LiveViewService(ILiveViewSessionStorage sessionStorage,
                           ILiveViewDataProvider dataProvider,
                           IDataWarehouseDataProvider dwDataProvider,
                           IReadOnlyHostProvider hostProvider,
                           ILocationClient locationClient,
                           ITokenGenerator tokenGenerator,
                           ClaimsIdentity identity,
                           IXdsServiceClient xdsServiceClient,
                           IMemoryCache memoryCache,
                           IAccessControlService accessControlService,
                           ILandanixServiceClient landanixServiceClient,
                           IPositionCoordinator positionCoordinator,
                           ITelemetryPublisher telemetry,
                           ITowerInfoService towerInfoService,
                           ILiveViewMessageHandler liveViewMessageHandler,
                           IXSightRoleService roleService,
                           IMobiControlLocationClientFactory mobiControlLocationClientFactory,
                           IMobiControlLiveViewClientFactory mobiControlLiveViewClientFactory,
                           CommTracerSettingsManager tracerManager,
                           LiveViewApiSettings liveViewApiSettings,
                           IApiQueryParser queryParser,
                           IApiRequestBuilder requestBuilder,
                           ILocToAddressService locToAddressService)
    {
        m_SessionStorage = sessionStorage;
        m_LiveViewDataProvider = dataProvider;
        m_DwDataProvider = dwDataProvider;
        m_HostProvider = hostProvider;
        m_LocationClient = locationClient;
        m_ActivationTokenGenerator = tokenGenerator;
        _identity = identity;
        m_XdsServiceClient = xdsServiceClient;
        m_cache = memoryCache;
        m_AccessControlService = accessControlService;
        LiveViewClientPositionCoordinator = positionCoordinator;
        _telemetry = telemetry;
        _towerInfoService = towerInfoService;
        _liveViewMessageHandler = liveViewMessageHandler;
        m_RoleService = roleService;
        m_LocationClientFactory = mobiControlLocationClientFactory;
        m_MobiControlLiveViewClientFactory = mobiControlLiveViewClientFactory;
        m_CommTracerSettingsManager = tracerManager;
        // This hook is static, so every LiveViewService constructed replaces it, and all
        // connections then trace through the most recent instance's tracer manager.
        ConnectionExtensions.TracerSendHook = tracerManager.LogWsToTracer;
        _liveViewApiSettings = liveViewApiSettings;
        _IApiQueryParser = queryParser;
        _IApiRequestBuilder = requestBuilder;
        _locToAddressService = locToAddressService;

        // Keys are the message Type values sent by clients and LANDANIX. Several types share one
        // handler, for example the XDS API and forwarding types.
        m_Routes = new()
                   {
                       { "GetView", ProcessGetLvViewByIdMessage },
                       { "GetFilterInfo", GetReferenceData },
                       { "SaveView", SaveView },
                       { "SaveViewDraft", SaveViewDraft },
                       { "RenameView", RenameView },
                       { "DuplicateView", DuplicateView },
                       { "DeleteView", DeleteView },
                       { "DeleteSavedSession", DeleteSavedSession },
                       { "Start", Start },
                       { "Stop", Stop },
                       { "Pause", SessionPause },
                       { "Resume", SessionResume },
                       { "Feed", ProcessFeed },
                       { "GetDeviceDetails", GetDeviceDetails },
                       { "GetTimeSlice", ProcessGetTimesliceMessage },
                       { "SaveSess", Save },
                       { "BuildTable", BuildDeviceTable },
                       { "GetDeviceTable", GetDeviceTable },
                       { "KeepAlive", KeepAlive },
                       { "SaveDevFlag", SaveDeviceFlags },
                       { "GetDevFlag", GetDeviceFlags },
                       { "GetLVCfgBndLst", ProcessGetLvBundleListMessage },
                       { "GetLVCfgBnd", ProcessGetLvBundleByIdMessage },
                       { "DelLVCfgBnd", DeleteLvConfigBundle },
                       { "SetLVCfgBnd", SaveLvConfigBundle },
                       { "GetFeed", GetFeed },
                       { "GetShTopBndLst", GetXdsApiAsync },
                       { "GetShTopBnd", GetXdsApiAsync },
                       { "GetAppSignature", GetXdsApiAsync },
                       { "DeleteShTopBnd", GetXdsApiAsync },
                       { "SaveShTopBnd", GetXdsApiAsync },
                       { "GetXTSchema", RequestAction },
                       { "GetDevicesByFilter", GetDevicesByFilter },
                       { "GetLVDefTopicInfo", ProcessGetLvDefaultTopicInfoMessage },
                       { "GetHover", ProcessGetHoverTextMessage },
                       { "Err", ProcessError },
                       { "NetTrkStart", ProcessUnsupported },
                       { "NetTrkStop", ProcessUnsupported },
                       { "NetTest", ProcessUnsupported },
                       { "GetHistoricalLocation", GetHistoricalLocation },
                       { "RefLoc", ForwardToXds },
                       { "GetViewByViewType", ProcessGetLvViewByViewTypeMessage },
                       { "GetAPCfgBndLst", GetAgentPermissionsConfigBundleList },
                       { "GetAPCfgBnd", GetAgentPermissionsConfigBundleById },
                       { "DelAPfgBnd", DeleteAgentPermissionsConfigBundle },
                       { "GetDeviceTarget", GetDeviceTarget },
                   };

        // Connections to the XDS contract must pass CommConnectionsHelper.EnsureAuthenticated,
        // while the indoor contract below is checked by ClientConnectionVerifier instead.
        ServiceChannelFactory.RegisterService<ILiveViewXdsService>(this, false, CommConnectionsHelper.EnsureAuthenticated);
        ServiceChannelFactory.RegisterService<ILiveViewIndoorService>(this,
                                                                      false,
                                                                      connection =>
                                                                      {
                                                                          ClientConnectionVerifier.EnsureClientConnection(connection);
                                                                      });

        // Runs synchronously, before the LANDANIX preparation is started on the next line.
        BuildDefTopics();
        // Preparing the LANDANIX services is started without being awaited, so the constructor returns
        // before it finishes.
        _ = PrepareLandanixLvServices();

        // The connect handler adds a channel and the disconnect handler removes it, which keeps
        // _landanixServices in step with the LANDANIX connections this client reports.
        landanixServiceClient.OnServerConnected += landanixServiceClient_OnServerConnected;
        landanixServiceClient.OnServerDisconnected += landanixServiceClient_OnServerDisconnected;

        positionCoordinator.OnResumeIndoorSession += LiveViewClientPositionCoordinator_OnResumeIndoorSession;
    }

    /// <summary>
    /// The tuple carries the LANDANIX connection id, used as the dictionary key, and the connection
    /// the channel is built on.
    /// </summary>
    private void landanixServiceClient_OnServerConnected(object _, (int ConnectionId, ICommConnection Connection) t)
    {
        var channel = ServiceChannelFactory.CreateChannel<ILiveViewLandanixService>(t.Connection, false);

        // The channel is registered before any Start messages are processed on it.
        channel.Register();
        // On each new LANDANIX connection, every unsaved session is re-announced with a Start notify so
        // the new server begins feeding them. Saved sessions are not replayed.
        foreach (var session in m_SessionStorage.GetAll().Where(s => !s.IsSaved))
        {
            var startMessage = new LiveViewMessage
                               {
                                   Type = "Start",
                                   Mode = "notify",
                                   SessionId = session.SessionId,
                               };

            // The session's stored View is given to PrepareSession before serialization, so
            // whatever it sets on the Start message is part of the JSON sent below.
            PrepareSession(startMessage, session.View);

            var json = startMessage.ToJson();
            channel.Process(json);
        }

        // The indexer adds the channel or replaces an existing one with the same id. The channel
        // is stored only after the replay loop, so it is not in the dictionary while the Start
        // messages are sent.
        _landanixServices[t.ConnectionId] = channel;
        m_Logger.Info($"LiveView connected to LANDANIX {t.ConnectionId} @ {t.Connection.DataLink.RemoteEndPoint}");
    }

    private void landanixServiceClient_OnServerDisconnected(object _, int id)
    {
        // The removed channel is discarded. An id that is not present is a no-op.
        _landanixServices.TryRemove(id, out var _);
        m_Logger.Info($"LiveView disconnected from LANDANIX {id}");
    }

    #endregion

    #region IProtocolHandler

    /// <inheritdoc/>
    public void OnClosed(IConnection connection)
    {
        // Fire-and-forget: this returns at once, and exceptions thrown by OnConnectionClosed are
        // not observed here.
        _ = OnConnectionClosed(connection);
    }

    /// <inheritdoc/>
    public void OnConnected(IConnection connection)
    {
    }

    /// <inheritdoc/>
    public bool Process(IConnection connection, Stream stream)
    {
        if (stream is null)
        {
            // A null stream is rejected before any reading or tracing is done.
            throw new ArgumentNullException(nameof(stream));
        }

        // Reads from the current position to the end. The stream must support Length; for example,
        // with Length 1000 and Position 200, 800 bytes are read.
        var bytes = StreamExtensions.ReadBytes(stream, (int)(stream.Length - stream.Position));
        var text = Encoding.UTF8.GetString(bytes.Array, 0, bytes.Count);
        // The raw text is traced before it is parsed, so a payload that fails in FromJson still
        // appears in the trace.
        m_CommTracerSettingsManager.LogWsToTracer(text, CommDebugMsg.DebugFlags.LvMsgHnd, connection);
        var message = LiveViewMessage.FromJson(text);

        // The originating connection is attached so later handlers can reply on it and use it to
        // look up the session.
        message.Connection = connection;

        // The message is handed off without waiting, and true is returned whatever the outcome of
        // that hand-off.
        _ = PassMessageToLandanix(message);
        return true;
    }

    #endregion

    #region XdsService

    /// <summary>
    /// Only forwards to CreateLiveViewSession, passing azureToken ahead of the waiting times. The
    /// optional arguments default to null or false.
    /// </summary>
    public async Task<string> ApiQuery(string query,
                                 IPrincipal user,
                                 Dictionary<string, int> waitingTimes = null,
                                 bool includeOffline = false,
                                 string azureToken = null)
    {
        return await CreateLiveViewSession(query, user, azureToken, waitingTimes, includeOffline);
    }

    /// <summary>
    /// Method to process LiveView message from client.
    /// </summary>
    /// <param name="liveViewPayload">LiveView Message from LiveView Client.</param>
    public Task Process(string liveViewPayload)
    {
        // Unlike the stream overload, this overload attaches no Connection to the parsed message.
        var inboundMessage = LiveViewMessage.FromJson(liveViewPayload);

        return PassMessageToLandanix(inboundMessage);
    }

    /// <summary>
    /// Method to process LiveView message from LANDANIX.
    /// </summary>
    /// <param name="sessionId">LiveView session id from client.</param>
    /// <param name="liveViewPayload">LiveView Message from LiveView Client.</param>
    public async Task Feed(int sessionId, string liveViewPayload)
    { 
        // Feed messages for an unknown session id are logged and dropped.
        if (!m_SessionStorage.TryGetValue(sessionId, out var session))
        {
            m_Logger.Error($"LiveView: Error processing Feed message, session {sessionId} not found");
            return;
        }

        // API sessions have no browser to push to. Their LANDANIX responses are collected on the
        // session and read back by ApiQuery through WaitForResultAsync.
        if (session.IsApiSession)
        {
            session.AddLandanixResponse(liveViewPayload);
            return;
        }

        var msg = LiveViewMessage.FromJson(liveViewPayload);

        // Both the mode and the exact style string must match; any other style, including one with
        // different spacing, takes the later branches.
        bool isSingleDevice = msg.Mode == "resp" && msg.Style == "all,all,dev";

        if (isSingleDevice)
        {
            var devIds = GetDeviceIds(msg).ToList();

            // With zero or several device ids, flags cannot be tied to one device, so the payload
            // goes out unchanged.
            if (devIds.Count != 1)
            {
                session.WebSocket.Send(liveViewPayload);
                return;
            }

            var deviceId = devIds[0];
            // Flags are added for the user found from the session's web socket, and the modified
            // message is re-serialized before it is sent.
            await AddFlagsToSingleDevice(msg, deviceId, GetUserId(session.WebSocket));
            session.WebSocket.Send(msg.ToJson());
            return;
        }

        // Device lists arrive either as a response or as an unsolicited notify, and both are
        // enriched the same way.
        bool isDeviceList = msg.Mode == "resp" || msg.Mode == "notify";

        if (isDeviceList && msg.DeviceList is not null && msg.Style == "0,xdisp,dev")
        {
            // After FromJson, DeviceList must hold a JsonElement here; any other runtime type
            // makes this cast throw InvalidCastException.
            var deviceInfoList = JsonSerializer.Deserialize<List<DeviceInfo>>((JsonElement)msg.DeviceList);

            foreach (var deviceInfo in deviceInfoList)
            {
                // Only topics whose TopicId is 96 are rewritten. A device without a TopicList
                // yields an empty sequence instead of null.
                var topicsWithBand = deviceInfo.TopicList?.Where(t => t.TopicId == 96) ?? Array.Empty<TopicItem>();

                foreach (var topicWithBand in topicsWithBand)
                {
                    foreach (var topicValue in topicWithBand.Values)
                    {
                        var towerRes = new List<TowerInfo>();

                        try
                        {
                            // Each value holds a JSON array of tower requests, and results are
                            // matched back to the requests by index.
                            var towerRequests = JsonSerializer.Deserialize<List<TowerRequest>>(topicValue.Value.ToString());
                            var towerInfoList = await _towerInfoService.GetTowerInfoBulkAsync(towerRequests!);

                            for (var i = 0; i < towerRequests!.Count; i++)
                            {
                                // A shorter result list leaves the trailing requests without info.
                                // For example, with 3 requests and 2 results, index 2 gets null
                                // and is skipped.
                                var info = i < towerInfoList.Count ? towerInfoList[i] : null;

                                if (info is not null)
                                {
                                    towerRes.Add(new TowerInfo
                                                 {
                                                     TowerId = info.TowerId,
                                                     LatLng = new LatLng(info.Latitude, info.Longitude),
                                                     Connected = towerRequests[i]?.Connected,
                                                 });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure during parsing or lookup is logged as a warning and does
                            // not stop the remaining values or devices.
                            m_Logger.Warn($"Failed to build tower list, using empty: {ex.Message}");
                        }
                        finally
                        {
                            // Runs whether or not the lookup failed, so every value is replaced by
                            // the serialized list. If no tower was added, that list is empty and
                            // serializes as "[]".
                            topicValue.Value = JsonSerializer.Serialize(towerRes);
                        }
                    }
                }
            }

            // The typed list with rewritten values replaces the JsonElement, so ToJson emits the
            // enriched data.
            msg.DeviceList = deviceInfoList;

            session.WebSocket.Send(msg.ToJson());
        }
        else
        {
            // Every other message, including resp or notify messages with other styles, is
            // forwarded as the original text.
            session.WebSocket.Send(liveViewPayload);
        }
    }

    /// <summary>
    /// Sends an update to all sessionIds the updated flag data.
    /// </summary>
    /// <param name="deviceId">the device whos flags were changed.</param>
    /// <param name="summaryFlag">the new summary flag.</param>
    /// <param name="sessionIds">the session ids of the people who's flags are being updated.</param>
    public void UpdateLiveViewFlags(string deviceId, int summaryFlag, IEnumerable<int> sessionIds)
    {
        // Only sessionIds is checked; a null deviceId is passed through into dId.
        ArgumentNullException.ThrowIfNull(sessionIds, nameof(sessionIds));
        // The ExpandoObject serializes with exactly the property names dId and fIdx.
        dynamic result = new ExpandoObject();
        result.dId = deviceId;
        result.fIdx = summaryFlag;
        object[] innerResults = [result];
        var msg = new LiveViewMessage
                  {
                      Type = "UpdFlag",
                      Mode = "notify",
                      Status = "ok",
                      State = "live",
                      Style = "-1,-1,dev",
                      FlagSummaryList = innerResults,
                  };

        // Ids with no stored session are skipped silently. The same message instance is reused,
        // and only SessionId changes before each send.
        foreach (var sessionId in sessionIds)
        {
            if (!m_SessionStorage.TryGetValue(sessionId, out var liveViewSession))
            {
                continue;
            }

            msg.SessionId = sessionId;
            liveViewSession.WebSocket.Send(msg);
        }
    }

    #endregion

    #region Session cleanup

    /// <summary>
    /// Each OnConnectionClosed call runs synchronously until its first incomplete await, so every
    /// session lookup happens before Clear empties storage.
    /// </summary>
    public void Close()
    {
        foreach (var session in m_SessionStorage.GetAll())
        {
            _ = OnConnectionClosed(session.WebSocket);
        }

        m_SessionStorage.Clear();
    }

    #endregion

    #region Utility members

    /// <summary>
    /// The UserId claim is parsed with the Guid constructor. A missing user or claim gives null,
    /// which throws ArgumentNullException, and a malformed value throws FormatException.
    /// </summary>
    private Guid GetUserId(IConnection connection)
    {
        var identity = (ClaimsIdentity)LiveViewController.GetUserByConnection(connection)
                                                         ?.Identity;

        return new(identity?.GetClaimValue("UserId", false));
    }

    private async Task OnConnectionClosed(IConnection connection)
    {
        // A connection with no stored session is only logged, and nothing is sent to LANDANIX.
        if (!m_SessionStorage.TryGetValue(connection, out var session))
        {
            m_Logger.Warn($"{connection}: Session not found for connection");
            return;
        }

        m_Logger.Info($"LiveView OnConnectionClosed() sessionId {session.SessionId}");
        // Saved sessions are not running on LANDANIX, so only live sessions get a "terminated" Stop
        // notification.
        if (!session.IsSaved)
        {
            // With no LANDANIX connection, the Stop message is skipped and only a warning is logged.
            // The session is still removed locally.
            if (_landanixServices.Count > 0)
            {
                var stopMessage = new LiveViewMessage
                                  {
                                      Type = "Stop",
                                      Mode = "notify",
                                      Status = "ok",
                                      State = "terminated",
                                      SessionId = session.SessionId,
                                  };

                await chan_Send(stopMessage);
            }
            else
            {
                m_Logger.Warn("No ILiveViewLandanixService connections established, cannot send stop message");
            }
        }

        // Removal happens after the Stop send has been awaited, so the session stays findable by
        // its connection until that send completes.
        m_SessionStorage.TryRemove(connection, out _);
    }

    /// <summary>
    /// Resolves the session id to its connection and then to the session, and closes it the same
    /// way as a dropped connection.
    /// </summary>
    private async Task RemoveSession(int sessionId)
    {
        if (!m_SessionStorage.TryGetKey(sessionId, out var conn))
        {
            return;
        }

        // The return value is ignored; the null check below covers the case where the connection
        // has no session.
        m_SessionStorage.TryGetValue(conn, out var session);

        if (session is not null)
        {
            await OnConnectionClosed(session.WebSocket);
        }

        // This is logged even when the session lookup returned null and nothing was closed.
        m_Logger.Info($"LiveView RemoveSession() sessionId {sessionId}");
    }

    #endregion

    #region Message routes

    private Task GetFeed(LiveViewMessage message)
    {
        m_Logger.Info($"{message.Connection}: LiveView service GetFeed()");

        // Saved sessions are answered locally from stored feed data. Session id 0 or any other
        // state goes to LANDANIX.
        if (message.SessionId != 0 && message.State == "saved")
        {
            // If the saved session is not found, nothing is sent back to the client.
            if (m_SessionStorage.TryGetSavedSession(message.SessionId, out var savedSession))
            {
                // The device list's text form selects which stored device feed is returned, and
                // that feed is parsed back into a message before sending.
                var feedMessage = LiveViewMessage.FromJson(savedSession.GetDeviceFeed(message.DeviceList.ToString()));
                message.Connection.Send(feedMessage);
            }
        }
        else
        {
            // The send to LANDANIX is not awaited, so the OK response goes out before the forward
            // completes and does not reflect its outcome.
            chan_Send(message);
            message.SendOkResponse();
        }

        return Task.CompletedTask;
    }

    private Task BuildDeviceTable(LiveViewMessage message)
    {
        m_Logger.Info($"{message.Connection}: LiveView service BuildDeviceTable()");

        // Without a session, the client gets an inactive response and the message is not
        // forwarded.
        if (!m_SessionStorage.TryGetValue(message.Connection, out var session))
        {
            m_Logger.Error($"{message.Connection}: LiveView service error: No active session");
            message.SendInactiveResponse();
        }
        else
        {
            // Activity is recorded in local time, and the status is set to "ok" before the message
            // is forwarded, so LANDANIX receives it with that status.
            session.LastActivity = DateTime.Now;
            message.Status = "ok";
            // The send is not awaited, so the OK response that follows does not depend on whether
            // the forward succeeds.
            chan_Send(message);
            message.SendOkResponse();
        }

        return Task.CompletedTask;
    }

    #endregion
}
