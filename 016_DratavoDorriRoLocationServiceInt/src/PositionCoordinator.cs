/*
 * Coordinates Live View sessions with a location service and turns the positions it returns into
 * feed payload strings. Start, pause, resume and stop go through a session tracker that is fetched
 * from the location service client on every call. Each session's floor id is cached at start so
 * that a later resume can rebuild the filter. Devices the service could not place at start are
 * handed to an MC location client. Offline history joins DW rows and raw LS rows through an
 * MC-device-id to numeric-device-id lookup. It then keeps either the position nearest a reference
 * time or the positions inside a window, per device. Connection changes either raise a resume
 * event or send a disconnect payload for every stored session.
 */
using System.Collections.Concurrent;
using System.Security.Principal;
using System.Text.Json.Nodes;
using Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using Dratavo.DorriRo.LocationService.Framework.Core.LiveView;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Dratavo.DorriRo.LocationService.Integration.ManagementService;

/// <inheritdoc cref="IPositionCoordinator" />
internal class PositionCoordinator : IPositionCoordinator
{
    #region Data

    private readonly ILastKnownPositionRepository _repository;
    private readonly ILiveViewPositionRepository _dwRepository;
    private readonly IRawPositionRepository _rawPositionRepository;
    private readonly ILocationServiceClient _locationServiceClient;
    private readonly IMobiControlLocationClientFactory _mcLocationClientFactory;
    private readonly ILiveViewSessionStorage _sessionStorage;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<PositionCoordinator> _logger;
    /// <summary>
    /// Floor id per session id. StartSession writes it, ResumeSession reads it and StopSession
    /// removes it. PauseSession leaves it in place so that a paused session can still be resumed.
    /// </summary>
    private readonly ConcurrentDictionary<int, Guid> _filters = new();

    #endregion

    #region Event

    /// <summary>
    /// Raised once per stored session id when the location client reports that it has connected.
    /// The handler receives the session id.
    /// </summary>
    public event EventHandler<int>? OnResumeIndoorSession;

    #endregion

    #region Constructor

    public PositionCoordinator(ILocationServiceClient locationServiceClient,
        IMobiControlLocationClientFactory mcLocationClientFactory,
        ILiveViewSessionStorage sessionStorage,
        ILastKnownPositionRepository repository,
        ILiveViewPositionRepository dwRepository,
        IRawPositionRepository rawRepository,
        IOptions<PositionCoordinatorConfiguration> configuration,
        TimeProvider timeProvider,
        ILogger<PositionCoordinator> logger)
    {
        var cfg = configuration.Value;

        // A positive ConnectionTimeoutSeconds wraps the client, so a value of 30 gives a 30-second
        // TimeSpan. Zero or a negative value uses the client as given. All later calls, including
        // the event subscription below, go through whichever object is chosen here.
        _locationServiceClient = cfg.ConnectionTimeoutSeconds > 0
            ? (ILocationServiceClient) new LocationServiceConnectionWrapper(locationServiceClient, timeProvider,
                TimeSpan.FromSeconds(cfg.ConnectionTimeoutSeconds))
            : locationServiceClient;

        _mcLocationClientFactory = mcLocationClientFactory;
        _sessionStorage = sessionStorage;
        _repository = repository;
        _dwRepository = dwRepository;
        _rawPositionRepository = rawRepository;
        _timeProvider = timeProvider;
        _logger = logger;

        // Register connection state event.
        _locationServiceClient.OnServiceConnectionChanged += OnServiceConnectionChanged;
    }

    #endregion

    #region IPositionCoordinator

    /// <summary>
    /// The floor id is cached before the remote call, so it stays cached even when the start fails.
    /// On failure the result is empty and MC is not asked. On success, unplaced devices are sent to
    /// MC and the payloads are stamped with the current UTC time.
    /// </summary>
    public async Task<IEnumerable<string>> StartSession(int mcId, int sessionId, object filter, object deviceInfo,
        IIdentity identity)
    {
        var floorId = LiveViewPayload.GetFloorId(filter);
        using var _ = CreateLoggingScope("Start LV Session", sessionId);

        // Cache Filter
        _filters[sessionId] = floorId;

        // Start remote session
        var deviceIds = LiveViewPayload.GetDeviceIds(deviceInfo);
        // Calls the private overload, which returns an error result instead of throwing when no
        // tracker is available.
        var result = await StartSession(sessionId, floorId, deviceIds);
        if (!result.Success)
        {
            return [];
        }

        // Pass over any remaining device ids to MC for indoor location
        await LocateDevices(mcId, identity, result, deviceIds, sessionId);

        // Return Indoor locations
        return GetPayloads(result.Positions, sessionId, _timeProvider.GetUtcNow().UtcDateTime);
    }

