/*
 * Fills InspectionContext.HistoricalPositions for a device in one of two ways: with every raw
 * position in its window, or with a single position at a time offset. Where the device's data was
 * cut off, it adds synthetic exit events, either at DisconnectTime or at the point the service
 * instance history shows the service offline. That history is kept in an immutable list shared by
 * all callers. The list is replaced under a lock and rebuilt when it no longer covers the
 * requested range or when DisconnectTime changes.
 */
using System.Collections.Immutable;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

internal class HistoryProvider : IHistoryProvider
{
    private readonly IRawPositionRepository _positionRepository;
    private readonly IServiceInstanceRepository _serviceInstanceRepository;
    private readonly TimeProvider _timeProvider;
    private readonly TimeSpan _cacheTimeout;
    private readonly ILogger<HistoryProvider> _logger;
    /// <summary>
    /// Guards only replacement of _cache. Readers take the current immutable list without locking.
    /// </summary>
    private readonly object _locker = new();

    private ImmutableList<ServiceInstanceHistory> _cache;
    private DateTime? _disconnectTime;
    private bool _connectionStatusChanged;

    /// <summary>
    /// The setter raises _connectionStatusChanged, so the next GetServiceHistory rebuilds the cache
    /// even if it already covers the range.
    /// </summary>
    public DateTime? DisconnectTime
    {
        get => _disconnectTime;
        set
        {
            _disconnectTime = value;
            _connectionStatusChanged = true;
        }
    }

    public HistoryProvider(IRawPositionRepository positionRepository, IServiceInstanceRepository serviceInstanceRepository,
        TimeProvider timeProvider, IOptions<LocationInspectorConfiguration> config, ILogger<HistoryProvider> logger)
    {
        // A value of 0 or less falls back to LiveViewWindowSize.Maximum, and 300 gives a 5-minute
        // timeout.
        _cacheTimeout = config.Value.ServiceInstanceHistoryCacheTimeoutSeconds > 0
            ? TimeSpan.FromSeconds(config.Value.ServiceInstanceHistoryCacheTimeoutSeconds)
            : LiveViewWindowSize.Maximum;
        _positionRepository = positionRepository;
        _serviceInstanceRepository = serviceInstanceRepository;
        _timeProvider = timeProvider;
        _logger = logger;
        _cache = ImmutableList<ServiceInstanceHistory>.Empty;
        _logger.LogDebug("{ServiceInstanceHistoryCacheTimeout} will be use as a timeout for Location Service status history cache", _cacheTimeout);
    }

    public async Task FillMultipleHistoricalPositions(InspectionContext context)
    {
        var now = context.GetUtcNow();
        var to = _disconnectTime ?? now;
        // The window starts WindowSize minutes before now but ends at the disconnect time when one
        // is set.
        var from = now.AddMinutes(-context.Device.WindowSize);

        // With WindowSize 10, now 12:00 and a disconnect at 11:45, from is 11:50, which is after
        // to, so nothing is loaded.
        if (from >= to)
        {
            _logger.LogDebug("There will be no positions between {From} and {To} for device {DeviceId}. Session: {SessionId}",
                from, to, context.DeviceId, context.SessionId);
            return;
        }

        context.HistoricalPositions = await _positionRepository.GetRawData(context.FloorId, context.DeviceId, context.McInstanceId, from, to);

        _logger.LogDebug("Found {PositionCount} positions for device {DeviceId}. Session: {SessionId}", context.HistoricalPositions?.Count, context.DeviceId, context.SessionId);
        await AddExitEvents(context, from, to);
    }

