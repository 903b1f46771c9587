/*
 * Runs one live view session: it takes commands from the web side, forwards them to the agent
 * connections of devices in the session, and sends device replies back over an XDS service
 * channel. Process handles the client commands, and ProcessDeviceMessage and ProcessUpdate handle
 * traffic coming back. _deviceContexts holds the devices in the session and is shared by the
 * command path, the device status event handler and reconnect logic, all of which lock it. For API
 * views, device Feed replies are gathered in _apiResults and flushed in batches by SendResult. The
 * flush happens when every expected reply has arrived, when the batch fills up, or when a timer
 * started by Start runs out.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;
using Ida.Server.Common.Models;
using Ida.Server.Common;
using Ida.Server.InsightDB;
using Ida.Server.McMessages;
using Ida.Server.Utils;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;
using Landanix.Contracts;
using static Ida.Server.DeviceContextManager;

namespace Ida.Server.Services
{
    internal class LiveViewSession : ILiveViewSession
    {
        /// <summary>
        /// Caps the number of aggregated API view entries: once _apiResults holds 1024 items, the
        /// batch is flushed early with status "more".
        /// </summary>
        private const int MaxKeyLength = 1024;

        private readonly ILogger _logger;
        private readonly IDratavoSearchService _searchService;
        private readonly LiveViewSaveSession _saveSession;
        private readonly string? _sqlConnectionString;
        /// <summary>
        /// Device id to context for every device currently joined to this session; all access locks
        /// on this dictionary, and an entry is removed as soon as a send to it fails.
        /// </summary>
        private readonly Dictionary<string, DeviceContext> _deviceContexts = new();
        private readonly ILiveViewInspector _sessionLogic;
        private readonly ILiveViewXdsService _xdsService;

        /// <summary>
        /// Kept from the last Start so that a device coming back online can be run through
        /// StartSession again with the same filter.
        /// </summary>
        private object? _filter;
        private object? _topicList;
        private string? _viewName;
        private List<object>? _apiResults; // aggregated results for API views
        /// <summary>
        /// Number of device Feed replies an API view waits for, set from the filtered device count
        /// at Start.
        /// </summary>
        private int _expectedResults;
        private int _actualResults;
        /// <summary>
        /// Set once a final ("ok") batch has been sent, after which SendResult only discards data.
        /// </summary>
        private bool _resultsReceived;

        public int SessionId { get; }

        public ICommConnection Connection { get; }

        public bool IsPaused { get; private set; }

        public LiveViewSession(ILogger logger, int sessionId)
        {
            _logger = logger;

            SessionId = sessionId;
            // Collaborators come from the service container, so a session can only be built after
            // they are registered.
            _searchService = Container.GetService<IDratavoSearchService>();
            _sessionLogic = Container.GetService<ILiveViewInspector>();
            _saveSession = Container.GetService<LiveViewSaveSession>();
            var host = Container.GetService<IConfigurationService>();
            _sqlConnectionString = host.Get().GlobalConfiguration["sqlConnectionString"];

            // The session is bound to whatever connection RemoteCallMsg reports as current when
            // the constructor runs, and the XDS channel is opened on that same connection.
            Connection = RemoteCallMsg.CurrentConnection;
            _xdsService = ServiceChannelFactory.CreateChannel<ILiveViewXdsService>(
                Connection, isStandAlone: false, isLog: false, isXds: false, useKeepAlive: true);
            _logger.LogInformation("{Connection}: Add XDS client", Connection);

            // Subscribes to the static device status event; Stop removes the handler, and until
            // then the event keeps this session reachable.
            OnDeviceStatusChanged += DeviceStatusChanged;
        }

        public LiveViewSession(ILogger logger, int sessionId, string viewName, object topicList) : this(logger, sessionId)
        {
            // The topic list arrives as raw JSON text and is stored as its parsed root element,
            // the same form a Start message supplies.
            _topicList = JsonDocument.Parse(topicList as string).RootElement;
            _viewName = viewName;
        }

        /// <summary>
        /// Dispatches a client command by its Type string; any type not matched below is broadcast
        /// unchanged to every device in the session.
        /// </summary>
        public virtual async Task Process(LiveViewMessage message)
        {
            if (message.Type == "Start")
            {
                _topicList = message.TopicList;
                _viewName = message.ViewName;

                // The raw filter is stored before it is converted below, so StartSession and later
                // reconnects get the untyped JSON value.
                _filter = message.Filter;

                // Query Sharded DBs for current devices
                var devices = _searchService.GetDevices(SessionId);

                // Start Session
                var filteredDevices = await _sessionLogic.StartSession(this, _filter, devices);

                // Set Filter Type
                message.DeviceList = null;
                if (message.Filter != null)
                {
                    // After StartSession has used it, the filter is replaced with the typed Filter
                    // so that the JSON sent to devices carries only relTime.
                    message.Filter = JsonSerializer.Deserialize<Filter>((JsonElement)message.Filter);
                }

                if (message.ViewType == ExpressionType.Api)
                {
                    // Each Start resets the API aggregation state, so a new run never mixes with
                    // results or the final flag of an earlier one.
                    _apiResults = new List<object>();
                    // Expected count is the filtered device count. Results are counted per
                    // device reply.
                    _expectedResults = filteredDevices.Count;
                    _actualResults = 0;
                    _resultsReceived = false;
                }

                // Send and Forward to Relevant Devices
                var deviceContexts = ConnectDevices(devices);
                // ConnectDevices registers every connected device, but Start goes only to those
                // that passed the filter. Devices with no live connection are not in the snapshot
                // and are skipped.
                SendToDevices(message.ToJson(), FromDeviceIds(filteredDevices, deviceContexts));

                if (message.ViewType == ExpressionType.Api)
                {
                    // Datasource every n seconds for API views
                    Task.Delay(message.Time > 0 ? message.Time : 10_000)
                        .ContinueWith(_ =>
                        {
                            try
                            {
                                // When the delay ends (Time milliseconds, or 10,000 when Time is 0
                                // or less), whatever has been gathered is sent as the final batch.
                                // If all replies already came in, SendResult has set the flag and
                                // this call only clears the list.
                                SendResult(false);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Exception while processing API View");
                            }
                        });
                }
                else if (devices.Count != filteredDevices.Count)
                {
                    // Outside API views, devices the filter dropped still get the Start, but with
                    // state "paused". For example, 5 devices with 3 passing means 2 receive a
                    // paused Start.
                    message.State = "paused";
                    SendToDevices(message.ToJson(),
                        FromDeviceIds(devices.Except(filteredDevices), deviceContexts));
                }
            }
            else if (message.Type == "GetDeviceDetails"
                     || message.Type == "NetTest"
                     || message.Type == "NetTrkStart")
            {
                // Send message to device and expect a response
                SendToDevices(message.ToJson(), FromDeviceId(message.DeviceId));
            }
            else if (message.Type == "GetFeed")
            {
                // Send message to device and expect a response
                var list = JsonSerializer.Deserialize<ICollection<JsonElement>>((JsonElement)message.DeviceList);
                // Each entry of the device list is sent the same message; entries without a dId
                // property are skipped.
                foreach (var element in list)
                {
                    if (element.TryGetProperty("dId", out var id))
                    {
                        var deviceId = id.GetString();
                        SendToDevices(message.ToJson(), FromDeviceId(deviceId));
                    }
                }
            }
            else if (message.Type == "GetHover")
            {
                // Send message to device and expect a response
                if (message.DeviceId != null)
                {
                    SendToDevices(message.ToJson(), FromDeviceId(message.DeviceId));
                }
            }
            else if (message.Type == "Pause")
            {
                IsPaused = true;
                // The pause goes to a snapshot of all joined devices before the inspector is told
                // to pause.
                SendToDevices(message.ToJson(), GetDeviceContexts());
                await _sessionLogic.PauseSession();
            }
            else if (message.Type == "Resume")
            {
                IsPaused = false;
                var allDevices = GetDeviceContexts();
                // The inspector decides which devices resume; only those receive the Resume
                // message, and the rest stay paused.
                var resumedIds = await _sessionLogic.ResumeSession(allDevices.Keys);
                SendToDevices(message.ToJson(), FromDeviceIds(resumedIds, allDevices));
            }
            else if (message.Type == "GetXTSchema")
            {
                var deviceId = message.DeviceId!;
                // This lookup uses the global context manager rather than the session dictionary,
                // so the device does not have to be joined to the session.
                var cntx = DeviceContextManager.FromDeviceId(deviceId);
                if (cntx is not { Connection.DataLink.IsConnected: true })
                {
                    _logger.LogError("LiveView: Unknown device id [{DeviceId}]", deviceId);
                }
                else
                {
                    message.DeviceId = null;
                    // We can't attach the device Id in a View with access to all XDids, since we
                    // can only have one device
                    var response = DeviceMuxMsg.CreateLiveViewMsg(message.ToJson());
                    SendToDevice(cntx, response);
                }
            }
            else
            {
                // Unrecognized command types are broadcast to all joined devices.
                SendToDevices(message.ToJson(), GetDeviceContexts());
            }
        }

        /// <summary>
        /// Returns false only when forwarding to XDS throws, which the log treats as ending the
        /// session; suppressed, saved and table messages return true.
        /// </summary>
        public virtual async Task<bool> ProcessDeviceMessage(LiveViewMessage message, string payload)
        {
            // The inspector sees every device message first, and its verdict decides whether it is
            // dropped, rewritten or passed on as is.
            var result = await _sessionLogic.Inspect(message.Type ?? string.Empty, message.Style ?? string.Empty,
                message.DeviceList);

            // Do not forward to Clients
            if (result.Action == InspectionAction.Suppress)
            {
                return true;
            }

            // Replace with Result Only
            if (result.Action == InspectionAction.Update)
            {
                // The inspector's device list replaces the original, and the payload is
                // re-serialized so that everything downstream forwards the rewritten message.
                message.DeviceList = result.DeviceList;

                // Overwrite Payload
                payload = message.ToJson();
            }

            // Save to Database
            if (message.Type == "SaveSessFeed")
            {
                SaveToDatabase(message);
            }
            else if (message.Type == "BuildTableFeed")
            {
                ForwardDataTable(payload);
            }
            else
            {
                // Forward to Web
                try
                {
                    if (message.Type == "Feed")
                    {
                        // API view, aggregate data before forwarding
                        if (_apiResults != null)
                        {
                            ICollection<object>? deviceList = null;
                            // A device list may arrive as a JsonElement array or as a JsonArray;
                            // any other shape leaves it null, but the reply still counts below.
                            if (message.DeviceList is JsonElement { ValueKind: JsonValueKind.Array } element)
                            {
                                deviceList = JsonSerializer.Deserialize<ICollection<object>>(element);
                            }
                            else if (message.DeviceList is JsonArray array)
                            {
                                deviceList = JsonSerializer.Deserialize<ICollection<object>>(array.ToJsonString());
                            }

                            lock (_apiResults)
                            {
                                if (deviceList != null)
                                {
                                    _apiResults.AddRange(deviceList);
                                }
                                // Each Feed reply counts once, even when it carries no entries, so
                                // a device with nothing to report still completes the expected
                                // total.
                                _actualResults++;

                                // For example, with 4 expected replies the 4th one triggers a
                                // final flush (more false). If 1024 entries pile up after 2
                                // replies, a "more" batch goes out and collection continues.
                                if (_actualResults >= _expectedResults || _apiResults.Count >= MaxKeyLength)
                                {
                                    SendResult(_actualResults < _expectedResults);
                                }
                            }
                        }
                        else
                        {
                            // Non-API views stream each device Feed straight to XDS with no
                            // aggregation.
                            await _xdsService.Feed(message.SessionId, payload);
                        }
                    }
                    else
                    {
                        await _xdsService.Process(payload);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "{Connection}: LiveView[{SessionId}]: Error sending message {Message}",
                        Connection, SessionId, message);
                    _logger.LogInformation("{Connection}: LiveView[{SessionId}]: Terminating session", Connection,
                        SessionId);
                    return false;
                }
            }
            return true;
        }

        public virtual async Task<bool> ProcessUpdate(LiveViewIndoorPosition position)
        {
            // The inspector turns an indoor position update into an optional device payload and an
            // optional XDS payload, and either can be absent.
            var result = _sessionLogic.ProcessUpdate(position);
            if (result.DevicePayload != null)
            {
                SendToDevices(result.DevicePayload, FromDeviceId(position.McDeviceId));
            }

            if (result.XdsPayload != null)
            {
                await _xdsService.Process(result.XdsPayload);
            }

            // The inspector's IsActive flag is passed back to the caller to report whether the
            // session still wants updates.
            return result.IsActive;
        }

        public virtual void Stop()
        {
            OnDeviceStatusChanged -= DeviceStatusChanged;

            // Blocks the calling thread until the inspector has stopped, since Stop itself is
            // synchronous.
            _sessionLogic.StopSession().GetAwaiter().GetResult();
        }

        public Task ForwardToDevices(string payload, IReadOnlyCollection<string> deviceIds)
        {
            // Ids that are not joined to the session are skipped without notice.
            var contexts = GetDeviceContexts();
            SendToDevices(payload, FromDeviceIds(deviceIds, contexts));
            return Task.CompletedTask;
        }

        public async Task SendToXds(string payload)
        {
            await _xdsService.Process(payload);
        }

        public IReadOnlyCollection<string> GetDeviceIds()
        {
            return GetDeviceContexts().Keys;
        }

        private void SaveToDatabase(LiveViewMessage message)
        {
            // Saved-session feeds are handed to the save session under the message's
            // SavedSessionId and are not forwarded to the web side.
            _saveSession.Process(message.SavedSessionId, message);
        }

        private void ForwardDataTable(string payload)
        {
            // Table feeds are written straight to SQL using the connection string from global
            // configuration.
            LiveViewData.InsertDeviceTableData(payload, _sqlConnectionString);
        }

        private void SendToDevices(string payload, IEnumerable<KeyValuePair<string, DeviceContext>> deviceContexts)
        {
            // The device message is built once and shared by every device in the batch.
            var response = DeviceMuxMsg.CreateLiveViewMsg(payload);

            foreach (var (deviceId, context) in deviceContexts)
            {
                var success = SendToDevice(context, response);
                // A failed send drops the device from the session, so later broadcasts and
                // snapshots no longer include it.
                if (!success)
                {
                    lock (_deviceContexts)
                    {
                        _deviceContexts.Remove(deviceId);
                    }
                }
            }
        }
        /// <summary>
        /// Because this is an iterator, the lock is taken only when the caller starts enumerating
        /// and is held while the caller handles the yielded pair. The nested lock in SendToDevices
        /// still works because Monitor locks are re-entrant on the same thread.
        /// </summary>
        private IEnumerable<KeyValuePair<string, DeviceContext>> FromDeviceId(string? deviceId)
        {
            lock (_deviceContexts)
            {
                if (!_deviceContexts.TryGetValue(deviceId!, out var context))
                {
                    yield break;
                }

                yield return new KeyValuePair<string, DeviceContext>(deviceId!, context);
            }
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate and send without holding the lock while
        /// SendToDevices removes failed devices from the live dictionary.
        /// </summary>
        private Dictionary<string, DeviceContext> GetDeviceContexts()
        {
            lock (_deviceContexts)
            {
                // Return immutable snapshot
                return new Dictionary<string, DeviceContext>(_deviceContexts);
            }
        }

        /// <summary>
        /// Lazily pairs each id with its context from the given snapshot; ids missing from the
        /// snapshot produce nothing.
        /// </summary>
        private IEnumerable<KeyValuePair<string, DeviceContext>> FromDeviceIds(IEnumerable<string> deviceIds, Dictionary<string, DeviceContext> contexts)
        {
            foreach (var deviceId in deviceIds)
            {
                if (contexts.TryGetValue(deviceId, out var context))
                {
                    yield return new KeyValuePair<string, DeviceContext>(deviceId, context);
                }
            }
        }

        /// <summary>
        /// Only devices with a connected data link are added; existing entries are kept and a
        /// repeated id just overwrites its context. The snapshot returned afterwards includes
        /// devices joined earlier.
        /// </summary>
        private Dictionary<string, DeviceContext> ConnectDevices(IEnumerable<string> deviceIds)
        {
            lock (_deviceContexts)
            {
                foreach (var deviceId in deviceIds)
                {
                    var context = DeviceContextManager.FromDeviceId(deviceId);
                    if (context is not { Connection.DataLink.IsConnected: true })
                    {
                        _logger.LogError("LiveView[{SessionId}]: Unknown device id [{Device}]", SessionId, deviceId);
                        continue;
                    }

                    _deviceContexts[deviceId] = context;
                }
                // Return immutable snapshot
                return new Dictionary<string, DeviceContext>(_deviceContexts);
            }
        }

        private bool SendToDevice(DeviceContext c, Message message)
        {
            if (c?.Connection?.DataLink?.IsConnected == true)
            {
                // Agents whose AgentBuild is below 250000000 are refused, and the caller treats
                // this like a failed send and removes the device.
                if (c.AgentBuild < 250000000)
                {
                    _logger.LogDebug("{Connection}: Agent Version Incompatible", c.Connection);
                    return false;
                }
                try
                {
                    // Any exception from Send is logged and turned into false, so one bad
                    // connection does not stop a broadcast.
                    c.Connection.Send(message);
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "{Connection}: Error sending message {@Message}", c.Connection, message);
                }
            }

            return false;
        }

        /// <summary>
        /// Runs as an async void event handler that nobody awaits, so the try/catch here is the
        /// only place its exceptions are observed.
        /// </summary>
        private async void DeviceStatusChanged(DeviceContext context, bool online)
        {
            try
            {
                if (online)
                {
                    // Rejoin session if newly online
                    if (context.LiveViewSessions?.Contains(SessionId) ?? false)
                    {
                        // Only a device whose LiveViewSessions list names this session id is
                        // brought back in.
                        await ConnectDevice(context.DeviceId);
                    }
                }
                // The old connection of a device that has connected again leaves it in the session.
                else if (FromDeviceId(context.DeviceId) is null)
                {
                    // DisconnectDevice does nothing for a device that is not joined, so a repeated
                    // offline event sends no second notice.
                    await DisconnectDevice(context.DeviceId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "{Connection}: Error changing device's live view status {Online}",
                    context.Connection, online);
            }
        }

        private async Task ConnectDevice(string deviceId)
        {
            // Runs the stored filter on just this device; it rejoins paused if the whole session
            // is paused or the filter drops it.
            var result = await _sessionLogic.StartSession(this, _filter, [deviceId]);
            var isPaused = IsPaused || !result.Contains(deviceId);
            // do not send the filter, client requests the filter value
            var message = new LiveViewMessage
            {
                Type = "Start",
                Mode = "notify",
                SessionId = SessionId,
                State = isPaused ? "paused" : "live",
                TopicList = _topicList,
                ViewName = _viewName
            }.ToJson();

            var response = DeviceMuxMsg.CreateLiveViewMsg(message);
            var context = DeviceContextManager.FromDeviceId(deviceId);
            // The device is added to the session only if the Start notice actually reached it.
            var success = SendToDevice(context, response);
            if (!success)
            {
                return;
            }

            lock (_deviceContexts)
            {
                _deviceContexts[deviceId] = context;
            }
        }

        private async Task DisconnectDevice(string deviceId)
        {
            lock (_deviceContexts)
            {
                if (!_deviceContexts.ContainsKey(deviceId))
                {
                    return;
                }

                _deviceContexts.Remove(deviceId);
            }

            // cut feed completely, client instructs module to provide feed
            var message = new LiveViewMessage
            {
                Type = "Feed",
                SessionId = SessionId,
                Style = "dc",
                Mode = "notify",
                State = "live",
                DeviceId = deviceId
            };

            // XDS learns of the disconnect ("dc" style) before the inspector stops tracking the
            // device.
            await _xdsService.Process(message.ToJson());
            await _sessionLogic.StopSession(deviceId);
        }

        /// <summary>
        /// Called both from the delayed task and from ProcessDeviceMessage, so everything runs
        /// under the _apiResults lock. Once a final ("ok") batch has gone out, _resultsReceived
        /// stays true until the next Start and later calls only clear the list; "more" batches can be sent repeatedly
        /// before that.
        /// </summary>
        private void SendResult(bool more)
        {
            // _apiResults is null outside API views, so the call does nothing there.
            if (_apiResults != null)
            {
                lock (_apiResults)
                {
                    if (!_resultsReceived)
                    {
                        // A "more" batch leaves the flag false so further batches can follow; only
                        // a final batch sets it.
                        _resultsReceived = !more;

                        var liveViewMessage = new LiveViewMessage
                        {
                            Type = "Feed",
                            Mode = "resp",
                            Status = more ? "more" : "ok",
                            State = "live",
                            SessionId = SessionId,
                            DeviceList = _apiResults
                        };

                        // The message is serialized here, before the Clear below, so the batch
                        // sent keeps its entries. The XDS call is not awaited.
                        _ = _xdsService.Feed(SessionId, liveViewMessage.ToJson());
                    }

                    // The list is cleared even after the final batch, so replies arriving late are
                    // dropped rather than piling up.
                    _apiResults.Clear();
                }
            }
        }

        // keeps session running after restart of Landanix service
        public void SessionStartOnLANDANIXRestart()
        {
            // Rebuilds the same Start notice used on reconnect, keeping the current paused or live
            // state.
            var message = new LiveViewMessage
            {
                Type = "Start",
                Mode = "notify",
                SessionId = SessionId,
                State = IsPaused ? "paused" : "live",
                TopicList = _topicList,
                ViewName = _viewName
            }.ToJson();

            var response = DeviceMuxMsg.CreateLiveViewMsg(message);

            // The device list is queried again instead of reusing _deviceContexts, so devices
            // found by the search service that were not joined can join now.
            var devices = _searchService.GetDevices(SessionId);

            lock (_deviceContexts)
            {
                foreach (var deviceId in devices)
                {
                    var context = DeviceContextManager.FromDeviceId(deviceId);
                    if (context is not { Connection.DataLink.IsConnected: true })
                    {
                        _logger.LogError("LiveView:SessionStartOnLANDANIXRestart[{SessionId}]: Unknown device id {Device}", SessionId, deviceId);
                        continue;
                    }

                    // Only devices that accept the resent Start are put back in the session
                    // dictionary.
                    var success = SendToDevice(context, response);
                    if (success)
                    {
                        _deviceContexts[deviceId] = context;
                    }
                }
            }
        }

        /// <summary>
        /// Typed form of the client filter; only its relTime field is read back.
        /// </summary>
        private class Filter
        {
            [JsonPropertyName("relTime")]
            public IEnumerable<int> TimeRange { get; set; }
        }
    }
}