    /// <summary>
    /// Stops remote tracking but keeps the cached floor id, which ResumeSession depends on.
    /// </summary>
    public async Task PauseSession(int sessionId)
    {
        using var _ = CreateLoggingScope("Pause LV Session", sessionId);
        await StopSessionInternal(sessionId);
    }

    /// <summary>
    /// Restarts tracking with the cached floor id and the given devices. Unlike StartSession, it
    /// does not pass unplaced devices to MC.
    /// </summary>
    public async Task<IEnumerable<string>> ResumeSession(int sessionId, IReadOnlyCollection<string> deviceIds)
    {
        using var _ = CreateLoggingScope("Resume LV Session", sessionId);

        // A session that was never started, or that was stopped, has no cached floor, so it cannot
        // be resumed.
        if (!_filters.TryGetValue(sessionId, out var floorId))
        {
            _logger.LogWarning("Can't resume Live View session, filter not found.");
            return [];
        }

        var result = await StartSession(sessionId, floorId, deviceIds);
        return !result.Success ? [] : GetPayloads(result.Positions, sessionId, _timeProvider.GetUtcNow().UtcDateTime);
    }

    public async Task StopSession(int sessionId)
    {
        using var _ = CreateLoggingScope("Stop LV Session", sessionId);

        // StopSessionInternal returns without throwing when the tracker is missing, so the cache
        // entry below is removed in that case too.
        await StopSessionInternal(sessionId);

        _filters.TryRemove(sessionId, out var _);
    }

    /// <summary>
    /// This is a lazy iterator, so the time is read on first enumeration. The single position is
    /// turned into a payload once per session id; a null payload yields nothing for that session.
    /// </summary>
    public IEnumerable<KeyValuePair<int, string>> ProcessUpdate(LiveViewPositionUpdate positionUpdate)
    {
        if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace("Received position update {@PositionUpdate} for sessions [{SessionIds}]",
                positionUpdate.Position, positionUpdate.SessionIds);
        }

