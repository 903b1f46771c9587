/*
 * A pipeline step that records the device in the position cache and attaches its floor, with the
 * transformation, to the processing context. The floor is read from the shared cache first. On a
 * miss, it is loaded from the repository and cached for ten minutes under GetLocationCacheKey, the
 * key LocationCacheHandler evicts. The step returns false only when the floor cannot be found.
 */
using EasyCaching.Core;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

/// <summary>
/// Processing step that resolves the map for a customer
/// </summary>
/// <param name="factory">A cache service factory</param>
/// <param name="locationRepository">A repository to get floor with transformation</param>
/// <param name="devicePositionCache">is used to store/retrieve last known position of a device.</param>
/// <param name="logger">A logger</param>
internal class MapCacheStep(
    IEasyCachingProviderFactory factory,
    ILocationRepository locationRepository,
    IDevicePositionCache devicePositionCache,
    ILogger<MapCacheStep> logger) : IPipelineStep<DeviceProcessingContext>
{
    private readonly IEasyCachingProvider _cache = factory.GetDefaultCacheProvider();

    /// <summary>
    /// This expiry limits how long a floor stays stale if an eviction is missed.
    /// </summary>
    private readonly TimeSpan _expiration = TimeSpan.FromMinutes(10);

    private const string LocationsCacheName = "LocationsCache";

    /// <inheritdoc />
    public async Task<bool> Process(DeviceProcessingContext context, CancellationToken cancellationToken)
    {
        // A device moving Outside is removed from the cache, and any other device is added. Either
        // call's result becomes PreviousPosition. This runs before the floor lookup, so the cache
        // is updated even when the floor is not found.
        context.PreviousPosition = context.TransitionType == DeviceTransitionType.Outside
            ? devicePositionCache.RemoveDevice(context.Device)
            : devicePositionCache.AddDevicePosition(context.Device);

        var cacheResult = await _cache.GetAsync<FloorWithTransformation>(GetLocationCacheKey(context.Device.InternalFloorId), cancellationToken);
        if (cacheResult.HasValue)
        {
            context.Floor = cacheResult.Value;
            return true;
        }

        var floor = await locationRepository.Get(context.Device.InternalFloorId, cancellationToken).ConfigureAwait(false);

        if (floor is null)
        {
            logger.LogWarning("Floor with Id {InternalFloorId} is not found", context.Device.InternalFloorId);
            // A missing floor is not cached, so each later device on that floor queries the
            // repository again.
            return false;
        }

        context.Floor = new FloorWithTransformation(floor);
        // The key is built from the device's floor id, the same key that was read above.
        await _cache.SetAsync(GetLocationCacheKey(context.Device.InternalFloorId), context.Floor,
            _expiration, cancellationToken).ConfigureAwait(false);

        return true;
    }

    public static string GetLocationCacheKey(Guid floorId)
    {
        // Example: floor 3f2504e0-4f89-11d3-9a0c-0305e82c3301 gives
        // "LocationsCache_3f2504e0-4f89-11d3-9a0c-0305e82c3301", using the default lowercase
        // hyphenated Guid format.
        return $"{LocationsCacheName}_{floorId.ToString()}";
    }
}
