using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;

/// <summary>
///     This service uses an internal cache that helps to reduce any persistence
///     store communication. It stores the devices and their positions.
/// </summary>
public class DevicePositionCache : IDevicePositionCache
{
    private readonly ILogger<DevicePositionCache> _logger;
    private readonly DevicePositionTimeComparer _devicePositionTimeComparer;

    /// <summary>
    /// One position per device, so "previous" lookups only see the single latest position still
    /// kept on the floor.
    /// </summary>
    internal const int PositionsSizeLimit = 1;
    private readonly ConcurrentDictionary<string, CachedDevice> _cache;

    /// <summary>
    ///     Initializes a new instance of <see cref="DevicePositionCache" />.
    /// </summary>
    /// <param name="logger">A Logger</param>
    public DevicePositionCache(ILogger<DevicePositionCache> logger) : this(logger,
        new ConcurrentDictionary<string, CachedDevice>())
    {
    }

    internal DevicePositionCache(ILogger<DevicePositionCache> logger, ConcurrentDictionary<string, CachedDevice> cache)
    {
        _logger = logger;
        _devicePositionTimeComparer = new DevicePositionTimeComparer();
        _cache = cache;
    }

    /// <inheritdoc />
    public CoreDevice? GetLastKnownVisiblePosition(string macAddress)
    {
        _logger.LogTrace("Fetching last known position of coreDevice {MacAddress}", macAddress);
        // An address that cannot be normalised gives the empty string, which every key ends with.
        var normalisedMacAddress = MacAddressValidator.GetValidOrDefault(macAddress);
        if (normalisedMacAddress == string.Empty)
        {
            return null;
        }

        // Matches by key suffix on the normalised address; MaxBy on the comparer picks the latest
        // position and ranks devices with no visible position lowest.
        return _cache
            .Where(cacheItem => cacheItem.Key.EndsWith(
                normalisedMacAddress,
                StringComparison.InvariantCulture))
            .Select(cacheItem =>
                RestoreDeviceInfo(cacheItem.Value, p => p.IsVisible))
            .MaxBy(x => x?.Position, _devicePositionTimeComparer);
    }

    /// <inheritdoc/>
    public CoreDevice? RemoveDevice(CoreDevice device)
    {
        _logger.LogTrace("Removing device {@device}", device);
        var key = GetCacheKey(device.MacAddress);
        // Returns the latest removed position strictly before the given device's time, or null if
        // none is older.
        return _cache.TryRemove(key, out var currentDevice)
            ? RestoreDeviceInfo(currentDevice, GetPreviousPositionFilter(device.Position.TimedPosition.DateTime))
            : null;
    }

    /// <inheritdoc />
    public CoreDevice? AddDevicePosition(CoreDevice coreDevice)
    {
        var key = GetCacheKey(coreDevice.MacAddress);
        // An empty key means the address could not be normalised, so the device is skipped instead
        // of sharing the empty key with others.
        if (key == string.Empty)
        {
            _logger.LogError(
                "Error parsing Mac Address: {MacAddress}, device not added to cache",
                coreDevice.MacAddress);
            return null;
        }

        // Read before the update so the returned device reflects the state prior to this position,
        // which floor enter and exit events compare against.
        var previousDevice = GetPreviousDevicePosition(
            MacAddressValidator.GetValidOrDefault(coreDevice.MacAddress),
            coreDevice.Position.TimedPosition.DateTime);
        _logger.LogTrace("Inserting {@basicInfo}, previous position: {@previousPosition}", coreDevice, previousDevice);

        // The factories may run more than once under contention, so they only build new objects
        // and have no side effects.
        _cache.AddOrUpdate(key,
            _ => new CachedDevice(coreDevice, PositionsSizeLimit, coreDevice.Position),
            (_, oldValue) =>
            {
                if (oldValue.InternalFloorId == coreDevice.InternalFloorId)
                {
                    // Same floor: the kept positions are carried into a new instance so the update
                    // delegate never mutates the stored value.
                    var newValue = new CachedDevice(coreDevice, PositionsSizeLimit, oldValue.Positions);
                    newValue.Positions.Add(coreDevice.Position);
                    return newValue;
                }

                // Floor change: an older position from another floor is ignored, so late events
                // cannot move a device back to its previous floor.
                if (oldValue.Position.TimedPosition.At > coreDevice.Position.TimedPosition.At)
                {
                    return oldValue;
                }

                // A newer position on another floor replaces the history entirely, so positions of
                // different floors are never mixed.
                return new CachedDevice(coreDevice, PositionsSizeLimit, coreDevice.Position);
            });
        return previousDevice;
    }

