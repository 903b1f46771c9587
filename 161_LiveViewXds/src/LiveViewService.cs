/*
 * Routes LiveView JSON messages from web socket clients to handlers looked up by message type, and
 * relays feed payloads from LANDANIX servers to the web socket of the matching session. The
 * constructor stores its dependencies and loads SQL parsing settings from a JSON file in the
 * working directory, using defaults if that fails. It then builds the dispatch table, registers
 * itself as two service channels, runs Initialize and StartSessionMonitor, and only then
 * subscribes to LANDANIX connect and disconnect events and indoor resume events. Sessions are kept
 * in the shared session storage and found either by session id, for feeds and flag updates, or by
 * connection, for client requests. Open LANDANIX channels are kept in a concurrent dictionary
 * keyed by server id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using LiveView.Xds.DTO;
using LiveView.Xds.Models;
using LiveView.Xds.MobiControl;
using LiveView.Xds.SqlParser;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.Comm.Protocol;
using log4net;
using Microsoft.Data.SqlClient;
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.HelpDesk.Service.Contracts.Location;
using Dratavo.MobiControl.DataTypes;
using Dratavo.Utilities;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.LocationService.Hosting.Client;
using Landanix.Contracts;

namespace LiveView.Xds
{
    /// <summary>
    /// XDS LiveView service
    /// </summary>
    internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
    {
        #region Constants
        /// <summary>
        /// Default max time interval between save calls for an view, in minutes
        /// </summary>
        private const int maxSaveIntervalMin = 300;

        /// <summary>
        /// Max time interval between keep alive calls for client view, in seconds
        /// </summary>
        private const int maxKeepAliveIntervalSec = 60;

        /// <summary>
        /// Path of the API configuration file
        /// </summary>
        private const string apiConfigPath = ".\\apiconfig.json";
        #endregion // Constants

        #region Fields
        private readonly ILog _log;
        private readonly ILiveViewSessionStorage sessionStorage;
        private readonly ILiveViewDataProvider dataProvider;
        private readonly IReadOnlyHostProvider hostProvider;
        private readonly ILocationClient locationClient;
        private readonly ITokenGenerator tokenGenerator;
        private readonly ClaimsIdentity identity;
        private readonly IXdsServiceClient xdsServiceClient;
        private readonly IMemoryCache memoryCache;
        private readonly IAccessControlService accessControlService;
        private readonly ITowerInfoService towerInfoService;
        private readonly ILiveViewMessageHandler liveViewMessageHandler;
        private readonly IXSightRoleService roleService;
        /// <summary>
        /// Set once in the constructor, either from the API configuration file or, when that is
        /// missing or fails to load, from a default instance, so it is never null after
        /// construction.
        /// </summary>
        private readonly SqlParsingConfiguration sqlParsingConfiguration;
        /// <summary>
        /// Holds the four shared topic binding message types; each of them also has its own entry
        /// in the dispatch table.
        /// </summary>
        private readonly List<string> shTopicBindingMessageTypes;
        /// <summary>
        /// Maps the incoming message Type string to the handler that processes it; NetTrkStart and
        /// NetTrkStop share the NetworkTracking handler.
        /// </summary>
        private readonly Dictionary<string, Func<LiveViewMessage, Task>> methodDispatchTable;
        private readonly IMobiControlLocationClientFactory mobiControlLocationClientFactory;
        private readonly IMobiControlLiveViewClientFactory mobiControlLiveViewClientFactory;
        private readonly CommTracerSettingsManager tracerManager;
        /// <summary>
        /// LANDANIX LiveView channels keyed by server id, added when a server connects and removed
        /// when it disconnects; it is concurrent so the event callbacks can change it while other
        /// code reads it.
        /// </summary>
        private readonly ConcurrentDictionary<int, ILiveViewLandanixService> landanixServices;
        private readonly IPositionCoordinator positionCoordinator;
        #endregion // Fields

        /// <summary>
        /// The LANDANIX service client is not stored; it is used only to subscribe to its connect
        /// and disconnect events at the end of construction.
        /// </summary>
        public LiveViewService(
            ILiveViewSessionStorage sessionStorage,
            ILiveViewDataProvider dataProvider,
            IReadOnlyHostProvider hostProvider,
            ILocationClient locationClient,
            ITokenGenerator tokenGenerator,
            ClaimsIdentity identity,
            IXdsServiceClient xdsServiceClient,
            IMemoryCache memoryCache,
            IAccessControlService accessControlService,
            ILandanixServiceClient landanixServiceClient,
            IPositionCoordinator positionCoordinator,
            ITowerInfoService towerInfoService,
            ILiveViewMessageHandler liveViewMessageHandler,
            IXSightRoleService roleService,
            IMobiControlLocationClientFactory mobiControlLocationClientFactory,
            IMobiControlLiveViewClientFactory mobiControlLiveViewClientFactory,
            CommTracerSettingsManager tracerManager)
        {
            _log = LogManager.GetLogger(typeof(LiveViewService));
            landanixServices = new ConcurrentDictionary<int, ILiveViewLandanixService>();
            this.sessionStorage = sessionStorage;
            this.dataProvider = dataProvider;
            this.hostProvider = hostProvider;
            this.locationClient = locationClient;
            this.tokenGenerator = tokenGenerator;
            this.identity = identity;
            this.xdsServiceClient = xdsServiceClient;
            this.memoryCache = memoryCache;
            this.accessControlService = accessControlService;
            this.positionCoordinator = positionCoordinator;
            this.towerInfoService = towerInfoService;
            this.liveViewMessageHandler = liveViewMessageHandler;
            this.roleService = roleService;
            this.mobiControlLocationClientFactory = mobiControlLocationClientFactory;
            this.mobiControlLiveViewClientFactory = mobiControlLiveViewClientFactory;
            this.tracerManager = tracerManager;

            // TracerSendHook is static, so every connection's outgoing web socket traffic is
            // traced through this instance's tracer manager.
            ConnectionExtensions.TracerSendHook = tracerManager.LogWsToTracer;

            //Load SQL parsing configuration, falling back to defaults
            if (File.Exists(apiConfigPath))
            {
                // Any read or parse failure is logged and leaves the field null, so the null check
                // below still supplies a default configuration.
                try
                {
                    var config = File.ReadAllText(apiConfigPath);
                    sqlParsingConfiguration = SqlParsingConfiguration.FromString(config);
                }
                catch (Exception ex)
                {
                    _log.Error($"Error loading Api configuration from {apiConfigPath}: {ex}");
                }
            }

            // Reached when the file does not exist or loading it threw.
            if (sqlParsingConfiguration == null)
            {
                sqlParsingConfiguration = new SqlParsingConfiguration();
            }

            shTopicBindingMessageTypes = new List<string>
            {
                "GetShTopBndLst",
                "GetShTopBnd",
                "DeleteShTopBnd",
                "SaveShTopBnd"
            };

            // Names must match the Type field of incoming messages exactly; a few keys are
            // shortened forms such as SaveSess, BuildTable and RefLoc, mapped to handlers with
            // longer names.
            methodDispatchTable = new Dictionary<string, Func<LiveViewMessage, Task>>
            {
                { "GetTopics", GetTopics },
                { "GetView", GetView },
                { "GetFilterInfo", GetFilterInfo },
                { "SaveView", SaveView },
                { "SaveViewDraft", SaveViewDraft },
                { "RenameView", RenameView },
                { "DuplicateView", DuplicateView },
                { "DeleteView", DeleteView },
                { "DeleteSavedSession", DeleteSavedSession },
                { "Start", Start },
                { "Stop", Stop },
                { "Pause", Pause },
                { "Resume", Resume },
                { "Feed", Feed },
                { "GetDeviceDetails", GetDeviceDetails },
                { "GetTimeSlice", GetTimeSlice },
                { "SaveSess", SaveSession },
                { "BuildTable", BuildDeviceTable },
                { "GetDeviceTable", GetDeviceTable },
                { "KeepAlive", KeepAlive },
                { "SaveDevFlag", SaveDevFlag },
                { "GetDevFlag", GetDevFlag },
                { "GetLVCfgBndLst", GetLVCfgBndLst },
                { "GetLVCfgBnd", GetLVCfgBnd },
                { "DelLVCfgBnd", DelLVCfgBnd },
                { "SetLVCfgBnd", SetLVCfgBnd },
                { "GetFeed", GetFeed },
                { "GetShTopBndLst", GetShTopBndLst },
                { "GetShTopBnd", GetShTopBnd },
                { "GetAppSignature", GetAppSignature },
                { "DeleteShTopBnd", DeleteShTopBnd },
                { "SaveShTopBnd", SaveShTopBnd },
                { "GetDeviceTarget", GetDeviceTarget },
                { "GetXTSchema", GetXTSchema },
                { "GetDevicesByFilter", GetDevicesByFilter },
                { "GetLVDefTopicInfo", GetLVDefTopicInfo },
                { "GetHover", GetHover },
                { "Err", Err },
                { "NetTrkStart", NetworkTracking },
                { "NetTrkStop", NetworkTracking },
                { "GetTwrDetails", GetTowerDetails },
                { "NetTest", NetTest },
                { "GetHistoricalLocation", GetHistoricalLocation },
                { "RefLoc", RefreshLocation },
                { "GetViewByViewType", GetViewByViewType },
                { "SetAPCfgBnd", SetAPICfgBnd },
                { "GetAPCfgBndLst", GetAPICfgBndLst },
                { "GetAPCfgBnd", GetAPICfgBnd },
                { "DelAPfgBnd", DeleteAPICfgBnd }
            };

            // The XDS interface requires an authenticated connection, while the indoor interface
            // checks the client connection instead.
            ServiceChannelFactory.RegisterService<ILiveViewXdsService>(this, false, CommConnectionsHelper.EnsureAuthenticated);
            ServiceChannelFactory.RegisterService<ILiveViewIndoorService>(this, false, c => ClientConnectionVerifier.EnsureClientConnection(c));

            // Runs after the configuration and dispatch table are ready, because handlers and
            // monitoring may depend on both.
            Initialize();
            StartSessionMonitor();

            // Subscribing last means OnLandanixServerConnected cannot run before the dispatch
            // table, configuration and session monitor are set up.
            landanixServiceClient.OnServerConnected += OnLandanixServerConnected;
            landanixServiceClient.OnServerDisconnected += OnLandanixServerDisconnected;
            positionCoordinator.OnResumeIndoorSession += OnIndoorSessionResumed;
        }

        #region Public methods
        /// <summary>
        /// Called when a web socket connection is closed
        /// </summary>
        /// <param name="connection">Closed connection</param>
        public void OnClosed(IConnection connection)
        {
            // Uses the same cleanup path that Close runs for every stored session.
            OnHandlerClosed(connection);
        }

        /// <summary>
        /// Called when a web socket connection is established
        /// </summary>
        /// <param name="connection">New connection</param>
        public void OnConnected(IConnection connection)
        {
        }

        /// <summary>
        /// Process LiveView message received from web client over the web socket
        /// </summary>
        /// <param name="connection">Web client connection</param>
        /// <param name="stream">Received data</param>
        /// <returns>true when the message was accepted</returns>
        public bool Process(IConnection connection, Stream stream)
        {
            // Only the stream is checked; the connection is passed on as is.
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Reads everything from the current position to the end of the stream.
            var bytes = StreamExtension.ReadBytes(stream, (int)(stream.Length - stream.Position));
            var payload = Encoding.UTF8.GetString(bytes.Array, 0, bytes.Count);
            // Tracing happens before parsing, so a payload that fails to parse is still logged as
            // received.
            tracerManager.LogWsToTracer(payload, CommDebugMsg.DebugFlags.WsReceived, connection);

            var message = LiveViewMessage.FromJson(payload);
            message.Connection = connection;
            // The task from OnProcess is not awaited, so true means the message was parsed and
            // handed off, not that its handler finished or succeeded.
            OnProcess(message);
            return true;
        }

        /// <summary>
        /// Process LiveView messages received from web client.
        /// </summary>
        /// <param name="liveViewPayload">LiveView messages received from web client in JSON</param>
        /// <returns>Task which represents asynchronous operation to process payload</returns>
        public Task Process(string liveViewPayload)
        {
            //Parse received message
            var msg = LiveViewMessage.FromJson(liveViewPayload);

            // Unlike the stream overload, no connection is attached to the parsed message here.
            return OnProcess(msg);
        }

        /// <summary>
        /// Forward LiveView feed received from LANDANIX to the web client of the session
        /// </summary>
        /// <param name="sessionId">Session identifier</param>
        /// <param name="liveViewPayload">LiveView message in JSON</param>
        /// <returns>Asynchronous Task</returns>
        public async Task Feed(int sessionId, string liveViewPayload)
        {
            LiveViewSession session;
            // Feeds for unknown sessions, for example ones already closed, are logged and dropped.
            if (!sessionStorage.TryGetValue(sessionId, out session))
            {
                _log.Error($"LiveView: Error processing Feed message, session {sessionId} not found");
                return;
            }

            // API sessions have no web socket to send to; the raw payload is buffered on the
            // session instead.
            if (session.IsApiSession)
            {
                session.AddLandanixResponse(liveViewPayload);
                return;
            }

            var msg = LiveViewMessage.FromJson(liveViewPayload);
            // An all-topics device response gets the device's current control topics added, but
            // only when it names exactly one device.
            if (msg.Mode == "resp" && msg.Style == "all,all,dev")
            {
                var deviceIds = GetDevicesFromMessage(msg).ToList();
                // Zero or several device ids: the payload is forwarded unchanged without parsing
                // it again.
                if (deviceIds.Count != 1)
                {
                    ConnectionExtensions.Send(session.WebSocket, liveViewPayload);
                }
                else
                {
                    var dId = deviceIds[0];

                    // Given the device id, get the current control topics and add them
                    await AddControlTopicsToMessage(msg, dId);
                    ConnectionExtensions.Send(session.WebSocket, msg.ToJson());
                }
                return;
            }

            // In xdisp device responses and notifications, topic 96 values hold a JSON list of
            // tower requests; each value is replaced by a JSON list of resolved towers before
            // sending.
            if ((msg.Mode == "resp" || msg.Mode == "notify") && msg.DeviceList != null && msg.Style == "0,xdisp,dev")
            {
                var devices = JsonSerializer.Deserialize<List<DeviceInfo>>((JsonElement)msg.DeviceList);
                foreach (var device in devices)
                {
                    // Devices without a topic list give an empty sequence, so they pass through
                    // unchanged.
                    var towerTopics = device.TopicList?.Where(t => t.TopicId == 96) ?? Array.Empty<TopicItem>();
                    foreach (var topic in towerTopics)
                    {
                        foreach (var value in topic.Values)
                        {
                            var towers = new List<TowerInfo>();
                            try
                            {
                                var requests = JsonSerializer.Deserialize<List<TowerRequest>>(value.Value.ToString());
                                var towerData = await towerInfoService.GetTowerInfoBulkAsync(requests);
                                // Results are paired with requests by index; missing or null
                                // results are skipped. For 3 requests and 2 results, only requests
                                // 0 and 1 can produce towers, and the Connected flag is taken from
                                // the matching request.
                                for (int i = 0; i < requests.Count; i++)
                                {
                                    var data = i < towerData.Count ? towerData[i] : null;
                                    if (data != null)
                                    {
                                        towers.Add(new TowerInfo
                                        {
                                            TowerId = data.TowerId,
                                            LatLng = new LatLng(data.Latitude, data.Longitude),
                                            Connected = requests[i]?.Connected
                                        });
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed parse or lookup does not stop the feed; the value is
                                // still rewritten by the finally block.
                                _log.Warn("Failed to build tower list, using empty: " + ex.Message);
                            }
                            finally
                            {
                                // Always rewrites the value: with all towers found, with those
                                // added before a failure, or with an empty list ("[]").
                                value.Value = JsonSerializer.Serialize(towers);
                            }
                        }
                    }
                }

                // The rewritten device objects replace the original JSON element, so ToJson sends
                // the new tower values.
                msg.DeviceList = devices;
                ConnectionExtensions.Send(session.WebSocket, msg.ToJson());
                return;
            }

            // Any other feed message is forwarded as received.
            ConnectionExtensions.Send(session.WebSocket, liveViewPayload);
        }

        /// <summary>
        /// Notify the given sessions about an updated device flag summary
        /// </summary>
        /// <param name="deviceId">Device identifier</param>
        /// <param name="summaryFlag">Flag summary index</param>
        /// <param name="sessionIds">Sessions to notify</param>
        public void UpdateLiveViewFlags(string deviceId, int summaryFlag, IEnumerable<int> sessionIds)
        {
            // Only the session list is checked; a null device id is sent as given.
            ArgumentNullException.ThrowIfNull(sessionIds);

            // The dynamic object serializes with the member names dId and fIdx, the shape sent in
            // the flag summary list.
            dynamic flagSummary = new ExpandoObject();
            flagSummary.dId = deviceId;
            flagSummary.fIdx = summaryFlag;

            var msg = new LiveViewMessage()
            {
                Type = "UpdFlag",
                Mode = "notify",
                Status = "ok",
                State = "live",
                Style = "-1,-1,dev",
                FlagSummaryList = new object[] { flagSummary }
            };

            // One message object is reused, with SessionId overwritten before each send; ids with
            // no stored session are skipped silently.
            foreach (var sessionId in sessionIds)
            {
                LiveViewSession session;
                if (sessionStorage.TryGetValue(sessionId, out session))
                {
                    msg.SessionId = sessionId;
                    ConnectionExtensions.Send(session.WebSocket, msg);
                }
            }
        }

        /// <summary>
        /// Close all sessions
        /// </summary>
        public void Close()
        {
            // Each session's socket goes through the normal close handling first, and storage is
            // cleared only after all of them.
            foreach (var session in sessionStorage.GetAll())
            {
                OnHandlerClosed(session.WebSocket);
            }

            sessionStorage.Clear();
        }
        #endregion // Public methods

        #region Private methods
        /// <summary>
        /// Builds a batch request body for the given locations
        /// </summary>
        /// <param name="locations">Locations to query</param>
        /// <returns>Batch request body</returns>
        private JsonObject CreateBatchRequest(List<string> locations)
        {
            // For ["A","B"] this builds
            // {"batchItems":[{"query":"?query=A"},{"query":"?query=B"}]}; the location text is
            // appended as is, and an empty list gives an empty batchItems array.
            var request = new JsonObject();
            request["batchItems"] = new JsonArray(locations.Select(location => new JsonObject { ["query"] = "?query=" + location }).ToArray());
            return request;
        }

        /// <summary>
        /// Called when a LANDANIX server connects; registers the LiveView channel and announces all live sessions
        /// </summary>
        private void OnLandanixServerConnected(object sender, (int, ICommConnection) server)
        {
            // A LiveView channel is created on the new server connection and registered before any
            // session is announced on it.
            var landanixService = ServiceChannelFactory.CreateChannel<ILiveViewLandanixService>(server.Item2, false, false, false, true);
            landanixService.Register();

            // Each session that is not saved is announced to the new server as a Start
            // notification carrying its view, so the server picks up sessions already running.
            foreach (var session in sessionStorage.GetAll().Where(s => !s.IsSaved))
            {
                var msg = new LiveViewMessage() { Type = "Start", Mode = "notify", SessionId = session.SessionId };
                AddViewToMessage(msg, session.View);
                landanixService.Process(msg.ToJson());
            }

            // Stored only after the announcements; the indexer replaces any channel already held
            // for the same server id.
            landanixServices[server.Item1] = landanixService;
            _log.Info($"LiveView connected to LANDANIX {server.Item1} @ {server.Item2.DataLink.RemoteEndPoint}");
        }

        /// <summary>
        /// Called when a LANDANIX server disconnects
        /// </summary>
        private void OnLandanixServerDisconnected(object sender, int serverId)
        {
            // Removing an id that is not present has no effect.
            landanixServices.TryRemove(serverId, out _);
            _log.Info($"LiveView disconnected from LANDANIX {serverId}");
        }

        /// <summary>
        /// Gets the device feed, from the saved session or live
        /// </summary>
        /// <param name="message">LiveView message</param>
        /// <returns>Asynchronous Task</returns>
        private Task GetFeed(LiveViewMessage message)
        {
            _log.Info($"{message.Connection}: LiveView service GetFeed()");

            // A nonzero session id in the saved state replays from the stored session, filtered by
            // the string form of the message's device list; if no saved session is found, no reply
            // is sent.
            if (message.SessionId != 0 && message.State == "saved")
            {
                LiveViewSavedSession savedSession;
                if (sessionStorage.TryGetSavedSession(message.SessionId, out savedSession))
                {
                    var feed = LiveViewMessage.FromJson(savedSession.GetDeviceFeed(((object)message.DeviceList).ToString()));
                    ConnectionExtensions.Send(message.Connection, feed);
                }
            }
            else
            {
                // Otherwise the live device table is sent, followed by an ok response.
                SendDeviceTable(message);
                message.SendOkResponse();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the device table of the active session
        /// </summary>
        /// <param name="message">LiveView message</param>
        /// <returns>Asynchronous Task</returns>
        private Task BuildDeviceTable(LiveViewMessage message)
        {
            _log.Info($"{message.Connection}: LiveView service BuildDeviceTable()");

            LiveViewSession session;
            // The session is found by the calling connection, not by the session id in the
            // message.
            if (!sessionStorage.TryGetValue(message.Connection, out session))
            {
                _log.Error($"{message.Connection}: LiveView service error: No active session");
                message.SendInactiveResponse();
                return Task.CompletedTask;
            }

            // Marks the session as active at the time of this request.
            session.LastActivity = DateTime.Now;
            // Status is set before the table is sent, so the message already reports ok when
            // SendDeviceTable runs.
            message.Status = "ok";

            SendDeviceTable(message);

            message.SendOkResponse();

            return Task.CompletedTask;
        }
        #endregion // Private methods
    }
}
