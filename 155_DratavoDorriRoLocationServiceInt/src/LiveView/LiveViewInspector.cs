/*
 * Connects a live view session to an external location service that tracks devices indoors. It
 * starts, pauses and stops sessions on the service for a floor and a set of devices, and keeps the
 * newest indoor position for each device in a shared cache. It turns position updates from the
 * service into resume, pause and feed payloads. It also inspects incoming live view feed messages
 * and keeps, suppresses or rewrites each one using the cache, the service or the history provider.
 * StartSession must run first, because most entry points ignore calls until the started flag is
 * set. Connection-change events restart the service session on reconnect, and on disconnect they
 * send pause, feed and error payloads.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Core.LiveView;
using Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView.Payload;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView
{
    /// <summary>
    /// Holds the state of one live view session. StartSession sets the session id, floor and
    /// started flag, and later calls read them.
    /// </summary>
    internal class LiveViewInspector : ILiveViewInspector
    {
        /// <summary>
        /// Newest known indoor position for each device, keyed by McDeviceId. Entries are written
        /// by service start results, position updates and history lookups, and removed by
        /// StopSession(deviceId).
        /// </summary>
        private readonly ConcurrentDictionary<string, LiveViewIndoorPosition> _positions = new();
        /// <summary>
        /// Either the injected client or a timeout wrapper around it. Every call and the connection
        /// event below go through this field.
        /// </summary>
        private readonly ILocationServiceClient _client;
        private readonly IXSightCookRepository _deviceRepository;
        private readonly IHistoryProvider _historyProvider;
        private readonly TimeProvider _timeProvider;
        private readonly ILogger<LiveViewInspector> _logger;
        
        /// <summary>
        /// Set by StartSession and stays null before that. UpdateSession and the payload senders
        /// check for null.
        /// </summary>
        private ILiveViewSession? _liveViewSession;
        /// <summary>
        /// Guid.Empty means no floor filter. Most reactions below only pause or resume devices when
        /// a floor is set.
        /// </summary>
        private Guid _floorId;
        /// <summary>
        /// Set by StartSession, and no shown code resets it. Resume, update, stop, refresh and
        /// inspection calls are ignored while it is false.
        /// </summary>
        private bool _started;
        private int _sessionId;
        /// <summary>
        /// Server id from the agent configuration. Only CreateErrorPayload uses it, as the instance
        /// id of error payloads.
        /// </summary>
        private readonly int _landanixInstanceId;

        public LiveViewInspector(
            ILocationServiceClient client,
            IXSightCookRepository deviceRepository,
            IHistoryProvider historyProvider,
            IOptions<LocationInspectorConfiguration> config,
            IOptions<AgentServiceConfiguration> landanixConfig,
            TimeProvider timeProvider,
            ILogger<LiveViewInspector> logger)
        {
            // A positive ConnectionTimeoutSeconds wraps the client with that timeout. Zero or a
            // negative value uses the client as given.
            _client = config.Value.ConnectionTimeoutSeconds > 0
                ? new LocationServiceConnectionWrapper(
                    client,
                    timeProvider,
                    TimeSpan.FromSeconds(config.Value.ConnectionTimeoutSeconds))
                : client;
            _deviceRepository = deviceRepository;
            _historyProvider = historyProvider;
            _timeProvider = timeProvider;
            _logger = logger;

            // If the client is already down at construction, the history provider gets a
            // disconnect time now. The connection event would not report a disconnect that
            // happened earlier.
            if (!_client.IsConnected)
            {
                _historyProvider.DisconnectTime = _timeProvider.GetUtcNow().UtcDateTime;
            }

            // The subscription is made after the fields are assigned, because the handler reads
            // them.
            _client.OnServiceConnectionChanged += OnConnectionStatusChanged;
            _landanixInstanceId = landanixConfig.Value.ServerId;
        }

        /// <summary>
        /// Inspect matches these with IsAssignableFrom, so exceptions derived from these types also
        /// count as database failures.
        /// </summary>
        private static readonly HashSet<Type> DatabaseExceptions = new()
        {
            typeof(DataException),
            typeof(DbException),
            typeof(DBConcurrencyException)
        };

        /// <summary>
        /// Stores the session context, then asks the service to start tracking. With a floor
        /// filter, only the devices the service reports as tracked are returned; otherwise the
        /// given ids are returned unchanged.
        /// </summary>
        public async Task<IReadOnlyCollection<string>> StartSession(
            ILiveViewSession liveViewSession,
            object filter,
            IReadOnlyCollection<string> deviceIds)
        {
            _liveViewSession = liveViewSession;
            _sessionId = liveViewSession.SessionId;
            // The floor id comes from the session filter. Guid.Empty means the session covers all
            // floors.
            _floorId = LiveViewPayload.GetFloorId(filter);
            _started = true;
            
            // Returns null when the service is unreachable, rejects the start or throws. The floor
            // branch below then returns an empty list.
            var positions = await StartLocationServiceSession(liveViewSession.SessionId, _floorId, deviceIds);
            
            // For example, with a floor set and positions for devices A and B only, the result is
            // [A, B] even if C was requested.
            return _floorId != Guid.Empty 
                ? positions?.Select(x => x.McDeviceId).ToList() ?? [] 
                : deviceIds;
        }

        /// <summary>
        /// Restarts the service session with the stored session id and floor. Devices the service
        /// no longer tracks are reported to XDS through OnSessionResumed.
        /// </summary>
        public async Task<IReadOnlyCollection<string>> ResumeSession(IReadOnlyCollection<string> allDeviceIds)
        {
            if (!_started)
            {
                _logger.LogWarning("Session not started, will ignore resume request. Session {SessionId}.", _sessionId);
                return allDeviceIds;
            }

            // Runs even without a floor filter, so the service session is refreshed and the
            // position cache gets the returned positions.
            var positions = await StartLocationServiceSession(_sessionId, _floorId, allDeviceIds);
            
            return _floorId == Guid.Empty 
                ? allDeviceIds
                : await OnSessionResumed(positions, allDeviceIds);
        }

        /// <summary>
        /// Handles one position pushed by the service. It merges the position into the cache and
        /// decides whether the device entered or left tracking. The third value of UpdateResult
        /// tells the caller whether the device is still active.
        /// </summary>
        public UpdateResult ProcessUpdate(LiveViewIndoorPosition position)
        {
            _logger.LogTrace("Processing LocationService position update {Position}", position);
            if (!_started)
            {
                _logger.LogWarning("Session not started, will ignore update request. Session {SessionId}.", _sessionId);
                return new UpdateResult(null, null, IsActive: true);
            }

            // With a floor filter, a position on another floor is rewritten as an untracked
            // position on the session floor. The device then counts as having left the floor.
            if (_floorId != Guid.Empty && position.LocationId != _floorId)
            {
                position = position with { LocationId = _floorId, IsTracked = false };
            }
            
            // Passing true copies the cached IsActive flag onto the new position, so the service
            // update does not reset it.
            var previous = AddPosition(position, true);
            // AddPosition returns the incoming position itself when the cached one has a later
            // timestamp. That case means this update is older than what is already known.
            if (previous == position)
            {
                _logger.LogDebug(
                    "Old position received for {DeviceId}, will ignore it. Session: {SessionId}",
                    position.McDeviceId,
                    _sessionId);
                return new UpdateResult(null, null, IsActive: true);
            }
            
            // The second argument marks a status change. On entry, the previous position was
            // missing or untracked. On exit, the previous position was missing or tracked.
            return position.IsTracked
                ? GetDeviceEnterReaction(position, previous is not { IsTracked: true })
                : GetDeviceExitReaction(position, previous is null || previous.IsTracked);
            
        }

        public Task PauseSession()
            => StopLocationServiceSession(new LiveViewLocationFilter {ClientId =  _client.ClientId, SessionId = _sessionId, FloorId = _floorId}, "Pause");

        public Task StopSession()
            => StopLocationServiceSession(new LiveViewLocationFilter {ClientId =  _client.ClientId, SessionId = _sessionId, FloorId = _floorId}, "Stop");

        /// <summary>
        /// Removes the device from the cache before asking the service to stop tracking it. A later
        /// message for that device then starts with no cached position.
        /// </summary>
        public Task StopSession(string deviceId)
        {
            _positions.TryRemove(deviceId, out _);
            return StopLocationServiceSession(
                new LiveViewLocationFilter {ClientId = _client.ClientId, SessionId = _sessionId, FloorId = _floorId, DeviceIds = [deviceId]},
                "Stop_" + deviceId);
        }
        
        /// <summary>
        /// Sends a stop or pause filter to the service for the floor's tracker. Every failure is
        /// logged and swallowed, so callers never see an exception from this method.
        /// </summary>
        private async Task StopLocationServiceSession(LiveViewLocationFilter filter, string command)
        {
            try
            {
                if (!_started)
                {
                    _logger.LogWarning(
                        "Session not started, will ignore {Command}. Session: {SessionId}.",
                        command,
                        _sessionId);
                    return;
                }

                _logger.LogTrace("Executing {Command} for session {SessionId} and floor {FloorId}",
                    command, _sessionId, _floorId);

                // The device id is only used in log messages. It is null for whole-session stops.
                var deviceId = filter.DeviceIds.FirstOrDefault();
                // A null tracker means no connection for this floor, and the stop is skipped.
                var sessionTracker = await _client.GetService<ILiveViewSessionTracker>(filter.FloorId);
                if (sessionTracker is null)
                {
                    _logger.LogWarning(
                        "No connection to the LocationService floor {FloorId} while processing Stop. Session: {SessionId}. Device: {DeviceId}.",
                        filter.FloorId,
                        filter.SessionId,
                        deviceId);
                    return;
                }

                var result = await sessionTracker.StopSession(filter);
                if (!result.Success)
                {
                    _logger.LogWarning(
                        "Location Service returned {Result} processing Stop. Session: {SessionId}. Device: {DeviceId}.",
                        result,
                        filter.SessionId,
                        deviceId);
                }
                else
                {
                    _logger.LogTrace(
                        "LV stop session result form the LocationService: {Result}. Device: {DeviceId}.",
                        result,
                        deviceId);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while sending {Command} to the Location Service.", command);
            }
            
        }

        /// <summary>
        /// Builds the payloads for a device that is tracked on this update. With a floor filter, a
        /// device that newly entered the floor gets only a resume payload. In every other case the
        /// feed payload with the current position is kept, and the remaining branches differ only
        /// in logging.
        /// </summary>
        private UpdateResult GetDeviceEnterReaction(LiveViewIndoorPosition position, bool statusChange)
        {
            string? resumePayload = null;
            string? feedPayload = LiveViewPayload.GetFeedPayload(position, _sessionId, _timeProvider.GetUtcNow().UtcDateTime);

            // A status change on a floor replaces the feed payload with a resume payload, so the
            // device's own updates start again.
            if (statusChange && _floorId != Guid.Empty)
            {
                _logger.LogDebug(
                    "Device {DeviceId} entered the floor {FloorId}, resuming updates. Session: {SessionId}.",
                    position.McDeviceId,
                    _floorId,
                    _sessionId);
                resumePayload = LiveViewPayload.GetResumePayload(_sessionId);
                feedPayload = null;
            }
            else if (position.IsActive != true)
            {
                // Logs only. The feed payload built above is still returned.
                _logger.LogDebug(
                    "Skipping LocationService update, {DeviceId} is inactive. Session: {SessionId}",
                    position.McDeviceId,
                    _sessionId);
            }
            else if (!statusChange)
            {
                _logger.LogDebug(
                    "Device {DeviceId} moved, forwarding position update. Session: {SessionId}.",
                    position.McDeviceId,
                    _sessionId);
            }
            else if (_floorId == Guid.Empty)
            {
                _logger.LogDebug(
                    "Device {DeviceId} entered, will start replacing its position. Session: {SessionId}.",
                    position.McDeviceId,
                    _sessionId);
            }

            // A null IsActive counts as active. Only an explicit false reports the device as
            // inactive.
            return new UpdateResult(resumePayload, feedPayload, position.IsActive != false);
        }

        /// <summary>
        /// Builds the payloads for a device that is not tracked on this update. Pause and feed
        /// payloads are produced only when a tracked device leaves a set floor. Without a floor, or
        /// when the device was already untracked, both payloads stay null.
        /// </summary>
        private UpdateResult GetDeviceExitReaction(LiveViewIndoorPosition position, bool statusChange)
        {
            string? pausePayload = null;
            string? feedPayload = null;
            if (!statusChange)
            {
                _logger.LogDebug(
                    "Device {DeviceId} exit, but was already marked as not tracked. Session: {SessionId}.",
                    position.McDeviceId,
                    _sessionId);
            }
            else if (_floorId == Guid.Empty)
            {
                _logger.LogDebug(
                    "Device {DeviceId} exit, will stop replacing its position. Session: {SessionId}",
                    position.McDeviceId,
                    _sessionId);
            }
            else
            {
                pausePayload = LiveViewPayload.GetPausePayload(_sessionId);
                feedPayload = LiveViewPayload.GetFeedPayload(position, _sessionId, _timeProvider.GetUtcNow().UtcDateTime);
                _logger.LogDebug(
                    "Device {DeviceId} left the floor {FloorId}, pausing updates. Session: {SessionId}.",
                    position.McDeviceId,
                    _floorId,
                    _sessionId);
            }

            // The flag is false only when the device is explicitly inactive and there is no floor
            // filter. For example, IsActive false with Guid.Empty gives false, while the same
            // device with a floor set gives true.
            bool suppress = position.IsActive != false || _floorId != Guid.Empty;
            return new UpdateResult(pausePayload, feedPayload, suppress);
        }
        /// <summary>
        /// Asks the service tracker for the floor to start tracking the given devices, and merges
        /// every returned position into the cache. Returns one newest position per device. Returns
        /// null when there is no tracker, the service reports failure, or any exception is thrown.
        /// </summary>
        private async Task<IReadOnlyCollection<LiveViewIndoorPosition>?> StartLocationServiceSession(
            int sessionId, 
            Guid floorId,
            IReadOnlyCollection<string> deviceIds)
        {
            try
            {
                _logger.LogTrace(
                    "Starting LV session {SessionId} for the '{FloorId}' floor and [{@devices}]",
                    sessionId,
                    floorId,
                    deviceIds);

                // GetService returns null when the floor's service cannot be reached.
                var sessionTracker = await _client.GetService<ILiveViewSessionTracker>(floorId);
                if (sessionTracker is null)
                {
                    return null;
                }

                var result = await sessionTracker.StartSession(new LiveViewLocationFilter
                {
                    ClientId = _client.ClientId,
                    DeviceIds = deviceIds,
                    FloorId = floorId,
                    SessionId = sessionId
                });
                
                if (!result.Success)
                {
                    _logger.LogWarning(
                        "Location Service returned {Result} trying to process start command. Session: {SessionId}.",
                        result,
                        sessionId);
                    return null;
                }
                _logger.LogTrace("LV start session result form the LocationService: {Result}", result);

                // The service may return several positions for one device. This keeps the newest
                // one per McDeviceId.
                var uniquePositions = new Dictionary<string, LiveViewIndoorPosition>();
                foreach (var position in result.Positions)
                {
                    // Passing false keeps the IsActive value that came from the service instead of
                    // copying the cached one.
                    AddPosition(position, false);
                    // The comparison is strict, so on equal timestamps the first position returned
                    // wins. For example, A@10 followed by A@12 keeps A@12, while A@12 followed by
                    // A@12 keeps the first.
                    if (!uniquePositions.ContainsKey(position.McDeviceId) ||
                        uniquePositions[position.McDeviceId].Timestamp < position.Timestamp)
                    {
                        uniquePositions[position.McDeviceId] = position;
                    }
                }

                return uniquePositions.Values;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while sending Start command to the Location Service.");
            }
            
            return null;
        }

        /// <summary>
        /// Inserts or replaces the cached position for the device. It returns the position that was
        /// not stored: the old cached one after a replacement, the incoming one when the cache was
        /// newer, or null for a new device.
        /// </summary>
        private LiveViewIndoorPosition? AddPosition(LiveViewIndoorPosition position, bool updateIsActive)
        {
            LiveViewIndoorPosition? previousPosition = null;
            _positions.AddOrUpdate(
                position.McDeviceId,
                _ => position,
                (_, old) =>
                {
                    // A cached position with a strictly later timestamp wins. The incoming one is
                    // returned so that ProcessUpdate can detect a stale update. Equal timestamps
                    // fall through, and the incoming position replaces the cached one.
                    if(old.Timestamp > position.Timestamp)
                    {
                        previousPosition = position;
                        return old;
                    }

                    // ConcurrentDictionary may call this delegate more than once under contention,
                    // so the captured value comes from the last call.
                    previousPosition = old;
                    // A cached null IsActive becomes false on the new position, because of the ==
                    // true comparison.
                    if (updateIsActive)
                    {
                        position.IsActive = old.IsActive == true;
                    }
                    return position;
                });
            return previousPosition;
        }

        /// <summary>
        /// Event handler for connection changes. Because it is async void, exceptions are caught
        /// here, as no caller could observe them.
        /// </summary>
        private async void OnConnectionStatusChanged(object? sender, bool isConnected)
        {
            _logger.LogDebug("LocationService IsConnected: {IsConnected}", isConnected);
            // The history provider gets the disconnect time while the service is down, and null
            // once it is back.
            _historyProvider.DisconnectTime = isConnected ? null : _timeProvider.GetUtcNow().UtcDateTime;
            try
            {
                await UpdateSession();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while updating session after connection change. Session: {SessionId}.", _sessionId);
            }
        }

        /// <summary>
        /// Chooses between the reconnect and disconnect handling. It reads the client's current
        /// state rather than the event argument, so it acts on the latest status.
        /// </summary>
        private async Task UpdateSession()
        {
            if (!_started)
            {
                _logger.LogWarning("Session not started, will ignore refresh request. Session {SessionId}.", _sessionId);
                return;
            }

            if (_liveViewSession is null)
            {
                _logger.LogWarning(
                    "LiveView Session null, can't update session. Session {SessionId}.", 
                    _sessionId);
                return;
            }

            if (_client.IsConnected)
            {
                await OnLocationServiceReconnected(_liveViewSession.GetDeviceIds());
            }
            else
            {
                OnLocationServiceDisconnected();
            }
        }

        /// <summary>
        /// Restarts the service session for all devices in the live view session. With a floor set,
        /// it sends a resume payload to each device the service reports as tracked.
        /// </summary>
        private async Task OnLocationServiceReconnected(IReadOnlyCollection<string> deviceIds)
        {
            _logger.LogDebug("Refreshing positions after Location Service reconnect. Session: {SessionId}.", _sessionId);

            var trackedDevices = await StartLocationServiceSession(_sessionId, _floorId, deviceIds);
            // A null result means the restart failed. Without a floor there is nothing to pause or
            // resume, so nothing is sent.
            if (trackedDevices is null || _floorId == Guid.Empty)
            {
                _logger.LogDebug("Nothing to refresh for session {SessionId}", _sessionId);
                return;
            }

            _logger.LogTrace(
                "Sending resume command for devices [{BatchUpdate}]. Session: {SessionId}.", 
                deviceIds,
                _sessionId);

            if (_liveViewSession is not null)
            {
                // The resume goes only to the tracked devices, not to every device id passed in.
                await _liveViewSession.ForwardToDevices(
                    LiveViewPayload.GetResumePayload(_sessionId),
                    trackedDevices.Select(x => x.McDeviceId).ToList());
            }
        }

        /// <summary>
        /// Reports every device the service did not return as on no floor, by sending it with
        /// Guid.Empty to XDS. Returns the tracked ids. A null positions list treats all devices as
        /// untracked.
        /// </summary>
        private async Task<IReadOnlyCollection<string>> OnSessionResumed(IReadOnlyCollection<LiveViewIndoorPosition>? positions, IReadOnlyCollection<string> allDeviceIds)
        {
            var ids = (positions ?? []).Select(x => x.McDeviceId).ToList();
            // For example, with all ids [A, B, C] and tracked [A], B and C are sent with
            // Guid.Empty.
            var deviceIds = allDeviceIds.Except(ids).Select(d => (d, Guid.Empty));
            var xdsPayload = LiveViewPayload.GetFeedPayload(_sessionId, deviceIds);
            if (_liveViewSession is not null && !string.IsNullOrEmpty(xdsPayload))
            {
                await _liveViewSession.SendToXds(xdsPayload);
            }

            return ids;
        }

        /// <summary>
        /// Marks every tracked cached position as untracked. Returns the device id and floor of
        /// every cached position, not only of those that were tracked.
        /// </summary>
        private List<(string id, Guid floor)> AdjustTrackedPositions()
        {
            var trackedDevices = _positions
                .Where(position => position.Value.IsTracked)
                .ToList();
            
            foreach (var position in trackedDevices)
            {
                var notTracked = position.Value with { IsTracked = false };
                // TryUpdate only replaces the entry if it still holds the value read above. A
                // position that changed in between is left as it is.
                _positions.TryUpdate(position.Key, notTracked, position.Value);
            }

            return _positions.Select(position => (position.Value.McDeviceId, position.Value.LocationId))
                .ToList();
        }

        /// <summary>
        /// Wraps an error code into a payload that names the LANDANIX source and this server's
        /// instance id. The id is formatted with the invariant culture.
        /// </summary>
        private string CreateErrorPayload(short errorCode)
        {
            return LiveViewPayload.GetErrorPayload(
                _sessionId,
                errorCode,
                "LANDANIX",
                _landanixInstanceId.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reports a database failure to XDS with error code 202.
        /// </summary>
        private void OnDatabaseQueryFailure()
        {
            var payload = CreateErrorPayload(202);
            _logger.LogTrace(
                "Database failure on Location Service. Session {SessionId}.",
                _sessionId);
            _liveViewSession?.SendToXds(payload);
        }
        
        /// <summary>
        /// Partial indoor tracking will be reported to those devices that are/were on show (aka \"on a floor\").
        /// To maintain the correct history, re-entry message needs to be sent to the indoor tracking requestors (aka \"on floor devices\").
        /// Exit message can come from the Indoor Tracking and LANDANIX can report all \"on a floor\" devices as exited in one go.
        /// </summary>
        private void OnLocationServiceDisconnected()
        {
            // Drops tracked flags from the cache first, so later updates count as fresh entries.
            // Error code 201 is sent in both branches below.
            var devicePositions = AdjustTrackedPositions();
            var errorPayload = CreateErrorPayload(201);
            // Without a floor or without cached devices, only the error payload goes out.
            if (_floorId == Guid.Empty || devicePositions.Count == 0)
            {
                _logger.LogDebug(
                    "Nothing to refresh on Location Service disconnection. Session: {SessionId}",
                    _sessionId);
                _liveViewSession?.SendToXds(errorPayload);
                return;
            }
            
            var payload = LiveViewPayload.GetPausePayload(_sessionId);

            _logger.LogTrace(
                "Sending Pause Payload {Payload} on Location Service disconnection. Session: {SessionId}:", 
                payload,
                _sessionId);
            // The pause goes to every cached device, including devices that were already
            // untracked.
            _liveViewSession?.ForwardToDevices(payload, devicePositions.Select(p => p.id).ToList());

            // The feed payload carries each device's cached floor. It is sent only when it is not
            // empty.
            var feedPayload = LiveViewPayload.GetFeedPayload(_sessionId, devicePositions);

            if (!string.IsNullOrEmpty(feedPayload))
            {
                _logger.LogTrace(
                    "Sending Feed Payload {Payload} on Location Service disconnection. Session: {SessionId}:", 
                    feedPayload,
                    _sessionId);
                _liveViewSession?.SendToXds(feedPayload);
            }
            
            // The error payload is sent after the pause and feed payloads.
            _liveViewSession?.SendToXds(errorPayload);
        }

        #region Inspection

        /// <summary>
        /// Entry point for a live view message. Relevant messages with a valid device and style get
        /// their positions filled and are then judged by PerformInspection. Any exception or
        /// skipped check falls back to KeepUnchanged.
        /// </summary>
        public async Task<InspectionResult> Inspect(string messageType, string style, object deviceList)
        {
            _logger.LogDebug(
                "Inspecting {MessageType} message with '{Style}' style. Session: {SessionId}",
                messageType, 
                style, 
                _sessionId);
            try
            {
                // The cast is reached only after NeedsInspection has confirmed that deviceList is
                // a JsonElement, because && stops at the first false.
                if (NeedsInspection(messageType, style, deviceList) &&
                    TryCreateContext(messageType, style, (JsonElement)deviceList, out var context))
                {
                    await FillDevicePositions(context);
                    return PerformInspection(context);
                }
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Error while inspecting incoming message. Session: {SessionId}", _sessionId);
                // Only exceptions matching DatabaseExceptions also send an error payload to XDS.
                // Every exception is logged.
                if (DatabaseExceptions.Any(item => item.IsAssignableFrom(e.GetType())))
                {
                    OnDatabaseQueryFailure();
                }
            }
            
            _logger.LogDebug("LV message will remain unchanged. Session: {SessionId}.", _sessionId);
            return new InspectionResult(InspectionAction.KeepUnchanged);
        }

        /// <summary>
        /// Checks the rules in a fixed order, and the first match wins. The message is kept when
        /// the device is tracked and either the style is not current or the service is connected.
        /// Otherwise, without a floor, it is kept with a recomputed payload. A filtered-out device
        /// is kept. A suppressible device on a floor is suppressed. Without a location topic the
        /// message is kept. A lone location topic in current significant-change style is
        /// suppressed. Anything else is updated.
        /// </summary>
        private InspectionResult PerformInspection(InspectionContext context)
        {
            // For example, a tracked device in current style while the service is disconnected
            // gives false, because the cached position cannot be trusted live.
            bool keepUnchanged = context.IsTracked && (!context.Style.IsCurrent || _client.IsConnected);
            // This branch returns KeepUnchanged but still carries a payload built by the strategy.
            if (!keepUnchanged && context.FloorId == Guid.Empty)
            {
                _logger.LogDebug(
                    "LV message from '{DeviceId}' will be kept unchanged as not tracked by LS. Session: {SessionId}.",
                    context.Device.Id,
                    context.SessionId);
                var strategy = PositionUpdateStrategy.ChooseStrategy(context);
                var unchangedPayload = strategy.GetUpdatedPayload();
                return new InspectionResult(InspectionAction.KeepUnchanged, unchangedPayload);
            }

            if (context.Device.FilteredOut)
            {
                _logger.LogDebug(
                    "LV message from '{DeviceId}' will be kept unchanged to report 'left outdoor filter' event. Session: {SessionId}.",
                    context.Device.Id,
                    context.SessionId);
                return new InspectionResult(InspectionAction.KeepUnchanged);
            }
            
            // The earlier branches have already handled !keepUnchanged without a floor, so this
            // branch only applies when a floor is set.
            if (!keepUnchanged && context.FloorId != Guid.Empty && context.CanSuppress)
            {
                _logger.LogDebug(
                    "LV message from '{DeviceId}' will be suppressed since it's not on the floor {FloorId}. Session: {SessionId}.", 
                    context.Device.Id,
                    context.FloorId,
                    context.SessionId);
                return new InspectionResult(InspectionAction.Suppress);
            }

            if (!context.Device.HasLocationTopic)
            {
                _logger.LogDebug(
                    "LV message from '{DeviceId}' will be kept unchanged since no location data. Session: {SessionId}.",
                    context.Device.Id,
                    context.SessionId);
                return new InspectionResult(InspectionAction.KeepUnchanged);
            }

            // When the message holds only the location topic, nothing would remain after the
            // location is handled, so the whole message is dropped.
            if (context.Style.IsCurrentSignificantChange && context.Device.TopicCount == 1)
            {
                _logger.LogDebug(
                    "LV message from '{DeviceId}' will be suppressed as only location topic provided. Session: {SessionId}.",
                    context.Device.Id,
                    context.SessionId);
                return new InspectionResult(InspectionAction.Suppress);
            }

            var updateStrategy = PositionUpdateStrategy.ChooseStrategy(context);
            var payload = updateStrategy.GetUpdatedPayload();

            _logger.LogDebug(
                "LV message from '{DeviceId}' will be updated. Session: {SessionId}.", 
                context.Device.Id,
                context.SessionId);
            return new InspectionResult(InspectionAction.Update, payload);
        }

        /// <summary>
        /// Fails when the device JSON has no id or the style string does not parse as valid. On
        /// success the context gets the session id, the floor and the time provider.
        /// </summary>
        private bool TryCreateContext(
            string messageType,
            string style,
            JsonElement devices,
            [NotNullWhen(true)] out InspectionContext? context)
        {
            context = null;

            var nativeStyle = LiveViewMessageStyle.Parse(style);
            var device = new LiveViewDevice(devices);

            if (string.IsNullOrEmpty(device.Id) ||
                !nativeStyle.IsValid)
            {
                return false;
            }

            context = new InspectionContext(_sessionId, _floorId, messageType, nativeStyle, device)
            {
                TimeProvider = _timeProvider
            };

            return true;
        }

        /// <summary>
        /// Fills the context with position data. Current-style messages use the cache or the
        /// service. Other styles resolve the device through the cache or the repository and then
        /// read history.
        /// </summary>
        private async Task FillDevicePositions(InspectionContext context)
        {
            _positions.TryGetValue(context.Device.Id, out var position);

            if (context.Style.IsCurrent)
            {
                await FillCurrentPosition(context, position);
                return;
            }
            
            // A filtered-out device in single-record style gets no history lookup. AllRecords
            // style still continues.
            if (context.Style.TimeStyle != LiveViewTimeStyle.AllRecords && context.Device.FilteredOut)
            {
                return;
            }
            
            // For a device not in the cache, a repository miss ends the method and leaves DeviceId
            // and McInstanceId unset.
            if (position is null)
            {
                var mcInfo = await _deviceRepository.GetMcDeviceById(context.Device.Id, CancellationToken.None);
                if (mcInfo is null)
                {
                    return;
                }

                context.DeviceId = mcInfo.DeviceId;
                context.McInstanceId = mcInfo.McConnectionId;
                // The cached exit position has timestamp DateTime.MinValue, so any real update
                // from the service will replace it in AddPosition.
                var indoorPosition = InspectionContextExtensions.CreateExitPosition(context, DateTime.MinValue);
                _positions.TryAdd(context.Device.Id, indoorPosition);
            }
            else
            {
                context.DeviceId = position.DeviceId;
                context.McInstanceId = position.McInstanceId;
            }

            if (!context.Device.WindowSizeDefined)
            {
                _logger.LogWarning(
                    "WindowSize was not defined in the device feed, using default value.");
            }

            // AllRecords style asks the history provider for several positions. The other styles
            // ask for one timed position.
            if (context.Style.TimeStyle == LiveViewTimeStyle.AllRecords)
            {
                await _historyProvider.FillMultipleHistoricalPositions(context);    
            }
            else
            {
                await _historyProvider.FillSingleTimedPosition(context);    
            }
        }
        
        /// <summary>
        /// Sets context.Position to the cached position. When that position is explicitly inactive
        /// and the device is not filtered out, it first asks the service again for this one device.
        /// </summary>
        private async Task FillCurrentPosition(InspectionContext context, LiveViewIndoorPosition? position)
        {
            // The restart returns null or no positions when the service does not track the device,
            // which leaves context.Position null.
            if (position is { IsActive: false } && !context.Device.FilteredOut)
            {
                var positions = await StartLocationServiceSession(
                    context.SessionId,
                    context.FloorId,
                    [context.Device.Id]);
                position = positions?.FirstOrDefault();
            }
            
            if (position is not null)
            {
                // This changes the IsActive flag on the position object itself, so it follows the
                // device's current filter state.
                position.IsActive = !context.Device.FilteredOut;
            }
            
            context.Position = position;
        }
        
        /// <summary>
        /// Only Feed, BuildTableFeed and SaveSessFeed messages are inspected, with case-insensitive
        /// matching. Nothing is inspected before StartSession or when deviceList is not a
        /// JsonElement.
        /// </summary>
        private bool NeedsInspection(
            string messageType,
            string style,
            [NotNullWhen(true)] object? deviceList)
        {
            bool isRelevant = messageType.Equals("Feed", StringComparison.OrdinalIgnoreCase) ||
                              messageType.Equals("BuildTableFeed", StringComparison.OrdinalIgnoreCase) ||
                              messageType.Equals("SaveSessFeed", StringComparison.OrdinalIgnoreCase);
            // Skips inspection for the exact, case-sensitive style "0,sdisp,dev" when there is no
            // floor filter and no cached positions.
            bool noInspection = style == "0,sdisp,dev" && _floorId == Guid.Empty && _positions.IsEmpty;
            if (!isRelevant || !_started || noInspection)
            {
                return false;
            }

            return deviceList is JsonElement;
        }

        #endregion
    }
}