        var currentTime = _timeProvider.GetUtcNow().UtcDateTime;
        foreach (var sessionId in positionUpdate.SessionIds)
        {
            foreach (var payload in GetPayloads([positionUpdate.Position], sessionId, currentTime))
            {
                yield return new KeyValuePair<int, string>(sessionId, payload);
            }
        }
    }

    /// <summary>
    /// The merge returns the device id and writes the merged object through the out parameter. That
    /// object is returned on every path, with the stored indoor location applied only when
    /// UpdateLocation accepts it.
    /// </summary>
    public async Task<JsonObject?> ProcessDeviceDetails(JsonObject payload, JsonObject deviceDetails)
    {
        var deviceId = OfflinePayload.MergeDeviceDetails(payload, deviceDetails, out var result);

        if (string.IsNullOrWhiteSpace(deviceId))
        {
            _logger.LogTrace("Payload or DeviceDetails does not contain valid data. Stopping process.");
            return result;
        }

        var indoorPosition = await _repository.GetLastKnownIndoorPosition(deviceId, CancellationToken.None);
        if (indoorPosition == null)
        {
            _logger.LogTrace("Could not find a position for device with ID {DeviceId}. Stopping process.", deviceId);
            return result;
        }

        if (OfflinePayload.UpdateLocation(result, indoorPosition))
        {
            _logger.LogTrace("Processed device details for device with ID {DeviceId}.", deviceId);
        }
        else
        {
            _logger.LogTrace("Indoor position for device with ID {DeviceId} invalid or older. Stopping process.",
                deviceId);
        }

        return result;
    }

    public async Task ProcessTimeSlice(int mcInstanceId, int sessionId, int timeSlice,
        CancellationToken token = default)
    {
        // The read time comes from the injected TimeProvider, so tests that fake time move this
        // window. With a timeSlice of 30 and now at 12:00:00, positions
        // are read up to 12:00:30.
        var now = _timeProvider.GetUtcNow().UtcDateTime;
        var toDate = now.AddSeconds(timeSlice);
        // Rows without an MC device id cannot be mapped to a numeric device id, so they are
        // dropped before the lookup.
        var dwResult = (await _dwRepository.GetOfflinePositionData(sessionId, toDate, token))
            .Where(x => !string.IsNullOrEmpty(x.McDeviceId)).ToList();
        if (dwResult.Count == 0)
        {
            _logger.LogTrace("No offline positions found in Time Slice for session {SessionId} up to {TimeSliceDate}.",
                sessionId, toDate);
            // Returns without sending anything, so the session receives no payload for this slice.
            return;
        }

        var (deviceIdLookup, mcDeviceIdLookup) = await GetMcDeviceLookup(dwResult);
        var lsRawResult =
            await _rawPositionRepository.GetOfflineRawData(mcInstanceId, deviceIdLookup.Keys, toDate, token);

        // Picks one position per device, whichever lies nearest to toDate, whether before or after
        // it.
        var results = GetClosestPositions(dwResult, lsRawResult, deviceIdLookup, mcDeviceIdLookup, toDate);

        _sessionStorage.Send(sessionId, LiveViewPayload.GetOfflineTimeSliceFeedPayload(sessionId, results));
    }

    public async Task<List<string>> GetOfflinePositions(int mcInstanceId, int sessionId, DateTime startTime,
        DateTime endTime)
    {
        // This overload reads by a start and end window, unlike the toDate overload used for time
        // slices.
        var dwResult = await _dwRepository.GetOfflinePositionData(sessionId, startTime, endTime);
        // Rows with no McDeviceId are dropped here because they could not be matched to a device
        // id. ProcessTimeSlice applies the same filter.
        var dwPositions = dwResult.Where(x => !string.IsNullOrEmpty(x.McDeviceId)).ToList();
        if (dwPositions.Count == 0)
        {
            _logger.LogTrace(
                "No offline positions found in DW for session {SessionId} between {StartTime} and {EndTime}.",
                sessionId, startTime, endTime);
            return [];
        }

        var (deviceIdLookup, mcDeviceIdLookup) = await GetMcDeviceLookup(dwPositions);
        var lsPositions =
            await _rawPositionRepository.GetBulkOfflineRawData(mcInstanceId, deviceIdLookup.Keys, startTime, endTime);

        var merged = MergeOfflinePositions(dwPositions, lsPositions, deviceIdLookup, mcDeviceIdLookup, startTime,
            endTime);
        // The merged list is already sorted newest first when it is turned into payloads.
        return LiveViewPayload.GetSavedSessionPayloads(merged, startTime, endTime);
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Builds two maps in up to two passes. The first pass queries the provider in bulk for the
    /// distinct MC ids; ids it misses are retried against the full cached device list. When the
    /// provider is unavailable, both maps are empty, so later DW rows map to device id 0.
    /// </summary>
    private async Task<(Dictionary<int, DeviceBasicDescriptors> deviceIdLookup, Dictionary<string, int>
        mcDeviceIdLookup)> GetMcDeviceLookup(IReadOnlyCollection<OfflineDevicePositionData> data)
    {
        var indoorPositionProvider = await _locationServiceClient.GetService<IIndoorPositionProvider>();
        if (indoorPositionProvider == null)
        {
            _logger.LogInformation("Location device details cache service is not available.");
            return (new Dictionary<int, DeviceBasicDescriptors>(), new Dictionary<string, int>());
        }

        var mcDeviceIds = data.Select(d => d.McDeviceId).Distinct();
        var deviceInfoFirstPass = await indoorPositionProvider.GetBulkMcDeviceInfo(mcDeviceIds);
        var deviceIdLookup = new Dictionary<int, DeviceBasicDescriptors>();
        // Keys match MC ids regardless of case.
        var mcDeviceIdLookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        var missedIds = PopulateLookups(data, deviceInfoFirstPass, deviceIdLookup, mcDeviceIdLookup);
        if (missedIds.Count == 0)
        {
            return (deviceIdLookup, mcDeviceIdLookup);
        }

        var allMcDevices = await indoorPositionProvider.CacheAllMcDeviceInfo();
        // Only rows whose ids were missed are retried. Ids still missing after this pass are
        // discarded and get no lookup entry.
        var missedDevices = data.Where(f => missedIds.Contains(f.McDeviceId));
        _ = PopulateLookups(missedDevices, allMcDevices, deviceIdLookup, mcDeviceIdLookup);
        return (deviceIdLookup, mcDeviceIdLookup);
    }

    /// <summary>
    /// Adds one entry per distinct MC id in the data, using the row with the latest TimeStamp; a
    /// null timestamp counts as DateTime.MinValue. For example, rows for one id at 10:00 and 10:05
    /// take the device name from 10:05. An id is returned as missed when the reference info lacks
    /// it or maps it to a DeviceId of 0 or less.
    /// </summary>
    private static List<string> PopulateLookups(IEnumerable<OfflineDevicePositionData> data,
        ICollection<McDeviceInfo> referenceInfo, Dictionary<int, DeviceBasicDescriptors> deviceIdLookup,
        Dictionary<string, int> mcDeviceIdLookup)
    {
        var missedIds = new List<string>();

        // Keeps the first reference record for each MC id.
        var deviceInfo = referenceInfo
            .GroupBy(d => d.McDeviceId)
            .ToDictionary(i => i.Key, i => i.First(), StringComparer.OrdinalIgnoreCase);

        // In some cases, a device can have duplicate records (XSR-6286). In this case, get the latest one.
        var positions = data
            .GroupBy(d => d.McDeviceId)
            .Select(g => g.MaxBy(x => x.TimeStamp ?? DateTime.MinValue))!;
        foreach (var position in positions)
        {
            if (!deviceInfo.TryGetValue(position.McDeviceId, out var info) || info.DeviceId <= 0)
            {
                missedIds.Add(position.McDeviceId);
                continue;
            }

            deviceIdLookup.Add(info.DeviceId,
                new DeviceBasicDescriptors(position.McDeviceId, position.DeviceName));
            mcDeviceIdLookup.Add(position.McDeviceId, info.DeviceId);
        }

        return missedIds;
    }

    private void OnServiceConnectionChanged(object? sender, bool connected)
    {
        _logger.LogDebug("Location Service connected: {Connected}", connected);

        // Handles every stored session the same way, in the order SessionIds returns them.
        foreach (var sessionId in _sessionStorage.SessionIds)
        {
            if (connected)
            {
                _logger.LogTrace("Resuming Indoor session {SessionId}", sessionId);
                OnResumeIndoorSession?.Invoke(sender, sessionId);
            }
            else
            {
                // Uses the hosting server id, or its default when that id is null.
                var payload = LiveViewPayload.GetXdsDisconnectedPayload(sessionId,
                    _locationServiceClient.ClientId.HostingServerId.GetValueOrDefault());
                _logger.LogTrace("Sending 'Ls Disconnect' payload to XBR: {Payload}", payload);
                _sessionStorage.Send(sessionId, payload);
            }
        }
    }

    /// <summary>
    /// Sets IsActive on each position object as it is enumerated, so the positions passed in are
    /// changed. Positions whose payload builder returns null are skipped.
    /// </summary>
    private static IEnumerable<string> GetPayloads(IEnumerable<LiveViewIndoorPosition> positions, int sessionId,
        DateTime currentTime)
    {
        foreach (var position in positions)
        {
            position.IsActive = true;
            var payload = LiveViewPayload.GetFeedPayload(position, sessionId, currentTime);
            if (payload != null)
            {
                yield return payload;
            }
        }
    }

    private static List<MergedDevicePositionData> GetClosestPositions(
        IReadOnlyCollection<OfflineDevicePositionData> dwResult,
        IEnumerable<RawManagedDeviceData> lsResult,
        Dictionary<int, DeviceBasicDescriptors> deviceIdLookup,
        Dictionary<string, int> mcDeviceIdLookup,
        DateTime referenceTime)
    {
        // Looks only at records with a timestamp and picks the smallest absolute gap in seconds.
        // For example, with a reference of 12:00:30, a record at 12:00:50 (20 s away) beats one at
        // 12:00:00 (30 s away). On a tie, MinBy keeps the first record, and DW records come before
        // LS records. A group with no timestamps returns null and is filtered out.
        MergedDevicePositionData? FindClosestPosition(IGrouping<int, MergedDevicePositionData> g)
        {
            var closest = g.Where(x => x.TimeStamp.HasValue)
                .MinBy(x => Math.Abs((x.TimeStamp!.Value - referenceTime).TotalSeconds));

            if (closest == null)
            {
                return null;
            }

            // MC Device Id is not in the data, it comes in the device service. Let's fill it in.
            if (string.IsNullOrEmpty(closest.McDeviceId) &&
                deviceIdLookup.TryGetValue(closest.DeviceId, out var deviceInfo))
            {
                // Only LS-origin records have an empty MC id. A record copy is made carrying the
                // lookup's MC id and name.
                closest = closest with
                {
                    McDeviceId = deviceInfo.McDeviceId,
                    DeviceName = deviceInfo.DeviceName
                };
            }

            return closest;
        }

        var combined = CombinePositions(dwResult, lsResult, mcDeviceIdLookup);

        // Each device can have multiple locations. We need to find the closest one to the reference time.
        return combined
            .GroupBy(x => x.DeviceId)
            .Select(FindClosestPosition)
            .Where(x => x != null)
            .ToList()!;
    }

    /// <summary>
    /// Combines both sources, keeps the positions relevant to the window, fills in MC ids for LS
    /// records, and orders the result newest first.
    /// </summary>
    private static List<MergedDevicePositionData> MergeOfflinePositions(
        IReadOnlyCollection<OfflineDevicePositionData> dwPositions,
        ICollection<RawManagedDeviceData> lsPositions,
        Dictionary<int, DeviceBasicDescriptors> deviceIdLookup,
        Dictionary<string, int> mcDeviceIdLookup,
        DateTime startTime,
        DateTime endTime)
    {
        var positions = CombinePositions(dwPositions, lsPositions, mcDeviceIdLookup);
        return RemoveOlderPositions(positions, startTime, endTime)
            .Select(c =>
            {
                // MC Device Id is not in the data, it comes in the device service. Let's fill it in.
                if (string.IsNullOrEmpty(c.McDeviceId) &&
                    deviceIdLookup.TryGetValue(c.DeviceId, out var deviceInfo))
                {
                    c = c with
                    {
                        McDeviceId = deviceInfo.McDeviceId,
                        DeviceName = deviceInfo.DeviceName
                    };
                }

                return c;
            })
            .OrderByDescending(r => r.TimeStamp)
            .ToList();
    }

    /// <summary>
    /// For each device, keeps every timestamped position inside the inclusive range. If there are
    /// none, it keeps only the latest one before startTime. For example, with a window of 10:00 to
    /// 11:00, a device with 09:30 and 09:50 keeps 09:50, while a device with only 11:30 keeps
    /// nothing.
    /// </summary>
    private static IEnumerable<MergedDevicePositionData> RemoveOlderPositions(
        IEnumerable<MergedDevicePositionData> positions, DateTime startTime, DateTime endTime)
    {
        return positions
            .Where(position => position.TimeStamp.HasValue)
            .GroupBy(position => position.DeviceId)
            .SelectMany(g =>
            {
                // Get positions that occur within the requested time range or the latest remaining positions before the start time
                var matchingTimeSpanPositions = g.Where(position =>
                        position.TimeStamp!.Value >= startTime && position.TimeStamp.Value <= endTime)
                    .ToList();

                if (matchingTimeSpanPositions.Count != 0)
                {
                    return matchingTimeSpanPositions;
                }

                // if no positions found, send the latest position before the start time
                var latestPosition = g.Where(position => position.TimeStamp!.Value < startTime)
                    .MaxBy(position => position.TimeStamp);
                return latestPosition == null ? Enumerable.Empty<MergedDevicePositionData>() : [latestPosition];
            });
    }

    /// <summary>
    /// DW rows need a timestamp, latitude and longitude; LS rows are not filtered here. DW records
    /// come first in the sequence, which decides ties in GetClosestPositions.
    /// </summary>
    private static IEnumerable<MergedDevicePositionData> CombinePositions(
        IReadOnlyCollection<OfflineDevicePositionData> dwPositions, IEnumerable<RawManagedDeviceData> lsPositions,
        Dictionary<string, int> lookup)
    {
        // DW data is given in LS format for uniformity of the rest of the code
        // Even if postion data lacks information for one or more of the required values, it will be sent to feed for handling.
        return dwPositions.Where(p => p is {TimeStamp: not null, Latitude: not null, Longitude: not null})
            .Select(p => ToMergedDevicePositionData(p, lookup))
            .Concat(lsPositions.Select(ToMergedDevicePositionData));
    }

    /// <summary>
    /// The MC id and name are left empty and filled in later from deviceIdLookup. Floor id and
    /// provider type are carried over here but not from DW rows.
    /// </summary>
    private static MergedDevicePositionData ToMergedDevicePositionData(RawManagedDeviceData rawData)
    {
        return new MergedDevicePositionData
        {
            DeviceId = rawData.DeviceId,
            McDeviceId = string.Empty,
            DeviceName = string.Empty,
            TimeStamp = rawData.TimeStamp,
            Latitude = rawData.Latitude,
            Longitude = rawData.Longitude,
            FloorId = rawData.FloorId,
            DataProviderType = rawData.DataProviderTypeId
        };
    }

    /// <summary>
    /// DeviceId stays 0 when the MC id has no lookup entry, because TryGetValue leaves the default
    /// value.
    /// </summary>
    private static MergedDevicePositionData ToMergedDevicePositionData(OfflineDevicePositionData offlineData,
        Dictionary<string, int> lookup)
    {
        _ = lookup.TryGetValue(offlineData.McDeviceId, out var deviceId);
        return new MergedDevicePositionData()
        {
            TimeStamp = offlineData.TimeStamp,
            McDeviceId = offlineData.McDeviceId,
            DeviceName = offlineData.DeviceName,
            Latitude = offlineData.Latitude,
            Longitude = offlineData.Longitude,
            DeviceId = deviceId,
        };
    }

    /// <summary>
    /// Returns null when the location service cannot provide a tracker; each caller handles the
    /// null itself.
    /// </summary>
    private Task<ILiveViewSessionTracker?> GetSessionTracker()
    {
        return _locationServiceClient.GetService<ILiveViewSessionTracker>();
    }

    private async Task<LiveViewStartSessionResult> StartSession(int sessionId, Guid floorId, 
        IReadOnlyCollection<string> deviceIds)
    {
        var sessionTracker = await GetSessionTracker();
        if (sessionTracker == null)
        {
            _logger.LogWarning("Can't track session with the Location Service");
            // An error result with no positions makes the public callers return an empty payload
            // list.
            return LiveViewStartSessionResult.CreateError("NoLSConnection", []);
        }

        // The filter carries this client's id so that the service can tell which client the
        // session belongs to.
        var filter = new LiveViewLocationFilter
        {
            ClientId = _locationServiceClient.ClientId,
            FloorId = floorId,
            DeviceIds = deviceIds,
            SessionId = sessionId
        };

        // Trace level logs the full device id list; otherwise only the count is logged.
        if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace("Start tracking LV session with {FloorId} for [{DeviceIds}] offline devices",
                floorId, deviceIds);
        }
        else
        {
            _logger.LogInformation("Start tracking LV session with {FloorId} floor for {DeviceCount} offline devices",
                floorId, deviceIds.Count);
        }

        var result = await sessionTracker.StartSession(filter);
        LogStartSessionResult(result);

        return result;
    }

    private void LogStartSessionResult(LiveViewStartSessionResult result)
    {
        if (!result.Success)
        {
            _logger.LogWarning("LS failed to start tracking LV session.");
        }
        else if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace("LS Start Session result is {@StartSessionResult}", result);
        }
        else
        {
            _logger.LogInformation("LS session tracking started with {DeviceCount} devices", result.Positions.Count);
        }
    }

    /// <summary>
    /// The stop filter needs only the client id and the session id. A missing tracker is logged and
    /// the method returns without an error.
    /// </summary>
    private async Task StopSessionInternal(int sessionId)
    {
        var sessionTracker = await GetSessionTracker();
        if (sessionTracker == null)
        {
            _logger.LogWarning("Can't pass Live View Stop Session command to Location Service");
            return;
        }

        await sessionTracker.StopSession(new LiveViewLocationFilter
            { ClientId = _locationServiceClient.ClientId, SessionId = sessionId });

        _logger.LogInformation("Stopped tracking LV session.");
    }

    private async Task LocateDevices(int mcId, IIdentity identity, LiveViewStartSessionResult result,
        IReadOnlyCollection<string> deviceIds, int sessionId)
    {
        // If the LS has not found positions for all devices, try indoor location for the rest on their home MC
        if (result.Positions.Count >= deviceIds.Count)
        {
            return;
        }

        _logger.LogDebug("Requesting location from MC for {Count} devices",
            deviceIds.Count - result.Positions.Count);
        var client = await _mcLocationClientFactory.CreateClient(mcId, identity);
        // Except also removes duplicate ids from the list sent to MC.
        var locateDevices =
            deviceIds.Except(result.Positions.Select(p => p.McDeviceId)).ToArray();
        await client.Locate(locateDevices, sessionId);
    }

    /// <summary>
    /// The scope text is the command followed by the id, for example "Stop LV Session 42".
    /// BeginScope may return null.
    /// </summary>
    private IDisposable? CreateLoggingScope(string command, int sessionId)
    {
        return _logger.BeginScope(command + " " + sessionId);
    }

    #endregion
}
