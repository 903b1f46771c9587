/*
 * Preloads positions for the floors whose data provider matches the subclass's provider type, once
 * when the host starts and again in response to location events. At start, ExecuteAsync reads the
 * providers of that type, streams each provider's floors through GetLocations and runs the
 * abstract per-floor preload in parallel. Handle does the same for Create events and
 * floor-changing Update events, but only for the locations the event lists. Both paths go through
 * a private wrapper that logs and swallows per-floor failures. A settings flag, updated on every
 * options change, gates both paths.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators
{
    /// <summary>
    /// Service responsible for preloading positions.
    /// </summary>
    public abstract class BasePositionPreloadService : BackgroundService, IEventHandler<LocationEvent>
    {
        private readonly IDataProviderRepository _dataProviderRepository;
        private readonly ILocationRepository _locationRepository;
        private readonly ILogger _logger;
        /// <summary>
        /// Written by the options change callback and read by Handle and ExecuteAsync.
        /// </summary>
        private bool _isPreloadEnabled;

        /// <summary>
        /// Gets the data provider type managed by this service.
        /// </summary>
        protected abstract DataProviderType Type { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BasePositionPreloadService"/>.
        /// </summary>
        /// <param name="dataProviderRepository">The <see cref="IDataProviderRepository"/>.</param>
        /// <param name="locationRepository">The <see cref="ILocationRepository"/>.</param>
        /// <param name="logger">The <see cref="ILogger"/>.</param>
        /// <param name="settings">The <see cref="PositionPreloadSettings"/>.</param>
        protected BasePositionPreloadService(
            IDataProviderRepository dataProviderRepository,
            ILocationRepository locationRepository,
            ILogger logger,
            IOptionsMonitor<PositionPreloadSettings> settings)
        {
            ArgumentNullException.ThrowIfNull(settings);
            _dataProviderRepository = dataProviderRepository;
            _locationRepository = locationRepository;
            _logger = logger;
            // A null IsEnabled counts as enabled, so preload runs unless it is set to false.
            _isPreloadEnabled = settings.CurrentValue.IsEnabled ?? true;
            // The callback keeps the flag current for later events; ExecuteAsync reads it only
            // once at start.
            settings.OnChange(x => _isPreloadEnabled = x.IsEnabled ?? true);
        }

        /// <inheritdoc/>
        public Task Handle(LocationEvent eventToHandle, CancellationToken cancellationToken)
        {
            // The flag is checked before the null guard, so a null event while preload is disabled
            // returns without throwing.
            if (!_isPreloadEnabled)
            {
                _logger.LogDebug("Preload is not enabled and has not been handled");
                return Task.CompletedTask;
            }

            ArgumentNullException.ThrowIfNull(eventToHandle);
            _logger.LogTrace("Position preload for location event {@LocationEvent}", eventToHandle);

            // An Update with IsFloorChange false, or any other event type, falls through to the
            // debug log below.
            if (eventToHandle.Type == CrudEventType.Create ||
                (eventToHandle is { Type: CrudEventType.Update, IsFloorChange: true }))
            {
                // A null array makes this comparison false, so null and empty both end in the
                // warning.
                if (eventToHandle.DataProviderIds?.Length > 0)
                {
                    return HandleInternal(eventToHandle, cancellationToken);
                }

                _logger.LogWarning("No Data providers specified for location event {@LocationEvent}, skipping preload", eventToHandle);
                return Task.CompletedTask;
            }

            _logger.LogDebug(
                "Preload skipped for location(s) {@LocationIds}, as event type is {EventType}",
                eventToHandle.LocationIds,
                eventToHandle.Type);
            return Task.CompletedTask;
        }

        private async Task HandleInternal(LocationEvent eventToHandle, CancellationToken cancellationToken)
        {
            // Providers are fetched once for the whole event and shared by every location
            // processed below.
            var dataProviders = await _dataProviderRepository.GetByIds(eventToHandle.DataProviderIds, cancellationToken);

            if (dataProviders.Count == 0)
            {
                _logger.LogWarning(
                    "No Data providers found for location event {@LocationEvent}, skipping preload",
                    eventToHandle);
                return;
            }

            // One task runs per location id, all at once; a failure reading a location reaches the
            // caller through WhenAll, while preload failures are caught by the tuple wrapper.
            await Task.WhenAll(eventToHandle.LocationIds.Select(ProcessLocation));
            return;

            async Task ProcessLocation(Guid locationId)
            {
                var location = await _locationRepository.Get(locationId, cancellationToken);
                if (location is null)
                {
                    _logger.LogWarning("Location {LocationId} not found, skipping preload", locationId);
                    return;
                }

                // A location without a provider id is treated like one with Guid.Empty; both are
                // skipped as GPS locations.
                var dataProviderId = location.DataProviderId ?? Guid.Empty;
                if (dataProviderId == Guid.Empty)
                {
                    _logger.LogTrace("Location {LocationId} is GPS location, skipping preload", locationId);
                    return;
                }

                // The location's provider must be among those named by the event, and of this
                // service's Type, before any preload runs.
                var dataProvider = dataProviders.FirstOrDefault(d => d.Id == dataProviderId);
                if (dataProvider is null)
                {
                    _logger.LogWarning(
                        "Data provider {DataProviderId} not found, skipping preload",
                        dataProviderId);
                    return;
                }
                else if (dataProvider.DataProviderType != Type)
                {
                    _logger.LogDebug(
                        "Preload skipped for location {LocationId}, as it is for {DataProviderType}",
                        locationId,
                        dataProvider.DataProviderType);
                    return;
                }

                await PreloadPositionsForLocation((dataProvider, location), cancellationToken);
            }
        }

        /// <inheritdoc/>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // When the flag is false at start, the startup pass is skipped for good, even if the
            // setting is enabled later.
            if (!_isPreloadEnabled)
            {
                _logger.LogDebug("Preload is not enabled and its execution has been skipped");
                return;
            }

            // Failures from the provider query or the parallel loop, including cancellation of
            // stoppingToken, are logged as warnings instead of ending the background service with
            // an exception.
            try
            {
                var dataProviders = await _dataProviderRepository.GetByProviderType(Type, stoppingToken);
                if (dataProviders.Count is 0)
                {
                    _logger.LogDebug("No data providers found, position preload skipped.");
                    return;
                }

                // The method group binds to the private tuple overload, which matches the body
                // delegate ForEachAsync expects. With default options, the number of floors
                // preloaded at once is capped at the processor count.
                await Parallel.ForEachAsync(GetLocations(dataProviders, stoppingToken), stoppingToken, PreloadPositionsForLocation);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error while preloading positions for data provider.");
            }
        }

        /// <summary>
        /// Preload positions for specified data provider and location.
        /// </summary>
        /// <param name="dataProvider">The <see cref="DataProvider"/>.</param>
        /// <param name="floor">The <see cref="Floor"/>.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>A <see cref="ValueTask"/>.</returns>
        protected abstract ValueTask PreloadPositionsForLocation(
            DataProvider dataProvider,
            Floor floor,
            CancellationToken cancellationToken);

        /// <summary>
        /// Catching here means one failing floor stops neither the parallel loop nor the other
        /// floors of the same event.
        /// </summary>
        private async ValueTask PreloadPositionsForLocation(
            (DataProvider, Floor) data,
            CancellationToken cancellationToken)
        {
            var (dataProvider, floor) = data;
            try
            {
                await PreloadPositionsForLocation(dataProvider, floor, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error while retrieving clients for floor {FloorId}", floor.Id);
            }
        }

        /// <summary>
        /// Lazy async stream: a provider's floors are read only when the consumer asks for more
        /// pairs, so loading and preloading overlap.
        /// </summary>
        private async IAsyncEnumerable<(DataProvider, Floor)> GetLocations(
            IEnumerable<DataProvider> dataProviders,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            foreach (var dataProvider in dataProviders)
            {
                // Cancellation is checked between providers; the token also goes to the repository
                // read.
                if (cancellationToken.IsCancellationRequested) yield break;

                IList<Floor> locations;
                try
                {
                    locations = await _locationRepository.GetByDataProviderId(dataProvider.Id, cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error while reading locations for data provider {Id}", dataProvider.Id);
                    // A failed read yields no floors for that provider, and the loop moves on to
                    // the next provider.
                    locations = [];
                }

                foreach (var floor in locations)
                {
                    yield return (dataProvider, floor);
                }
            }
        }
    }
}
