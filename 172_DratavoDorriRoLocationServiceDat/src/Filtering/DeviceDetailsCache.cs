/*
 * Looks up MC device details by MAC address, by device id plus connection id, or by MC device id,
 * answering from an EasyCaching provider and falling back to the repository on a miss. Each lookup
 * builds a partial McDeviceInfo and picks the first injected strategy that accepts it. That
 * strategy supplies the cache key and the database query. A device found in the database is stored
 * under every strategy's key, so later lookups by any of its identifiers hit the cache. As a
 * hosted background service it can preload all devices at start. While preload is on, misses
 * inside the first timeout window after start do not query the database.
 */
using EasyCaching.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

/// <summary>
/// A cache for fetching Xcook's mc device details from dorriro database.
/// </summary>
internal class DeviceDetailsCache : BackgroundService, IDeviceDetailsCache
{
    private readonly IXSightCookRepository _cookRepository;
    private readonly IEnumerable<IDeviceDetailsCacheStrategy> _strategies;
    private readonly ILogger<DeviceDetailsCache> _logger;
    private readonly IEasyCachingProvider _cache;

    /// <summary>
    /// Lifetime of every cache entry, and also the length of the startup window checked in
    /// HasElapsed; 600 configured seconds gives ten minutes for both.
    /// </summary>
    private TimeSpan _timeout;
    /// <summary>
    /// Stays at the DateTime default until ExecuteAsync runs, so HasElapsed measures from year one
    /// and reports the window as passed.
    /// </summary>
    private DateTime _startTime;

    private bool _cacheMcDevicesOnStartup;

    public DeviceDetailsCache(
        IXSightCookRepository cookRepository,
        IEasyCachingProviderFactory cacheFactory,
        IOptionsMonitor<FilteringPipelineCachingConfig> config,
        IEnumerable<IDeviceDetailsCacheStrategy> strategies,
        ILogger<DeviceDetailsCache> logger)
    {
        _cookRepository = cookRepository;
        _logger = logger;
        _strategies = strategies;
        _cache = PositionProcessingDependencies.GetFilteringDeviceCacheProvider(cacheFactory);
        Configure(config.CurrentValue);
        // Configure runs once now and again on each options change, so the timeout and the preload
        // flag can change while the service runs.
        config.OnChange(Configure);
    }

    /// <inheritdoc />
    public Task<McDeviceInfo> GetMcDeviceInfoByMacAddress(string mac, CancellationToken cancellationToken)
    {
        var @partial = new McDeviceInfo()
        {
            Mac = mac
        };
        return GetFullMcDeviceInfo(@partial, cancellationToken);
    }

    /// <inheritdoc />
    public Task<McDeviceInfo> GetMcDeviceInfoByDeviceId(int deviceId, int mcConnectionId, CancellationToken cancellationToken)
    {
        var @partial = new McDeviceInfo
        {
            DeviceId = deviceId,
            McConnectionId = mcConnectionId
        };
        return GetFullMcDeviceInfo(@partial, cancellationToken);
    }

    /// <inheritdoc />
    public Task<McDeviceInfo> GetMcDeviceInfoByMcDeviceId(string mcDeviceId, CancellationToken cancellationToken, bool refreshIfMissed = true)
    {
        var @partial = new McDeviceInfo
        {
            McDeviceId = mcDeviceId
        };
        return GetFullMcDeviceInfo(@partial, cancellationToken, refreshIfMissed);
    }

