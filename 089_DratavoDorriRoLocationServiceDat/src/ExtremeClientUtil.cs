/*
 * Answers whether a client MAC is connected to an Extreme data provider, caching each answer for a
 * configurable interval. A lookup checks the per-MAC cache entry first. It then checks a marker
 * for provider ids the repository did not know. Only then does it load the provider, build a
 * service client for it and ask that client for the MAC. An ExtremeBusinessLogicException from
 * that call counts as not connected; any other exception passes to the caller and caches nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Exceptions;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Controllers;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using EasyCaching.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

internal class ExtremeClientUtil : IExtremeClientUtil {
    private readonly EasyCaching.Core.IEasyCachingProvider _cache;
    private readonly IDataProviderRepository _dataProviderRepository;
    private readonly IExtremeServiceClientFactory _extremeServiceClientFactory;
private TimeSpan _timeout;

    public ExtremeClientUtil(IExtremeServiceClientFactory extremeServiceClientFactory,
        IDataProviderRepository dataProviderRepo,
        EasyCaching.Core.IEasyCachingProviderFactory cacheFactory,
        IOptionsMonitor<ExtremePositionCachingConfig> config) {
            _extremeServiceClientFactory = extremeServiceClientFactory;
            _dataProviderRepository = dataProviderRepo;
            _cache = cacheFactory.GetDefaultCacheProvider();
            // The TTL is read once here and replaced whenever the options change, so later cache
            // writes use the new interval; a value of 30 makes each entry expire 30 seconds after
            // it is written.
            _timeout = TimeSpan.FromSeconds(config.CurrentValue.CacheExtremeClientDeviceIntervalSeconds);
            config.OnChange(x => _timeout = TimeSpan.FromSeconds(x.CacheExtremeClientDeviceIntervalSeconds));
        }

    public async Task<bool> IsClientConnected(Guid dataProviderId, string extremeEventClientMac) {
        return await GetActiveClientStatusByMacAddress(dataProviderId, extremeEventClientMac);
    }

    private async Task<bool> GetActiveClientStatusByMacAddress(Guid dataProviderId, string extremeEventClientMac,
        CancellationToken cancellationToken = default) {
        // The key holds only the MAC, so a cached answer is returned whatever provider id comes
        // with a later call.
        string cacheKey = "ExtremeClientMac_" + extremeEventClientMac;
        CacheValue<bool> cachedClient = await _cache.GetAsync<bool>(cacheKey, cancellationToken);
        if (cachedClient.HasValue) return cachedClient.Value;
        string unknownProviderKey = "ExtremeUnknownDataProvider_" + dataProviderId;
        // Only the presence of the marker matters; the value stored for it is always false.
        if ((await _cache.GetAsync<bool>(unknownProviderKey, cancellationToken)).HasValue) return false;
        Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders.DataProvider? extremeDataProvider = await _dataProviderRepository.GetById(dataProviderId, cancellationToken);
        // An unknown data provider is cached under its own id, so repeated events for it skip the
        // repository until the entry expires.
        if (extremeDataProvider == null) {
            await _cache.SetAsync(unknownProviderKey, false, _timeout, cancellationToken);
            return false;
        }

        try {
            Location.Client.Abstractions.IExtremeServiceClient? extremeClient = await _extremeServiceClientFactory.CreateClient(extremeDataProvider, cancellationToken);
            // The returned client object is ignored; finishing this call without an
            // ExtremeBusinessLogicException is what counts as connected.
            await extremeClient.GetClientByMacAsync(extremeEventClientMac, cancellationToken: cancellationToken);                
        } catch (ExtremeBusinessLogicException) {
            await _cache.SetAsync(cacheKey, false, _timeout, cancellationToken);
            return false;
        }
            
        await _cache.SetAsync(cacheKey, true, _timeout, cancellationToken);
        return true;
    }
}