    public async Task FillSingleTimedPosition(InspectionContext context)
    {
        var now = context.GetUtcNow();
        // The single position is looked up at now plus Style.Time seconds.
        var to = now.AddSeconds(context.Style.Time);
        var from = now.AddMinutes(-context.Device.WindowSize);

        // A disconnect before the target time replaces any position with one exit event, and the
        // repository is not queried.
        if (_disconnectTime.HasValue && _disconnectTime < to)
        {
            _logger.LogDebug("Simulated exit for {DeviceId} at {Time}. Session: {SessionId}", context.DeviceId, _disconnectTime, context.SessionId);
            context.HistoricalPositions = [context.CreateExitEvent(_disconnectTime.Value)];
            return;
        }

        var data = await _positionRepository.GetRawData(context.DeviceId, context.McInstanceId, from, to);

        // An empty FloorId accepts a position on any floor. Otherwise a position on another floor
        // counts as none.
        if (data == null || (context.FloorId != Guid.Empty && data.FloorId != context.FloorId) )
        {
            _logger.LogDebug("No position for {DeviceId} at {Time}. Session: {SessionId}",
                context.DeviceId, context.Style.Time, context.SessionId);
            return;
        }

        // A real position older than the target becomes an exit event at OfflineSince if the
        // service went offline between it and the target. With the position at 11:58, the service
        // offline since 11:59 and the target 12:00, the exit event is at 11:59.
        if (!data.IsExitEvent && data.TimeStamp < to)
        {
            var serviceStatus = await _serviceInstanceRepository.GetHistory(data.FloorId, to);
            var offline = serviceStatus != null && serviceStatus.CanBeConsideredOfflineAt(to);
            if (offline && serviceStatus.OfflineSince >= data.TimeStamp && serviceStatus.OfflineSince < to)
            {
                _logger.LogDebug("Service was offline for {FloorId} at {Time}. Session: {SessionId}",
                    data.FloorId, context.Style.Time, context.SessionId);
                context.HistoricalPositions = [context.CreateExitEvent(serviceStatus.OfflineSince)];
                return;
            }
        }

        _logger.LogDebug("Found position for {DeviceId} at {Time}. Session: {SessionId}",
            context.DeviceId, context.Style.Time, context.SessionId);
        context.HistoricalPositions = [data];
    }

    /// <summary>
    /// Relies on the positions being in ascending TimeStamp order. Exit events are inserted newest
    /// first, so positionIndex only moves backwards.
    /// </summary>
    private async Task AddExitEvents(InspectionContext context, DateTime from, DateTime to)
    {
        var historicalData = ToList(context.HistoricalPositions);

        if (historicalData.Count == 0)
        {
            return;
        }

        var originalCounter = historicalData.Count;
        var statuses = await GetServiceHistory(from, to);
        var positionIndex = historicalData.Count - 1;

        if (_disconnectTime.HasValue)
        {
            positionIndex = InsertExitEvent(historicalData, positionIndex, context.CreateExitEvent(_disconnectTime.Value));
        }

        // Walks the statuses from last to first and stops at the first one that ended before the
        // window.
        for (var i = statuses.Count - 1; i >= 0 && statuses[i].ValidTo >= from; --i)
        {
            if (statuses[i].ValidFrom > to || !statuses[i].CanBeConsideredOfflineAt(to))
            {
                continue;
            }

            var eventToAdd = context.CreateExitEvent(statuses[i].OfflineSince);
            positionIndex = InsertExitEvent(historicalData, positionIndex, eventToAdd);
            // Once the scan has passed the first position, no older exit events are added.
            if (positionIndex < 0) break;
        }

        _logger.LogDebug("Generated {Count} events for device {DeviceId}. Session: {SessionsId}", historicalData.Count - originalCounter, context.DeviceId, context.SessionId);

        // Collapses runs of adjacent exit events to the earliest one. Walking backwards keeps the
        // indexes still to be visited stable, so [pos, exit 11:40, exit 11:45, pos] loses the
        // 11:45 event.
        for (var i = historicalData.Count - 2; i >= 0; i--)
        {
            if (historicalData[i].IsExitEvent && historicalData[i + 1].IsExitEvent)
            {
                historicalData.RemoveAt(i + 1);
            }
        }

        _logger.LogDebug("{Count} positions for device {DeviceId} will be used. Session: {SessionsId}", historicalData.Count - originalCounter, context.DeviceId, context.SessionId);
        context.HistoricalPositions = historicalData;
    }