    /// <inheritdoc />
    public IEnumerable<CoreDevice> GetVisibleDevices(bool includeInvisible = false, params Guid[] locationIds)
    {
        _logger.LogTrace(
            "Searching coreDevice position cache for all Device Positions on floors {FloorIds}",
            locationIds);
        foreach (var cacheItem in _cache
                     .Where(c => locationIds.Length == 0 || locationIds.Any(lid => c.Value.InternalFloorId == lid)))
        {
            var deviceInfo = RestoreDeviceInfo(
                cacheItem.Value,
                p => includeInvisible || p.IsVisible);

            if (deviceInfo != null)
            {
                yield return deviceInfo;
            }
        }
    }

    /// <inheritdoc />
    public IEnumerable<DevicePosition> GetAllDevicePositions(Guid floorId, string macAddress)
    {
        _logger.LogTrace(
            "Searching coreDevice position cache for all Device Positions of coreDevice {MacAddress} on floor {FloorId}",
            macAddress, floorId);
        var key = GetCacheKey(macAddress);
        var hasDevice = _cache.TryGetValue(key, out var device);
        // Returns nothing when the device is cached on another floor, not its positions there.
        return hasDevice && device != null && device.InternalFloorId == floorId
            ? device.GetPositions()
            : [];
    }

    /// <inheritdoc />
    public IEnumerable<CoreDevice> GetLastKnownVisiblePositions(IReadOnlyCollection<string> deviceMcIds,
        Guid? floorId = null)
    {
        _logger.LogTrace(
            "Searching coreDevice position cache for all Device Positions with MobiControl Device IDs {DeviceMcIds} and for floor {FloorId}",
            deviceMcIds, floorId);

        var result = _cache
            // Filter the dictionary by devicemcid and restore devices
            .Where(cachedDevice =>
                deviceMcIds.Contains(cachedDevice.Value.McDeviceId ?? string.Empty))
            .Select(cachedDevice => RestoreDeviceInfo(cachedDevice.Value, p => p.IsVisible))
            .Where(retrievedDevice => !(retrievedDevice == null));

        // A null or empty Guid floor id means no floor filter.
        if (floorId.HasValue && floorId.Value != Guid.Empty)
        {
            result = result.Where(d => d.InternalFloorId == floorId);
        }

        return result;
    }

    /// <summary>
    ///     Gets the device position that is existed before the time of the given device position.
    ///     This is used to calculate if enter exit floor events needs to be fired
    /// </summary>
    /// <param name="macAddress">The Mac Address of the device.</param>
    /// <param name="currentPositionTime">The current position time used to find the previous position.</param>
    /// <returns>The device position that is existed before the time of the given device position.</returns>
    private CoreDevice? GetPreviousDevicePosition(string macAddress, DateTime currentPositionTime)
    {
        _logger.LogTrace("Searching coreDevice position cache for previous coreDevice position of coreDevice {MacAddress} at {CurrentPositionTime}", macAddress, currentPositionTime);
        var key = GetCacheKey(macAddress);
        var hasDevice = _cache.TryGetValue(key, out var device);
        return hasDevice && device != null
            ? RestoreDeviceInfo(
                device, GetPreviousPositionFilter(currentPositionTime))
            : null;
    }

    /// <summary>
    ///     Updates device by using the latest position.
    /// </summary>
    /// <param name="cachedDevice">The cached device.</param>
    /// <param name="filter">A Position filter</param>
    /// <returns>The basic device with its latest position.</returns>
    private static CoreDevice? RestoreDeviceInfo(CachedDevice cachedDevice, Func<DevicePosition, bool> filter)
    {
        // Null when no kept position passes the filter, which callers use to drop the device.
        var devicePosition = cachedDevice.Positions.LastOrDefault(filter);
        var coreDevice = devicePosition == null
            ? null
            : new CoreDevice(devicePosition.TimedPosition, cachedDevice.InternalFloorId,
                MacAddressValidator.GetValidOrDefault(cachedDevice.MacAddress), devicePosition.IsVisible,
                devicePosition.GeoCoordinate, devicePosition.IsCoordinateSystemLeftOriented)
            {
                DeviceId = cachedDevice.DeviceId,
                McDeviceId = cachedDevice.McDeviceId,
                McConnectionId = cachedDevice.McInstanceId,
                IsConnected = cachedDevice.IsConnected,
                DataProviderType = cachedDevice.DataProviderType
            };
        return coreDevice;
    }

    /// <summary>
    ///     Gets the filter that is used to find the previous position of a device that is cached.
    /// </summary>
    /// <param name="currentPositionTime">The timestamp of the current device position.</param>
    /// <returns>The filter to find the previous position of a device that is cached.</returns>
    private static Func<DevicePosition, bool> GetPreviousPositionFilter(DateTime currentPositionTime)
    {
        // Strictly earlier, so a position with the same timestamp as the current one is not
        // treated as previous.
        return x => x.TimedPosition.DateTime < currentPositionTime;
    }

    internal static string GetCacheKey(string macAddress)
    {
        // Invalid addresses map to the empty key, which AddDevicePosition rejects.
        return MacAddressValidator.GetValidOrDefault(macAddress) ?? "";
    }
}
