/*
 * Selects cached devices whose floor no longer exists, under the Cache data provider type. It
 * loads every floor from the location repository and indexes them by Id. It then walks all cached
 * devices, including invisible ones, and yields each device whose InternalFloorId matches no known
 * floor. Because the candidates come from the cache alone, the per-provider MAC address lookup
 * that the base class declares throws NotSupportedException here.
 */
using System.Runtime.CompilerServices;

using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

internal class CacheCleanupExitEventGenerator : BaseExitEventGenerator
{
    public CacheCleanupExitEventGenerator(
         IEventPublisher<DeviceProcessedEvent> eventPublisher,
         IDevicePositionCache devicePositionCache,
         IDataProviderRepository dataProviderRepository,
         ILocationRepository locationRepository,
         TimeProvider timeProvider,
         ILogger<CacheCleanupExitEventGenerator> logger)
             : base(eventPublisher, devicePositionCache, dataProviderRepository, locationRepository, timeProvider, logger)
    {
    }

    protected override DataProviderType ExitEventDataProviderType => DataProviderType.Cache;

    protected override async IAsyncEnumerable<CoreDevice> GetExpiredDevices(
        int positionInvalidationTimeoutSeconds,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var floors = await LocationRepository.GetAll(new LocationRequestFilter(), cancellationToken);

        // ToDictionary throws ArgumentException if two floors share the same Id.
        var floorByGuid = floors.ToDictionary(l => l.Id);

        // Passing includeInvisible: true makes hidden devices subject to the same floor check.
        var devices = DevicePositionCache.GetVisibleDevices(includeInvisible: true);

        foreach (var device in devices)
        {
            // A device on a floor Guid missing from floorByGuid is yielded as expired, while one
            // on a known floor is skipped however old its position is.
            if (!floorByGuid.ContainsKey(device.InternalFloorId))
            {
                yield return device;
            }
        }
    }

    protected override Task<Dictionary<Guid, HashSet<string>>> GetActiveMacAddresses(
        DataProvider dataProvider,
        IList<Floor> floors,
        DateTime cutOffTime,
        CancellationToken cancellationToken)
    {
        // This generator's candidates come only from the cache, so any call into the data provider
        // path fails loudly.
        throw new NotSupportedException($"{nameof(CacheCleanupExitEventGenerator)} should not talk to any data provider");
    }
}