    private static IList<RawManagedDeviceData> ToList(ICollection<RawManagedDeviceData> deviceData)
    {
        if (deviceData == null)
        {
            return [];
        }

        // An IList is used as is, so the inserts modify the same instance. Any other collection is
        // copied.
        return deviceData.GetType().IsAssignableTo(typeof(IList<RawManagedDeviceData>))
            ? (IList<RawManagedDeviceData>)deviceData
            : deviceData.ToList();
    }

    /// <summary>
    /// Walks back past entries later than the event, then inserts after the first entry at or
    /// before it, unless that entry is already an exit event. With timestamps [10,20,30], index 2
    /// and an event at 25, it stops at index 1 and inserts to give [10,20,25,30], then returns 1.
    /// </summary>
    private int InsertExitEvent(IList<RawManagedDeviceData> historicalData, int positionIndex, RawManagedDeviceData exitEvent)
    {
        while (positionIndex >= 0 && historicalData[positionIndex].TimeStamp > exitEvent.TimeStamp)
        {
            positionIndex--;
        }

        if (positionIndex < 0 || !historicalData[positionIndex].IsExitEvent)
        {
            historicalData.Insert(positionIndex + 1, exitEvent);
        }

        return positionIndex;
    }

    private async Task<IList<ServiceInstanceHistory>> GetServiceHistory(DateTime from, DateTime to)
    {
        // Fast path without the lock, which returns the current immutable snapshot.
        if (!ShouldUpdateCache(from, to))
        {
            return _cache;
        }

        var cache = _cache;
        // History before the cache is fetched only when the request starts earlier than the first
        // cached entry.
        var beforeCache = !cache.IsEmpty && from < cache[0].ValidFrom
            ? await _serviceInstanceRepository.GetHistory(from, cache[0].ValidFrom)
            : [];
        // Starting from the last cached ValidFrom refetches that entry, so it can replace the
        // cached copy.
        var afterCache = await _serviceInstanceRepository.GetHistory(!cache.IsEmpty ? cache[^1].ValidFrom : from, to);

        lock (_locker)
        {
            // Another caller may have refreshed the cache while this one awaited the repository.
            // In that case the data fetched here is discarded.
            if (!ShouldUpdateCache(from, to))
            {
                return _cache;
            }

            var now = _timeProvider.GetUtcNow().UtcDateTime;
            // Kept entries must start at or after the end of the fetched earlier history, or after
            // now minus the timeout, which drops stale entries. They must also end by the start of
            // the refetched tail. Union removes equal duplicates.
            var lowerLimit = !beforeCache.Any() ? now.Subtract(_cacheTimeout) : beforeCache[^1].ValidTo;
            var upperLimit = afterCache.Any() ? afterCache[0].ValidFrom : DateTime.MaxValue;
            _cache = ImmutableList.CreateRange(beforeCache.Union(cache.Where(item => item.ValidFrom >= lowerLimit && item.ValidTo <= upperLimit)).Union(afterCache));
            _connectionStatusChanged = false;
            _logger.LogDebug("Location Service status history cache updated and now stores {ServiceInstanceHistoryCacheCount} items.", _cache.Count);
        }
        return _cache;
    }

    private bool ShouldUpdateCache(DateTime from, DateTime to)
    {
        // Rebuild when the cache is empty, when the newest entry MissedUpdate at the target with
        // no disconnect set, after DisconnectTime was set, or when the request starts before the
        // cached range.
        return _cache.IsEmpty || (_disconnectTime == null && _cache[^1].MissedUpdate(to)) || _connectionStatusChanged || _cache[0].ValidFrom > from;
    }
}