    /// <inheritdoc />
    public async Task<ICollection<McDeviceInfo>> CacheAllDevices(CancellationToken cancellationToken)
    {
        ICollection<McDeviceInfo> dbValue;
        try
        {
            dbValue = await _cookRepository.GetAllMcDevices(cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while finding McDevices to Cache.");
            // pre-pop failure shouldn't retry - a bad load would retry continuously and those fields would still be missed.
            return new List<McDeviceInfo>();
        }

        int cacheCount = 0;
        foreach (var device in dbValue)
        {
            // A failure on one device is logged and skipped, so the remaining devices still get
            // cached and only successful writes are counted.
            try
            {
                await CacheDevice(device, cancellationToken);
                cacheCount++;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while pre-populating McDevice Cache.");
            }
        }

        if (cacheCount == 0)
        {
            _logger.LogDebug("No MC device information found, cache will not be populated.");
        }
        else
        {
            _logger.LogDebug("McDeviceCache pre-populated with {DeviceCount} record(s)", cacheCount);
        }
        // Returns the whole database list, including any devices whose cache write failed.
        return dbValue;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Recorded before the preload check so HasElapsed has a start point; with preload off
        // HasElapsed does not read it.
        _startTime = DateTime.UtcNow;
        if (!_cacheMcDevicesOnStartup)
        {
            _logger.LogDebug("McDeviceCache preload is disabled, skipping.");
            return;
        }

        await CacheAllDevices(stoppingToken);
    }

    private async Task<McDeviceInfo> GetFullMcDeviceInfo(
        McDeviceInfo partial,
        CancellationToken cancellationToken,
        bool refreshIfMissed = true)
    {
        var strategy = GetCacheStrategy(partial);
        var deviceKey = strategy.GetCacheKey(partial);
        var cacheValue = await _cache.GetAsync<McDeviceInfo>(deviceKey, cancellationToken);
        if (cacheValue.HasValue)
        {
            _logger.LogTrace("MC device info cached value for {CacheKey} is: {Value}", deviceKey, cacheValue.Value);
            return cacheValue.Value;
        }

        // With false, a miss returns the partial object unchanged and writes nothing to the cache.
        if (!refreshIfMissed)
        {
            _logger.LogTrace("NO MC device info for {CacheKey} in the cache, skipping DB check", deviceKey);
            return partial;
        }

        // With preload on, the database is skipped until _timeout has passed since start; for
        // example with 600 seconds, a miss at second 120 returns the partial and caches it.
        if (HasElapsed(_startTime))
        {
            _logger.LogTrace("NO MC device info for {CacheKey} in the cache, will check DB", deviceKey);

            var dbValue = await strategy.GetFullDetails(partial, cancellationToken);
            if (dbValue is not null)
            {
                _logger.LogTrace("MC device info for {CacheKey} found in the DB", deviceKey);
                // Stored under every applicable key, not only deviceKey, so lookups by the
                // device's other identifiers also hit.
                await CacheDevice(dbValue, cancellationToken);
                return dbValue;
            }

            _logger.LogTrace("NO MC device info for {CacheKey} in the DB, will return empty result", deviceKey);
        }
        else
        {
            _logger.LogTrace("NO MC device info for {CacheKey} in the cache, will return empty result", deviceKey);
        }

        // Caching the partial under the lookup key means repeated misses for that key are answered
        // from the cache, without the database, until the entry expires after _timeout.
        await _cache.SetAsync(deviceKey, partial, _timeout, cancellationToken);
        return partial;
    }

    private async Task CacheDevice(McDeviceInfo device, CancellationToken cancellationToken)
    {
        List<Task> cacheSets = new List<Task>();
        // Each strategy gives a key for the device; blank keys, from strategies whose identifier
        // the device lacks, are dropped and the remaining writes run together.
        cacheSets.AddRange(_strategies.Select(x => x.GetCacheKey(device))
            .Where(cacheKey => !string.IsNullOrWhiteSpace(cacheKey))
            .Select(cacheKey => _cache.SetAsync(cacheKey, device, _timeout, cancellationToken)));
        await Task.WhenAll(cacheSets);
    }

    private bool HasElapsed(DateTime startTime)
    {
        // With preload off there is no warm-up window, so database lookups are allowed at once.
        if (!_cacheMcDevicesOnStartup)
        {
            return true;
        }

        var passed = DateTime.UtcNow - startTime;
        return passed >= _timeout;
    }

    private void Configure(FilteringPipelineCachingConfig config)
    {
        _timeout = TimeSpan.FromSeconds(config.UpdateDevicePropertyIntervalSeconds);
        _cacheMcDevicesOnStartup = config.CacheMcDevicesOnStartup;
        _logger.LogDebug(
            "Configured McDeviceCache with PreloadEnabled:{PreloadEnabled} and Timeout:{Timeout}",
            _cacheMcDevicesOnStartup,
            _timeout);
    }

    private IDeviceDetailsCacheStrategy GetCacheStrategy(McDeviceInfo deviceInfo)
    {
        // The first match in the injected order wins; a partial that no strategy accepts throws
        // ArgumentException, which reaches the caller of the public lookup.
        var strategy = _strategies.FirstOrDefault(s => s.IsApplicable(deviceInfo));
        return strategy ?? throw new ArgumentException("McDevice cache fetch attempted with invalid information");
    }
}
