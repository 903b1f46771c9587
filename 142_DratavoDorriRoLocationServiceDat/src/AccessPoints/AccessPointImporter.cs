/*
 * Finds access points for floors whose data provider is enabled and has at least one matching
 * adapter, asks each matching adapter for them in parallel, and stamps audit fields on the
 * results. Both public methods go through ResolvedAccessPoints; only UpdateChangedAccessPoints
 * writes to the repository and then stores a cool-down timestamp in the cache for each location
 * still in the list. With cool-down on, a location whose cached timestamp is younger than the
 * configured period is skipped. An import therefore holds its locations back from the next rounds
 * until their cache entries expire.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using EasyCachingCore = EasyCaching.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common.AccessPoints
{
    internal class AccessPointImporter : IAccessPointImporter
    {
        private readonly IAccessPointRepository _accessPointRepository;
        private readonly IDataProviderRepository _dataProvidersRepository;
        private readonly ILocationRepository _locationRepository;
        /// <summary>
        /// Adapters are copied to an array once here; they are grouped by DataProviderType again on
        /// every call.
        /// </summary>
        private readonly ILocationDataAdapterInternal[] _dataAdapters;
        private readonly EasyCachingCore.IEasyCachingProvider _cache;
        private readonly TimeProvider _timeProvider;
        private readonly IOptionsMonitor<AccessPointUpdateConfiguration> _configuration;
        private readonly ILogger<AccessPointImporter> _logger;

        /// <summary>
        /// Read through the options monitor on each access, so a configuration change applies
        /// without a restart; for example 300 seconds gives a five-minute window.
        /// </summary>
        private TimeSpan CoolDownPeriod => TimeSpan.FromSeconds(_configuration.CurrentValue.AccessPointsCoolDownPeriodInSeconds);

        /// <summary>
        /// The same clock source is used both to write cool-down timestamps and to compare against
        /// them.
        /// </summary>
        private DateTime Now => _timeProvider.GetUtcNow().DateTime;

        public AccessPointImporter(
            IAccessPointRepository accessPointRepository,
            IDataProviderRepository dataProvidersRepository,
            ILocationRepository locationRepository,
            IEnumerable<ILocationDataAdapterInternal> dataAdapters,
            EasyCachingCore.IEasyCachingProviderFactory cacheFactory,
            TimeProvider timeProvider,
            IOptionsMonitor<AccessPointUpdateConfiguration> configuration,
            ILogger<AccessPointImporter> logger)
        {
            _dataProvidersRepository = dataProvidersRepository;
            _configuration = configuration;
            _dataAdapters = dataAdapters.ToArray();
            _accessPointRepository = accessPointRepository;
            _logger = logger;
            _locationRepository = locationRepository;
            _cache = cacheFactory.GetDefaultCacheProvider();
            // A null clock falls back to the system clock.
            _timeProvider = timeProvider ?? TimeProvider.System;
        }

        /// <summary>
        /// Shared key format for writing the cool-down entry after an import and reading it before
        /// the next one.
        /// </summary>
        internal static string AccessPointCacheKey(Guid locationId) => $"Locations_CoolDownKey_{locationId}";

        public async Task<List<AccessPoint>> GetChangedAccessPoints(IEnumerable<Guid> locationsIds, bool useCoolDown, CancellationToken token)
        {
            // Read-only path: results carry Guid.Empty as the audit user, and nothing is persisted
            // or cached.
            var changedAccessPoints = await ResolvedAccessPoints(locationsIds, useCoolDown, null, token);

            return changedAccessPoints.accessPoints;
        }

        public async Task<List<AccessPoint>> UpdateChangedAccessPoints(IEnumerable<Guid> locationsIds, bool useCoolDown, Guid? userId, CancellationToken token)
        {
            var changedAccessPoints = await ResolvedAccessPoints(locationsIds, useCoolDown, userId, token);
            var accessPoints = changedAccessPoints.accessPoints;
            var locations = changedAccessPoints.locations;

            // The import runs before any cool-down entry is written, so if it throws, no location
            // is held back.
            await _accessPointRepository.ImportBulk(accessPoints, token);

            if (useCoolDown)
            {
                // One timestamp and one period are captured so every entry of this batch matches;
                // each entry expires after the same period the check in ResolvedAccessPoints uses.
                var cacheCreationDateTimeUtc = Now;
                var cacheCoolDownPeriod = CoolDownPeriod;
                await Task.WhenAll(
                    locations.Select(location => _cache.SetAsync(AccessPointCacheKey(location.Id), cacheCreationDateTimeUtc, cacheCoolDownPeriod, token)));
            }

            return accessPoints;
        }

        private async Task<(List<AccessPoint> accessPoints, List<Floor> locations)> ResolvedAccessPoints(IEnumerable<Guid> locationsIds, bool useCoolDown, Guid? userId, CancellationToken token)
        {
            // Several adapters can share a provider type; each of them is called for a matching
            // floor.
            var adapters = _dataAdapters
                .GroupBy(item => item.DataProviderType)
                .ToDictionary(item => item.Key, item => item.ToList());
            _logger.LogTrace("Access Points, {Count} adapters found", adapters.Count);

            var dataProviders = await _dataProvidersRepository.GetAll(false, token);

            // Providers that are disabled or have no adapter are dropped; ToDictionary throws if
            // two providers share an Id.
            var providers = dataProviders
                .Where(item => item.Enabled)
                .Where(item => adapters.ContainsKey(item.DataProviderType))
                .ToDictionary(item => item.Id, item => item);
            _logger.LogTrace("Access Points, {Count} providers found", providers.Count);

            var filter = new LocationRequestFilter()
            {
                LocationIds = locationsIds.Distinct().ToArray(),
                BuildingName = null,
                LocationName = null
            };

            // Only the first location per floor reference is kept, and locations with no provider
            // or a filtered-out provider are dropped.
            var locations = (await _locationRepository.GetAll(filter, token))
                .DistinctBy(item => item.FloorReference)
                .Where(item => item.DataProviderId.HasValue && providers.ContainsKey(item.DataProviderId.GetValueOrDefault()))
                .ToList();
            _logger.LogTrace("Access Points, {Count} locations found", locations.Count);

            if (useCoolDown)
            {
                var coolDownDate = Now;
                _logger.LogDebug("Access points within {Count} locations should be updated", locations.Count);

                // Iterates backwards so RemoveAt does not shift the indexes still to be visited.
                for (var i = locations.Count - 1; i >= 0; i--)
                {
                    var cacheValue = await _cache.GetAsync<DateTime>(AccessPointCacheKey(locations[i].Id), token);

                    // Example: period 300 s, cached 10:00:00, now 10:03:00; the difference is 180
                    // s, below 300 s, so the location is skipped. A missing entry never skips.
                    if (cacheValue.HasValue && coolDownDate - cacheValue.Value < CoolDownPeriod)
                    {
                        _logger.LogTrace(
                            "Now value: {Now}, Cached Value: {CachedValue} and CoolDownPeriod: {CoolDownPeriod}",
                            Now,
                            cacheValue.Value,
                            CoolDownPeriod);

                        _logger.LogDebug("Access Points within location with id = {Id} should be cooled down", locations[i].Id);
                        locations.RemoveAt(i);
                    }
                }
            }

            // Produces one adapter task per distinct floor and per adapter of its provider's type.
            // The dictionary maps each task to its floor reference so a failure can be traced
            // back. DataProviderId is never null here after the earlier filter.
            var tickets = locations
                .Select(location => (location.FloorReference, location.LocationImageId, location.DataProviderId ?? Guid.Empty))
                .Distinct()
                .Select(location => (reference: location.FloorReference, imageId: location.LocationImageId, provider: providers[location.Item3], adapters: adapters[providers[location.Item3].DataProviderType]))
                .SelectMany(arg => arg.adapters.Select(adapter => (task: adapter.GetAccessPoints(arg.provider, arg.reference, arg.imageId, token), arg.reference)))
                .ToDictionary(item => item.task, item => item.reference);

            var result = new List<AccessPoint>();

            // Drains tasks in completion order; Remove also returns the floor reference of the
            // finished task.
            while (tickets.Count > 0)
            {
                var completed = await Task.WhenAny(tickets.Keys);
                tickets.Remove(completed, out var completedReference);

                // A failing adapter is logged and skipped; the other adapters' access points are
                // still returned, and its location gets no cool-down entry.
                try
                {
                    result.AddRange(await completed);
                }
                catch (Exception e)
                {
                    _logger.LogWarning(e, "Failed to obtain Access Point info");
                    // Removes every location with that floor reference, even if another adapter
                    // for the same floor succeeded and its access points stay in the result.
                    locations.RemoveAll(location => Equals(location.FloorReference, completedReference));
                }
            }

            AddAuditDetails(result, userId);
            _logger.LogDebug("{Count} Access Points to be updated", result.Count);

            return (result, locations);
        }

        /// <summary>
        /// Stamps every access point, its placement model and its BSSID entries with one timestamp
        /// read once, so all records of a batch share the same time.
        /// </summary>
        private static void AddAuditDetails(IList<AccessPoint> accessPoints, Guid? userId)
        {
            var datetime = DateTime.UtcNow;
            // A missing user is recorded as Guid.Empty.
            userId = userId is null ? Guid.Empty : userId;
            foreach (var accessPoint in accessPoints)
            {
                accessPoint.CreatedBy = userId;
                accessPoint.CreatedDate = datetime;
                accessPoint.ModifiedBy = accessPoint.CreatedBy;

                // The placement model is optional and only stamped when present.
                if(accessPoint.AccessPointPlacementModel != null)
                {
                    accessPoint.AccessPointPlacementModel.CreatedBy = userId;
                    accessPoint.AccessPointPlacementModel.ModifiedBy = accessPoint.AccessPointPlacementModel.CreatedBy;
                    accessPoint.AccessPointPlacementModel.CreatedDate = datetime;
                }

                foreach (var ap in accessPoint.BssIds)
                {
                    ap.CreatedBy = userId;
                    ap.CreatedDate = datetime;
                    ap.ModifiedBy = ap.CreatedBy;
                }
            }
        }
    }
}
