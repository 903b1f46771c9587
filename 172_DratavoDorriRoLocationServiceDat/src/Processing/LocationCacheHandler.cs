/*
 * Reacts to location CRUD events by evicting the cached floor entries and valid-floor entries for
 * the ids in the event. It evicts through the same key builders that MapCacheStep and
 * ValidFloorEventFilter use. After every eviction, it asks the exit event generator to create exit
 * events for the affected locations, but only for deletions or floor-changing updates.
 */
using EasyCaching.Core;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

/// <summary>
/// Handler for location events to invalidate the location caches.
/// </summary>
internal class LocationCacheHandler(
    IEasyCachingProviderFactory cacheFactory,
    ILogger<LocationCacheHandler> logger,
    IExitEventGenerator exitEventGenerator) : IEventHandler<LocationEvent>
{
    /// <summary>
    /// MapCacheStep also uses the default provider, so these removals hit the entries it stores.
    /// </summary>
    private readonly IEasyCachingProvider _cache = cacheFactory.GetDefaultCacheProvider();
    ///<inheritdoc />
    public int Priority => 0;

    ///<inheritdoc />
    public async Task Handle(LocationEvent eventToHandle, CancellationToken cancellationToken)
    {
        logger.LogTrace("Handling Location CRUD event {@Event}", eventToHandle);

        foreach (var locationId in eventToHandle.LocationIds)
        {
            await _cache.RemoveAsync(MapCacheStep.GetLocationCacheKey(locationId), cancellationToken);
        }

        // DataProviderIds may be null, but LocationIds is used without a check and must be
        // non-null.
        if (eventToHandle.DataProviderIds != null)
        {
            foreach (var dataProviderId in eventToHandle.DataProviderIds)
            {
                await _cache.RemoveAsync(ValidFloorEventFilter.GetValidFloorsCacheKey(dataProviderId), cancellationToken);
            }
        }

        // An Update without IsFloorChange only evicts caches. A Delete with no location ids
        // generates nothing.
        if (eventToHandle.LocationIds.Length != 0 && (eventToHandle.Type == CrudEventType.Delete || (eventToHandle is { Type: CrudEventType.Update, IsFloorChange: true })))
        {
            logger.LogTrace("Exit events triggered for Location Event: {@Event}", eventToHandle);
            await exitEventGenerator.GenerateLocationExitEvents(eventToHandle.LocationIds, cancellationToken);
        }

        logger.LogTrace("Location caches cleanup completed for {@Event}", eventToHandle);
    }
}
