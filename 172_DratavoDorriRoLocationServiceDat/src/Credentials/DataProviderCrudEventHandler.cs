/*
 * Handles data provider change events by clearing the cached authorization entries for the
 * affected provider ids when providers are updated or deleted. Changed credentials therefore take
 * effect before the one-hour success timeout. Other event types leave the cache unchanged.
 */
using EasyCaching.Core;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
internal class DataProviderCrudEventHandler : IEventHandler<DataProviderEvent>
{
    private readonly IEasyCachingProvider _cache;
    private readonly ILogger<DataProviderCrudEventHandler> _logger;

    public DataProviderCrudEventHandler(
        IEasyCachingProviderFactory cacheFactory,
        ILogger<DataProviderCrudEventHandler> logger)
    {
        _cache = cacheFactory.GetDefaultCacheProvider();
        _logger = logger;
    }

    public async Task Handle(DataProviderEvent eventToHandle, CancellationToken cancellationToken)
    {
        if (eventToHandle.Type is CrudEventType.Update or CrudEventType.Delete)
        {
            await _cache.ResetAuthorizationCache(eventToHandle.DataProviderIds, _logger, cancellationToken);
        }
    }
}
