/*
 * Tracks which live view sessions are open for each MC device and returns the last known positions
 * when a session starts. Sessions are kept in one dictionary keyed by MC device id. The
 * empty-string key holds sessions opened by XDS clients, and sessions of other clients fall back
 * to these when they stop. Every read or write of the dictionary and its lists happens under a
 * lock on the dictionary itself, and StopSession and CleanupSessions share the fallback logic in
 * TryFallbackToXdsConnection.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.LiveView;

/// <inheritdoc cref="ILiveViewSessionTracker"/>
public class LiveViewSessionTracker : ILiveViewSessionTracker, ILiveViewSessionProvider
{
    private readonly ILogger<LiveViewSessionTracker> _logger;

    /// <summary>
    /// Maps a device id to its sessions. Lists are created on demand and are not removed when they
    /// become empty.
    /// </summary>
    private readonly Dictionary<string, List<LiveViewSessionData>> _deviceSessions;

    private readonly IDevicePositionCache _devicePositionCache;

    /// <summary>
    /// Initializes a new instance of the <see cref="LiveViewSessionTracker"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="devicePositionCache">The device position cache.</param>
    public LiveViewSessionTracker(ILogger<LiveViewSessionTracker> logger, IDevicePositionCache devicePositionCache)
        : this(new Dictionary<string, List<LiveViewSessionData>>(), logger, devicePositionCache)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LiveViewSessionTracker"/> class.
    /// </summary>
    /// <param name="deviceSessions">The device sessions to use.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="devicePositionCache">The device position cache.</param>
    internal LiveViewSessionTracker(
        Dictionary<string, List<LiveViewSessionData>> deviceSessions,
        ILogger<LiveViewSessionTracker> logger,
        IDevicePositionCache devicePositionCache)
    {
        _deviceSessions = deviceSessions;
        _logger = logger;
        _devicePositionCache = devicePositionCache;
    }

    /// <inheritdoc/>
    public Task<LiveViewStartSessionResult> StartSession(LiveViewLocationFilter filter)
    {
        var newData = new LiveViewSessionData(
            filter.ClientId,
            filter.SessionId,
            filter.FloorId);

        IEnumerable<DataAdapters.PositionProcessing.Devices.CoreDevice> visibility;
        lock (_deviceSessions)
        {
            _logger.LogTrace("Start Session command is called with filter {@Filter}", filter);
            // XDS sessions are also recorded under the empty key so that later fallbacks can find
            // them by session id.
            if (newData.ClientId.HostingServerType == ServerType.XDS)
            {
                AddSessionData(string.Empty, newData);
            }

            // A non-XDS client with no device ids registers nothing.
            foreach (var deviceId in filter.DeviceIds)
            {
                AddSessionData(deviceId, newData);
            }
        }

        // Runs outside the lock. The initial positions come straight from the position cache for
        // the requested devices and floor.
        visibility = _devicePositionCache.GetLastKnownVisiblePositions(filter.DeviceIds, filter.FloorId);
        var dataToPublish = visibility
            .Select(d => new LiveViewIndoorPosition(
                   McDeviceId: d.McDeviceId,
                   Timestamp: d.Position.TimedPosition.DateTime,
                   Latitude: d.Position.GeoCoordinate.Latitude,
                   Longitude: d.Position.GeoCoordinate.Longitude,
                   IsTracked: true,
                   DeviceId: d.DeviceId,
                   McInstanceId: d.McConnectionId,
                   LocationId: d.InternalFloorId,
                   DataProviderType: d.DataProviderType))
            .ToArray();
        return Task.FromResult(LiveViewStartSessionResult.CreateSuccess(dataToPublish));
    }

    /// <inheritdoc/>
    public Task<LocationServiceResult> StopSession(LiveViewLocationFilter filter)
    {
        lock (_deviceSessions)
        {
            _logger.LogTrace("Stop command is called for filter `{@Filter}`", filter);
            // With no device ids, the session is removed from every list, including the empty-key
            // XDS list. With device ids, each device goes through the fallback instead of a plain
            // removal.
            if (filter.DeviceIds.Count == 0)
            {
                foreach (var deviceSessions in _deviceSessions.Values)
                {
                    deviceSessions.RemoveAll(s => s.ClientId == filter.ClientId && s.SessionId == filter.SessionId);
                }
            }
            else
            {
                foreach (var deviceId in filter.DeviceIds)
                {
                    TryFallbackToXdsConnection(deviceId, filter.ClientId, [filter.SessionId]);
                }
            }
        }

        return Task.FromResult(LocationServiceResult.CreateSuccess());
    }

    /// <inheritdoc/>
    public LocationServiceClientId? CleanupSessions(string mcDeviceId, LocationServiceClientId clientId, IList<int> sessionIds)
    {
        // Returns null without taking the lock when there is nothing to clean up.
        if (sessionIds.Count == 0)
        {
            return default;
        }

        lock (_deviceSessions)
        {
            return TryFallbackToXdsConnection(mcDeviceId, clientId, sessionIds);
        }
    }

    /// <inheritdoc/>
    public IList<LiveViewSessionData> GetOpenedSessions(string mcDeviceId)
    {
        lock (_deviceSessions)
        {
            // Returns a copy, so callers can read it outside the lock while other calls change the
            // list.
            return _deviceSessions.TryGetValue(mcDeviceId, out var list) ? list.ToArray() : Array.Empty<LiveViewSessionData>();
        }
    }

    /// <summary>
    /// Handles the stopped sessions of one client on one device. Returns the client id of the XDS
    /// session that took over, or null when none did. Callers must hold the lock.
    /// </summary>
    private LocationServiceClientId? TryFallbackToXdsConnection(string mcDeviceId, LocationServiceClientId clientId, IList<int> sessionIds)
    {
        if (!_deviceSessions.TryGetValue(mcDeviceId, out var sessions))
        {
            _logger.LogTrace("No LV sessions for {McDeviceId}", mcDeviceId);
            return default;
        }

        // An XDS client has nothing to fall back to, and without an empty-key list there is no XDS
        // session to take over, so in both cases the matching sessions are simply removed.
        if (clientId.HostingServerType == ServerType.XDS || !_deviceSessions.TryGetValue(string.Empty, out var defaultSessions))
        {
            _logger.LogTrace("Cannot fallback for {ServerType}, will remove its sessions for {McDeviceId}", clientId.HostingServerType, mcDeviceId);
            sessions.RemoveAll(s => s.ClientId == clientId && sessionIds.Contains(s.SessionId));
            return default;
        }

        LocationServiceClientId? result = default;
        // Walks backwards so that RemoveAt does not shift entries not yet visited. Example: device
        // A holds (T,5) and (T,7), and the empty key holds (X,5). Cleaning up T with sessions 5
        // and 7 first removes (T,7) at index 1, then replaces (T,5) with (X,5) and returns X.
        for (var i = sessions.Count - 1; i >= 0; --i)
        {
            var sessionData = sessions[i];
            if (sessionData.ClientId != clientId || !sessionIds.Contains(sessionData.SessionId))
            {
                continue;
            }

            // Matches against the XDS list by session id only, not by client.
            var updatedSessionData = defaultSessions.FirstOrDefault(s => s.SessionId == sessionData.SessionId);
            if (updatedSessionData != default)
            {
                sessions[i] = updatedSessionData;
                result = updatedSessionData.ClientId;
            }
            else
            {
                sessions.RemoveAt(i);
            }
        }

        // If several sessions are replaced, the id from the lowest index is returned because it is
        // assigned last.
        return result;
    }

    private void AddSessionData(string device, LiveViewSessionData data)
    {
        if (!_deviceSessions.TryGetValue(device, out var deviceList))
        {
            deviceList = [];
            _deviceSessions[device] = deviceList;
        }

        // Keeps at most one entry per session id per device. Starting again with the same session
        // id replaces the earlier entry, even if another client opened it.
        deviceList.RemoveAll(d => d.SessionId == data.SessionId);
        deviceList.Add(data);
    }
}
