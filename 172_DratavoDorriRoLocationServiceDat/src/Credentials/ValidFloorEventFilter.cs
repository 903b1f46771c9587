using EasyCaching.Core;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;

/// <inheritdoc />
internal sealed class ValidFloorEventFilter : IValidFloorEventFilter
{
    private readonly ILocationRepository _locationRepository;
    private readonly IEasyCachingProviderFactory _cacheFactory;

    /// <summary>
    /// Floor mappings are read from the cache for ten minutes, so floors added or changed in the
    /// repository are not seen until the entry expires.
    /// </summary>
    private readonly TimeSpan _expirationTime = TimeSpan.FromMinutes(10);

    /// <summary>
    ///     Creates a new instance of <see cref="ValidFloorEventFilter" />.
    /// </summary>
    /// <param name="locationRepository">The repository for <see cref="Dratavo.DorriRo.LocationService.Framework.Contracts.Locations.Floor" />.</param>
    /// <param name="cacheFactory">The cache provider factory.</param>
    public ValidFloorEventFilter(ILocationRepository locationRepository, IEasyCachingProviderFactory cacheFactory)
    {
        _locationRepository = locationRepository;
        _cacheFactory = cacheFactory;
    }


    /// <inheritdoc />
    public async Task<Guid?> GetFloorInternalId(string incomingId, Guid dataProviderId, CancellationToken token = default)
    {
        var cachingProvider = _cacheFactory.GetDefaultCacheProvider();

        // Blank references never match, because the mapping skips locations whose incoming id is
        // blank, so the lookup is not attempted.
        if (string.IsNullOrWhiteSpace(incomingId))
        {
            return default;
        }

        var validFloors = await GetValidFloors(cachingProvider, dataProviderId, token);

        // Lookup is case-sensitive, since the dictionary uses the default string comparer.
        return validFloors.TryGetValue(incomingId, out var result) ? result : default;
    }

    private async Task<Dictionary<string, Guid>> GetValidFloors(
        IEasyCachingProvider cachingProvider,
        Guid dataProviderId,
        CancellationToken token = default)
    {
        var key = GetValidFloorsCacheKey(dataProviderId);
        var cachedResult = await cachingProvider.GetAsync<Dictionary<string, Guid>>(key, token);
        if (cachedResult is { HasValue: true })
        {
            return cachedResult.Value;
        }

        var result = new Dictionary<string, Guid>();
        var locations = await _locationRepository.GetByDataProviderId(dataProviderId, token);
        // Add throws on a duplicate incoming id, so two locations of one data provider sharing a
        // floor reference fail the load and nothing is cached.
        foreach (var location in locations.Where(l => !string.IsNullOrWhiteSpace(l.FloorReference.IncomingId)))
        {
            result.Add(location.FloorReference.IncomingId, location.Id);
        }

        // An empty mapping is cached too, so a data provider with no floors is not queried again
        // until expiry.
        await cachingProvider.SetAsync(key, result, _expirationTime, token);
        return result;
    }

    /// <summary>
    ///     Gets the cache key to store the valid floors of a data provider.
    /// </summary>
    /// <param name="dataProviderId">The id of the data provider</param>
    /// <returns>The cache key that stores all valid floors of the data provider.</returns>
    public static string GetValidFloorsCacheKey(Guid dataProviderId)
    {
        // Public so other code can build the same key, for example to evict a provider's floors
        // early.
        return $"Valid_Floors_for_Provider_{dataProviderId}";
    }
}
