/*
 * Handles find-device hunt and session messages from two sources: client connections, through the
 * IProtocolHandler Process, and PRIDARA payloads, through the string Process, which passes a null
 * connection. Each payload is parsed into a FindDeviceBaseMessage and dispatched by its Type,
 * either to the fixed handler table or to an injected command processor keyed by SupportedCommand.
 * _sessionConnections records which client connection receives pushes for each hunt session. Hunt
 * start and lock fill it; terminate, unlock and connection close empty it. Handlers reply over the
 * connection when there is one. For a null connection, several handlers send the reply to the
 * device through the LANDANIX client instead.
 */
using Dratavo.Comm;
using Dratavo.HelpDesk.Service.Account.RestApi.Providers;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using System.Collections.Concurrent;
using System.Security;
using System.Text.Json;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;
using ProtocolConnection = Dratavo.Comm.Protocol.ICommConnection;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services.FindDevice
{
    internal class FindDeviceService : IFindDeviceXdsService, IFindDeviceService, IProtocolHandler
    {
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FindDeviceService));
        private readonly IFindDeviceConnectionManager _connectionManager;
        private readonly IFindDeviceDataProvider _findDeviceDataProvider;
        private readonly IFindDeviceLandanixServiceClient _landanixServiceClient;
        /// <summary>
        /// Maps a message Type to its handler. ProcessMessage consults this table before
        /// _commandProcessors, so a type present in both goes to the handler here on the connection
        /// path.
        /// </summary>
        private readonly Dictionary<string, Action<FindDeviceBaseMessage, IConnection>> _gimmickMessageAction;
        private readonly Dictionary<string, IFindDeviceXdsCommandProcessor> _commandProcessors;
        /// <summary>
        /// Maps a session id to the single connection that receives hunt updates for it. The last
        /// writer wins.
        /// </summary>
        private readonly ConcurrentDictionary<int, IConnection> _sessionConnections = new();
        private readonly ICloudCredentialsProvider _cloudCredentialsProvider;

        public FindDeviceService(IFindDeviceConnectionManager connectionManager, IFindDeviceDataProvider findDeviceDataProvider, IFindDeviceLandanixServiceClient landanixServiceClient, ICloudCredentialsProvider cloudCredentialsProvider, IEnumerable<IFindDeviceXdsCommandProcessor> processors)
        {
            ArgumentNullException.ThrowIfNull(nameof(findDeviceDataProvider));
            ArgumentNullException.ThrowIfNull(nameof(landanixServiceClient));

            _connectionManager = connectionManager;
            _findDeviceDataProvider = findDeviceDataProvider;
            _landanixServiceClient = landanixServiceClient;
            _cloudCredentialsProvider = cloudCredentialsProvider;
            // FindHuntFound and FindHuntStop share GimmickHuntTerminate. The collection
            // initializer throws if a key is repeated.
            _gimmickMessageAction = new()
            {
                { "FindHuntStart", GimmickHuntStart },
                { "FindHuntBegin", GimmickHuntBegin },
                { "FindHuntInfo", GimmickHuntInfo },
                { "FindHuntFound", GimmickHuntTerminate },
                { "FindHuntStop", GimmickHuntTerminate },
                { "FindHuntClearSessLog", GimmickHuntClearLog },
                { "FindHuntGetDevInfo", GimmickHuntGetDeviceInfo },
                { "GetMcInstance", GetMcInstanceDetails },
                { "FindHuntGetSessLst", GetSessionList },
                { "FindHuntLockSess", LockSession },
                { "FindHuntUnlockSess", UnlockSession },
                { "FindHuntSessKeepAlive", KeepSessionAlive },
                { "FindHuntGetSessInfo", GetSessionInfo },
                { "GetDevicesByFilter", GetDeviceByFilter },
                { "DeviceHuntStatus", GetDeviceHuntStatus },
                { "MarkDeviceLostStatus", MarkDeviceLostStatus },
                { "SnoozeDevice", SnoozeDevice },
                { "UnsnoozeDevice", UnsnoozeDevice },
            };
            // ToDictionary throws if two processors report the same SupportedCommand, which makes
            // construction fail.
            _commandProcessors = processors.ToDictionary(p => p.SupportedCommand);

            // Registration comes last, so both dispatch tables and all fields are set before the
            // instance is exposed as IFindDeviceXdsService.
            ServiceChannelFactory.RegisterService<IFindDeviceXdsService>(this, false, CommConnectionsHelper.EnsureAuthenticated);
        }

        public void OnConnected(IConnection connection)
        { }

        public void OnClosed(IConnection connection)
        {
            // When a connection closes, every session it held for pushes is released and unlocked.
            HandleConnectionClosed(connection);
        }

        public bool Process(IConnection connection, Stream stream)
        {
            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Reads every remaining byte from the current position to the end, so the stream must
            // report its Length. The bytes are decoded as UTF-8 JSON.
            ArraySegment<byte> buf = stream.ReadBytes((int)(stream.Length - stream.Position));
            var message = FindDeviceBaseMessage.FromJson(System.Text.Encoding.UTF8.GetString(buf.Array, 0, buf.Count));

            ProcessMessage(message, connection);
            // Returns true whenever parsing succeeds, because ProcessMessage logs dispatch errors
            // instead of throwing them.
            return true;
        }

        /// <summary>
        /// This method and the next three pass their arguments straight to the data provider
        /// without adding any checks.
        /// </summary>
        public string GetEmailHistory()
        {
            return _findDeviceDataProvider.GetEmailHistory();
        }

        public void LogEmailHistory(int profileId, Models.RiskType riskType, DateTime sentAt)
        {
            _findDeviceDataProvider.LogEmailHistory(profileId, riskType, sentAt);
        }

        public string GetProfileReport(int profileId, DateTime lastReportTime)
        {
            return _findDeviceDataProvider.GetProfileReport(profileId, lastReportTime);
        }

        public string GetHomeLocations(int profileId, Guid userId)
        {
            return _findDeviceDataProvider.GetHomeLocations(profileId, userId);
        }

        /// <summary>
        /// Process the Find device payload sent by PRIDARA
        /// </summary>
        /// <param name="findDevicePayload"></param>
        public async Task<bool> Process(string findDevicePayload, bool forceExecution = false)
        {
            ArgumentNullException.ThrowIfNull(findDevicePayload, nameof(findDevicePayload));

            var findDeviceMessage = FindDeviceBaseMessage.FromJson(findDevicePayload);
            // This is the session gate. SessionId 0 always passes. Any other session must be
            // registered in _sessionConnections on this instance, unless forceExecution is set.
            // For example, SessionId 42 with no entry returns false without handling the message.
            if (!IsSessionInServer(findDeviceMessage) && !forceExecution)
            {
                _logger.DebugFormat("Session {0} not in server", findDeviceMessage.SessionId);
                return false;
            }

            try
            {
                // Unlike ProcessMessage, this path checks the command processors first and awaits
                // them. The null connection marks the message as coming from PRIDARA.
                if (findDeviceMessage != null && _commandProcessors.TryGetValue(findDeviceMessage.Type, out var processor))
                {
                    await processor.Process(findDeviceMessage, null);
                }
                else
                {
                    ProcessMessage(findDeviceMessage, null);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error while processing message of type: " + findDeviceMessage?.Type, ex);
            }

            // Returns true even when handling threw, since the error is only logged. False comes
            // only from the session gate.
            return true;
        }

        public bool Forward(string findDevicePayload, string deviceId)
        {
            ArgumentException.ThrowIfNullOrEmpty(findDevicePayload, nameof(findDevicePayload));
            ArgumentException.ThrowIfNullOrEmpty(deviceId, nameof(deviceId));

            var landanixServer = _landanixServiceClient.GetLandanixServer(deviceId);
            // Returns false when the device has no connected LANDANIX server or when forwarding
            // fails.
            return landanixServer is not null && landanixServer.ForwardToPridara(findDevicePayload, deviceId);
        }

        public async Task<MapCredentials> GetMapCredentials()
        {
            string apiKey = await _cloudCredentialsProvider.GetKey(false);
            string clientId = _cloudCredentialsProvider.GetClientId();

            return new MapCredentials
            {
                Key = apiKey,
                ClientId = clientId
            };
        }

        private void ProcessMessage(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            try
            {
                // The handler table is checked first. Processors run synchronously by blocking on
                // their task. An unknown type throws and is caught and logged below, so the caller
                // gets no response.
                if (_gimmickMessageAction.TryGetValue(findDeviceMessage.Type, out var func))
                {
                    func(findDeviceMessage, connection);
                }
                else if (_commandProcessors.TryGetValue(findDeviceMessage.Type, out var processor))
                {
                    processor.Process(findDeviceMessage, connection).GetAwaiter().GetResult();
                }
                else
                {
                    throw new InvalidOperationException("Unknown message type " + findDeviceMessage.Type);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void GimmickHuntStart(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service FindHuntStart()");

            if (findDeviceMessage is HuntStartRequest req)
            {
                // If the request is a HuntMessage, passing null makes ForwardHuntMessage log the
                // error as PRIDARA and skip relaying it to the device. The session is then closed
                // and its push entry removed.
                if (req.ErrorCode.HasValue)
                {
                    // propoagate error
                    GimmickHuntTerminate(findDeviceMessage, null);
                    return;
                }

                var userId = _connectionManager.GetUserId(connection);

                // A null connection (the PRIDARA path) skips this check. A client connection must
                // carry a user id.
                if (connection is not null && userId == Guid.Empty)
                {
                    throw new SecurityException("WebSocket must have user principal attached");
                }

                var result = _findDeviceDataProvider.CreateHuntSession(req.DeviceId, req.HuntDeviceId);

                // The session id is set before replying, so the reply carries either the new
                // session id or -1.
                req.SessionId = result;

                // We need to respond even when we do not support Hunt status push notification
                // This was mainly for newly connected XBR - PRIDARA support
                connection.SendOkResponse(findDeviceMessage);

                // A result of -1 means no session was created. The client has still received its
                // reply, but nothing is registered or forwarded.
                if (result == -1)
                {
                    // Don't persist session in the memory and stop register Hunt status push
                    return;
                }

                // SessionId is the result assigned above, so this connection now receives pushes
                // for the new session.
                _sessionConnections[findDeviceMessage.SessionId] = connection;

                _findDeviceDataProvider.AddStatusLog(result, req.Type, "XBR", req.Message);

                // GPS location or BLE are included in the same message
                var device = _findDeviceDataProvider.GetDeviceLocation(userId, [req.HuntDeviceId]);

                // First throws if no location is returned. ProcessMessage then logs the exception,
                // and nothing is forwarded, although the OK reply has already gone out.
                req.HuntDeviceData = device.First();
                // findDeviceMessage and req are the same object, so the device receives Mode "req"
                // together with the filled HuntDeviceData.
                findDeviceMessage.Mode = "req";
                _landanixServiceClient.SendMessageToDevice(req.DeviceId, req);

            }
        }

        private void GimmickHuntBegin(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service FindHuntBegin()");
            ForwardHuntMessage(findDeviceMessage, connection);
        }

        private void GimmickHuntInfo(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service FindHuntInfo()");
            ForwardHuntMessage(findDeviceMessage, connection);
        }

        private void GimmickHuntTerminate(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service TerminateHunt()");

            // The order matters. Forwarding first lets the registered connection still get the
            // final message. Only then is the session closed and its push entry removed.
            if (findDeviceMessage is HuntMessage req)
            {
                ForwardHuntMessage(findDeviceMessage, connection);
                _findDeviceDataProvider.CloseHuntSession(req.SessionId);
                StopSessionPush(req.SessionId);
            }
        }

        private void GimmickHuntClearLog(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service FindHuntClearSessionLog()");

            _findDeviceDataProvider.ClearHuntStatusLog(findDeviceMessage.SessionId);
            connection.SendOkResponse(findDeviceMessage);
        }

        private void GimmickHuntGetDeviceInfo(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service FindHuntGetDeviceInfo()");

            if (findDeviceMessage is DeviceInfoRequest req)
            {
                // The data provider's JSON is parsed into FindDeviceInfo. A null result takes the
                // else branch, which logs a warning and echoes the request unchanged.
                var deviceInfo = FindDeviceInfo.FromJson(_findDeviceDataProvider.HuntDeviceInfo(req.DeviceId));
                if (deviceInfo is not null)
                {
                    var trackStart = new TrackStartResponse
                    {
                        Type = req.Type,
                        Mode = "resp",
                        SessionId = req.SessionId,
                        DeviceId = req.DeviceId,
                        State = req.State,
                        DeviceData = deviceInfo.DeviceData,
                    };
                    connection.SendOkResponse(trackStart);
                }
                else
                {
                    _logger.Warn($"FindHuntGetDeviceInfo not found for deviceId: {req.DeviceId}");
                    connection.SendOkResponse(findDeviceMessage);
                }
            }
        }

        private void GetMcInstanceDetails(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service GetMcInstance()");

            if (findDeviceMessage is GetMcInstanceRequest req)
            {
                int instanceId;
                // DeviceId takes precedence over ProfileId. If neither is given, the
                // ArgumentException is logged by ProcessMessage and no response is sent.
                if (!string.IsNullOrEmpty(req.DeviceId))
                {
                    instanceId = _findDeviceDataProvider.GetMcInstance(req.DeviceId);
                }
                else if (req.ProfileId.HasValue)
                {
                    instanceId = _findDeviceDataProvider.GetMcInstance(req.ProfileId.Value);
                }
                else
                {
                    throw new ArgumentException("Either DeviceId or ProfileId must be provided.");
                }

                var resp = new GetMcInstanceResponse
                {
                    Type = req.Type,
                    Mode = "resp",
                    SessionId = req.SessionId,
                    State = req.State,
                    McId = instanceId
                };

                connection.SendOkResponse(resp);
            }
        }

        private void GetSessionList(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service GetSessions()");

            if (findDeviceMessage is DeviceInfoRequest req)
            {
                // A DeviceId of "*" means all devices and becomes a null device filter. For
                // example, "*" returns sessions for every device, while "abc" returns only that
                // device's sessions.
                var sessions = _findDeviceDataProvider.GetSessions(req.Filter!, req.DeviceId == "*" ? null : req.DeviceId);

                var getSessionResponse = new GetSessionResponse
                {
                    Type = findDeviceMessage.Type,
                    DeviceId = req.DeviceId,
                    Mode = "resp",
                    State = findDeviceMessage.State,
                    Status = "ok",
                    sessions = sessions
                };

                // A null connection means the request came from PRIDARA, so the reply goes back
                // through LANDANIX addressed to the request's DeviceId.
                if (connection is null)
                {
                    _landanixServiceClient.SendMessageToDevice(getSessionResponse.DeviceId, getSessionResponse);
                }
                else
                {
                    connection.SendOkResponse(getSessionResponse);
                }
            }
        }

        private void LockSession(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service LockSession()");

            // A return value of 1 means the lock succeeded. Only then does this connection become
            // the receiver of hunt pushes for the session; otherwise an "error" response is sent.
            if (_findDeviceDataProvider.LockSession(findDeviceMessage.SessionId) == 1)
            {
                // Store only if Lock specifically requested
                _sessionConnections[findDeviceMessage.SessionId] = connection;

                connection.SendOkResponse(findDeviceMessage);
            }
            else
            {
                connection.SendResponse(findDeviceMessage, "error");
            }
        }

        private void UnlockSession(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service LockSession()");

            _findDeviceDataProvider.UnlockSession(findDeviceMessage.SessionId);
            // Unlocking also drops the push entry, so this session no longer sends updates to any
            // connection.
            StopSessionPush(findDeviceMessage.SessionId);

            connection.SendOkResponse(findDeviceMessage);
        }

        private void KeepSessionAlive(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service SessionKeepAlive()");

            _findDeviceDataProvider.SessionKeepAlive(findDeviceMessage.SessionId);
            connection.SendOkResponse(findDeviceMessage);
        }

        private void GetSessionInfo(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            _logger.Info($"{connection}: FindDevice service GetSessionData()");

            if (findDeviceMessage is GetSessionRequest req)
            {
                var data = _findDeviceDataProvider.GetSessionData(req.SessionId);
                var getSessionResponse = new SessionInfoResponse
                {
                    Type = findDeviceMessage.Type,
                    Mode = "resp",
                    State = findDeviceMessage.State,
                    SessionId = req.SessionId,
                    Messages = data.Messages,
                    DeviceId = data.DeviceId,
                    Status = "ok",
                    HuntDeviceId = data.HuntDeviceId,
                };

                // On the PRIDARA path the reply is addressed to the session's stored DeviceId, not
                // to a device id taken from the request.
                if (connection is null)
                {
                    // If we're sending this message to landanix
                    _landanixServiceClient.SendMessageToDevice(getSessionResponse.DeviceId, getSessionResponse);
                }
                else
                {
                    connection.SendOkResponse(getSessionResponse);
                }
            }
        }

        private void GetDeviceByFilter(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            if (findDeviceMessage is not GetDeviceRequest req)
                return;

            // SelectedFilter is serialized back to a JSON string for the data provider. The
            // provider returns JSON, which is deserialized into a DeviceHuntInfo list.
            var selectedFilterJson = JsonSerializer.Serialize(req.SelectedFilter);

            var devices = JsonSerializer.Deserialize<List<DeviceHuntInfo>>(_findDeviceDataProvider.GetDevicesByFilter(
                profileId: null!,
                osId: req.OsId,
                mcId: req.McId,
                showOffline: req.ShowOffline ?? false,
                selectedFilter: selectedFilterJson
            ));

            var getDeviceResponse = new GetDeviceResponse
            {
                Type = findDeviceMessage.Type,
                Mode = "resp",
                State = findDeviceMessage.State,
                Status = "ok",
                DeviceInfoList = devices!
            };

            if (connection is null)
            {
                // If we're sending this message to landanix
                _landanixServiceClient.SendMessageToDevice(req.DeviceId, getDeviceResponse);
            }
            else
            {
                connection.SendOkResponse(getDeviceResponse);
            }
        }

        private void GetDeviceHuntStatus(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            if (findDeviceMessage is DeviceHuntStatusRequest req)
            {
                var inHunt = _findDeviceDataProvider.InHuntSession(req.HuntDeviceId);

                var resp = new DeviceHuntStatusResponse
                {
                    Type = findDeviceMessage.Type,
                    Mode = "resp",
                    State = findDeviceMessage.State,
                    Status = "ok",
                    HuntDeviceId = req.HuntDeviceId,
                    IsHunted = inHunt
                };

                // This handler always replies over the connection. Unlike the session handlers, it
                // has no LANDANIX route.
                connection.SendOkResponse(resp);
            }
        }

        private void MarkDeviceLostStatus(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            if (findDeviceMessage is MarkDeviceLostRequest req)
            {
                // The device ids are joined into one comma-separated string, for example ["a","b"]
                // becomes "a,b".
                _findDeviceDataProvider.MarkDeviceLostStatus(string.Join(",", req.DeviceList!), req.IsLost, req.Message);
                connection.SendOkResponse(findDeviceMessage);
            }
        }

        private void SnoozeDevice(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            if (findDeviceMessage is SnoozeDeviceRequest req)
            {
                _findDeviceDataProvider.SnoozeDevice(req);
                connection.SendOkResponse(findDeviceMessage);
            }
        }

        private void UnsnoozeDevice(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            if (findDeviceMessage is UnsnoozeDeviceRequest req)
            {
                _findDeviceDataProvider.UnsnoozeDevice(req);
                connection.SendOkResponse(findDeviceMessage);
            }
        }

        private void ForwardHuntMessage(FindDeviceBaseMessage findDeviceMessage, IConnection connection)
        {
            if (findDeviceMessage is HuntMessage req)
            {
                // A null connection marks the message as coming from PRIDARA, and the status log
                // records its origin accordingly.
                var logContext = connection is null ? "PRIDARA" : "XBR";
                _findDeviceDataProvider.AddStatusLog(findDeviceMessage.SessionId, findDeviceMessage.Type, logContext, req.Message);

                // Pushes the update to the connection registered for the session, if there is one.
                // If the sender is that registered connection, it receives the message back as its
                // reply.
                if (_sessionConnections.TryGetValue(findDeviceMessage.SessionId, out var session))
                {
                    session.SendOkResponse(findDeviceMessage);
                }

                // Only messages from client connections are relayed to the device. Messages that
                // came from PRIDARA are not sent back to it.
                if (connection is not null)
                {
                    // if we're sending this message from XBR, need to relay it to PRIDARA
                    findDeviceMessage.Mode = "req";
                    _landanixServiceClient.SendMessageToDevice(req.DeviceId, req);
                }
            }
        }

        private void StopSessionPush(int sessionId)
        {
            _sessionConnections.TryRemove(sessionId, out _);
        }

        private void HandleConnectionClosed(IConnection connection)
        {
            // The matching keys are collected first and then removed one by one. Only sessions
            // that this call actually removed are unlocked, so a session removed elsewhere in the
            // meantime is not unlocked again here.
            foreach (var sessionId in _sessionConnections.Where(e => Equals(e.Value, connection)).Select(e => e.Key).ToList())
            {
                if (_sessionConnections.TryRemove(sessionId, out IConnection? conn))
                {
                    _findDeviceDataProvider.UnlockSession(sessionId);
                }
            }
        }

        private bool IsSessionInServer(FindDeviceBaseMessage message)
        {
            // SessionId 0 marks a message not tied to any session, so it is accepted on every
            // server.
            return message.SessionId == 0 || _sessionConnections.TryGetValue(message.SessionId, out _);
        }
    }
}
