using EasyCaching.Core;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;

namespace Dratavo.DorriRo.LocationService.Database.Access.Settings;

/// <summary>
/// The <c>FilterSettingsRepository</c> class.
/// </summary>
internal class FilterSettingsRepository : IFilterSettingsRepository
{
    private readonly IDbContextFactory _dbContextFactory;
    private readonly IEasyCachingProvider _cache;

    internal const string FilterSettingsCacheName = "FilterSettings";
    internal const string FilterOsSettingsCacheName = "FilterOsSettings";

    /// <summary>
    /// Not readonly because the change callback replaces it while requests may be reading it.
    /// </summary>
    private TimeSpan _timeout;

    /// <summary>
    /// Initializes a new instance of the <see cref="FilterSettingsRepository" /> class.
    /// </summary>
    /// <param name="dbContextFactory">The db context factory.</param>
    /// <param name="cacheFactory">The cache factory.</param>
    /// <param name="config">The filter settings cache config.</param>
    public FilterSettingsRepository(
        IDbContextFactory dbContextFactory,
        IEasyCachingProviderFactory cacheFactory,
        IOptionsMonitor<FilterSettingsCacheConfig> config)
    {
        _dbContextFactory = dbContextFactory;
        _cache = cacheFactory.GetDefaultCacheProvider();
        _timeout = TimeSpan.FromSeconds(config.CurrentValue.FilterSettingsCacheUpdateIntervalSeconds);

        // Later config reloads change the lifetime only for entries written after the change;
        // entries already cached keep the lifetime they were stored with.
        config.OnChange(x => _timeout = TimeSpan.FromSeconds(x.FilterSettingsCacheUpdateIntervalSeconds));
    }

    /// <summary>
    /// Get filter settings.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The filter settings model.</returns>
    /// <exception cref="KeyNotFoundException">Throws if no entry is found.</exception>
    public async Task<FilterSettingsModel> GetFilterSettings(CancellationToken cancellationToken)
    {
        using var context = _dbContextFactory.CreateContext();

        // SingleOrDefaultAsync also throws if the table holds more than one row, so the settings
        // table must hold at most one.
        var settings = await context.ExecuteQueryAsync<FilterSettingsModel, FilterSettingsModel>(
            s => s.SingleOrDefaultAsync(cancellationToken));

        return settings
               ?? throw new KeyNotFoundException("Filter Settings could not be found");
    }

    /// <summary>
    /// Get filter settings from the cached data.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The filter settings model.</returns>
    public async Task<FilterSettingsModel> GetFilterSettingsFromCache(CancellationToken cancellationToken)
    {
        // A cache miss falls through to the database and refills the entry; two concurrent misses
        // may both query and both write.
        var cacheFilterSettings = await _cache.GetAsync<FilterSettingsModel>(FilterSettingsCacheName, cancellationToken);
        if (cacheFilterSettings.HasValue)
        {
            return cacheFilterSettings.Value;
        }

        // Throws KeyNotFoundException when the table has no row, and then nothing is cached, so
        // every call keeps hitting the database until a row exists.
        var filterSettings = await GetFilterSettings(cancellationToken);
        SetFilterSettingsCache(filterSettings);

        return filterSettings;
    }

    private void SetFilterSettingsCache(FilterSettingsModel filterSettings)
    {
        _cache.Set(FilterSettingsCacheName, filterSettings, _timeout);
    }

    /// <summary>
    /// Update filter settings.
    /// </summary>
    /// <param name="model">New filter settings.</param>
    /// <returns>The filter settings model.</returns>
    public async Task<FilterSettingsModel> UpdateFilterSettings(FilterSettingsModel model)
    {
        using var context = _dbContextFactory.CreateContext();
        // Writes straight to the database without touching the cache, so readers of the cached
        // copy can see the old settings for up to the configured interval.
        context.AddOrUpdate(model);
        await context.SaveChangesAsync();

        return model;
    }

    /// <summary>
    /// Get current GW allowed os ids.
    /// </summary>
    /// <returns> The allowed os Ids.</returns>
    public async Task<IList<int>> GetAllowedOsIds(CancellationToken token)
    {
        using var context = _dbContextFactory.CreateContext();

        // An empty table yields an empty list, which is cached like any other result rather than
        // treated as a miss.
        return await context.ExecuteQueryAsync<FilterAllowedOperatingSystems, List<int>>(
                x => x.Select<FilterAllowedOperatingSystems, int>(d => d.Id).ToListAsync(token));
    }

    /// <summary>
    /// Get allowed os id from the cached data.
    /// </summary>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The filter allowed operating system model.</returns>
    public async Task<IList<int>> GetAllowedOsIdsFromCache(CancellationToken token)
    {
        // Read back as IList<int>, the same type it is stored with, so the key must not be reused
        // for another shape.
        var cachedAllowedOsIds = await _cache.GetAsync<IList<int>>(FilterOsSettingsCacheName, token);
        if (cachedAllowedOsIds.HasValue)
        {
            return cachedAllowedOsIds.Value;
        }

        var allowedOsIds = await GetAllowedOsIds(token);
        await SetAllowedOsIdsCache(allowedOsIds, token);

        return allowedOsIds;
    }

    private Task SetAllowedOsIdsCache(IList<int> allowedOsIds, CancellationToken token)
    {
        return _cache.SetAsync(FilterOsSettingsCacheName, allowedOsIds, _timeout, token);
    }
}
