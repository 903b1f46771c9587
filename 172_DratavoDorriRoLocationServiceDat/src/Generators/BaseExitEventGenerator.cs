/*
 * Finds devices whose cached positions have gone stale and that no external data provider still
 * reports as active. It removes them from the position cache and publishes a generated "Outside"
 * event for each. GenerateAllExitEvents allows one run at a time, streams candidates from
 * GetExpiredDevices and awaits each exit event in turn. GetExpiredDevices loads the providers of
 * the subclass's chosen type and their floors. It then asks the subclass for active MAC addresses
 * per floor and filters the visible cached devices through NeedsExitEvent.
 * GenerateLocationExitEvents skips all of these checks.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators
{
    public abstract class BaseExitEventGenerator : IExitEventGenerator
    {
        /// <summary>
        /// Count of one with a maximum of one, so only a single GenerateAllExitEvents run can hold
        /// it. Overlapping calls return instead of queuing.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        protected BaseExitEventGenerator(
            IEventPublisher<DeviceProcessedEvent> eventPublisher,
            IDevicePositionCache devicePositionCache,
            IDataProviderRepository dataProviderRepository,
            ILocationRepository locationRepository,
            TimeProvider timeProvider,
            ILogger logger)
        {
            DataProviderRepository = dataProviderRepository;
            Logger = logger;
            LocationRepository = locationRepository;
            TimeProvider = timeProvider;
            DevicePositionCache = devicePositionCache;
            EventPublisher = eventPublisher;
        }

        protected abstract DataProviderType ExitEventDataProviderType { get; }

        protected IEventPublisher<DeviceProcessedEvent> EventPublisher { get; }

        protected IDevicePositionCache DevicePositionCache { get; }

        protected IDataProviderRepository DataProviderRepository { get; }

        protected ILocationRepository LocationRepository { get; }

        protected TimeProvider TimeProvider { get; }

        protected ILogger Logger { get; }

        /// <summary>
        /// Generates exit events for all devices that were invalidated in the local cache
        /// and that were not considered active in any of their DataProviders.<br/>
        /// This only applies to the DataProvider type <see cref="ExitEventDataProviderType"/>.<br/>
        /// </summary>
        /// <param name="positionInvalidationTimeoutSeconds">
        /// Devices last position calculated before the invalidation timestamp will be considered expired.
        /// </param>
        /// <param name="cancellationToken">Cancellation Token</param>
        public async Task GenerateAllExitEvents(int positionInvalidationTimeoutSeconds, CancellationToken cancellationToken)
        {
            // A zero timeout means this never blocks: it returns false at once if another run
            // holds the permit. An already cancelled token makes Wait throw rather than return
            // false.
            if (!_semaphore.Wait(0, cancellationToken))
            {
                Logger.LogDebug("Skipping exit event generation as process is already running.");
                return;
            }

            try
            {
                // Each device's exit event is awaited before the stream is asked for the next
                // device. Cache removals therefore happen while GetExpiredDevices is still
                // enumerating.
                await foreach (CoreDevice expiredDevice in GetExpiredDevices(positionInvalidationTimeoutSeconds, cancellationToken))
                {
                    await GenerateExitEvent(expiredDevice);
                }
            }
            finally
            {
                // Released in finally so that an exception or cancellation part-way through the
                // stream does not lock out every later run.
                _semaphore.Release();
            }
        }

        public async Task GenerateLocationExitEvents(Guid[] locationIds, CancellationToken cancellationToken)
        {
            // No expiry or provider check is made here, so every visible cached device on these
            // locations gets an exit event. ToArray starts all GenerateExitEvent calls before
            // awaiting, so they run concurrently, and this path does not take the semaphore.
            Task[] targetTasks = DevicePositionCache.GetVisibleDevices(true, locationIds)
                .Select(GenerateExitEvent)
                .ToArray();
            await Task.WhenAll(targetTasks);
        }

        protected virtual async IAsyncEnumerable<CoreDevice> GetExpiredDevices(int positionInvalidationTimeoutSeconds,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // The provider type comes from the subclass, so each generator only handles its own
            // kind of provider.
            var dataProviders = await DataProviderRepository.GetByProviderType(ExitEventDataProviderType, cancellationToken);
            if (dataProviders.Count is 0)
            {
                Logger.LogDebug("No Data Providers found for {DataProviderType}. Skipping exit event generation.",
                    ExitEventDataProviderType);
                yield break;
            }

            // Subtracts the timeout from now, e.g. 12:00:00 with 300 seconds gives 11:55:00. A
            // position at 11:54:59 counts as expired, while one at exactly 11:55:00 does not,
            // because NeedsExitEvent uses >=.
            var cutOff = TimeProvider.GetUtcNow().UtcDateTime.AddSeconds(positionInvalidationTimeoutSeconds * -1);

            foreach (var dataProvider in dataProviders)
            {
                IList<Floor> floors;
                try
                {
                    // A failure for one provider is logged and the loop moves on to the next, so
                    // one bad provider does not end the whole stream.
                    floors = await LocationRepository.GetByDataProviderId(dataProvider.Id, cancellationToken);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Unable to get locations for data provider {DataProviderId}.", dataProvider.Id);
                    continue;
                }

                if (!floors.Any())
                {
                    Logger.LogDebug("No locations found for DataProvider {DataProviderId}. Skipping exit event generation.",
                        dataProvider.Id);
                    continue;
                }

                // If the subclass lookup throws, this is an empty dictionary. No device is then
                // seen as provider-active, and every stale device on these floors gets an exit
                // event.
                var activeMacAddresses = await TryGetActiveMacAddresses(dataProvider, floors, cutOff, cancellationToken);
                var locationIds = floors.Select(floor => floor.Id).ToArray();

                // Tracks whether at least one device passed the filter, only to decide whether to
                // write the debug message below.
                var deviceHasBeenYielded = false;
                foreach (CoreDevice cacheDevice in DevicePositionCache.GetVisibleDevices(true, locationIds)
                             .Where(d => NeedsExitEvent(d, cutOff, activeMacAddresses, floors)))
                {
                    deviceHasBeenYielded = true;
                    yield return cacheDevice;
                }

                if (!deviceHasBeenYielded)
                {
                    Logger.LogDebug(
                        "No devices found for DataProvider {DataProviderId} in Locations {LocationIds}. Skipping exit event generation.",
                        dataProvider.Id, locationIds);
                }
            }
        }

        /// <summary>
        /// Get all the Active MAC Addresses from the <see cref="DataProvider"/> type <see cref="ExitEventDataProviderType"/>
        /// </summary>
        /// <remarks>
        /// If an error occurs, it logs the exception and returns an empty dictionary.<br/>
        /// Returned key in the dictionary is contract specific LocationId and this could be overwritten in the DataAdapters
        /// </remarks>
        /// <returns>a list of active MAC addresses in the location along with floor id</returns>
        private async Task<Dictionary<Guid, HashSet<string>>> TryGetActiveMacAddresses(DataProvider dataProvider,
            IList<Floor> floors, DateTime cutOffTime, CancellationToken cancellationToken)
        {
            try
            {
                return await GetActiveMacAddresses(dataProvider, floors, cutOffTime, cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Unable to get active devices for data provider {DataProviderId}.", dataProvider.Id);
                // An empty dictionary makes the MAC check in NeedsExitEvent always fail, so stale
                // devices are not protected by provider activity.
                return new Dictionary<Guid, HashSet<string>>(0);
            }
        }

        /// <summary>
        /// Subclasses return active MAC addresses keyed by the floor Id, which NeedsExitEvent
        /// matches against the device's InternalFloorId. Membership uses whatever comparer the
        /// subclass gives each set.
        /// </summary>
        protected abstract Task<Dictionary<Guid, HashSet<string>>> GetActiveMacAddresses(
            DataProvider dataProvider, IList<Floor> floors, DateTime cutOffTime, CancellationToken cancellationToken);

        /// <summary>
        /// Applies three checks in order: a recent cached position, a MAC reported active on the
        /// same floor, and a missing floor reference. Each one vetoes the exit event, and only a
        /// device passing all three returns true.
        /// </summary>
        private bool NeedsExitEvent(CoreDevice coreDevice, DateTime cutOff,
            Dictionary<Guid, HashSet<string>> activeMacAddresses, IList<Floor> floors)
        {
            if (coreDevice.Position.TimedPosition.DateTime >= cutOff)
            {
                Logger.LogTrace("Device {DeviceId} was active in local cache. Skipping exit event generation.", coreDevice.DeviceId);
                return false;
            }

            // A MAC counts only under the floor the device is cached on. The same MAC active on a
            // different floor does not stop the exit event.
            if (activeMacAddresses.TryGetValue(coreDevice.InternalFloorId, out var macAddresses) &&
                macAddresses.Contains(coreDevice.MacAddress))
            {
                Logger.LogTrace("Device {DeviceId} was active in the data provider. Skipping exit event generation.", coreDevice.DeviceId);
                return false;
            }

            // Yields null both when the device's floor is not among this provider's floors and
            // when the matched floor has no FloorReference. Either case skips the device.
            var floorReference = floors.FirstOrDefault(f => f.Id == coreDevice.InternalFloorId)?.FloorReference;
            if (floorReference is null)
            {
                Logger.LogDebug("Floor reference could not be identified for device {DeviceId}. Skipping exit event generation.", coreDevice.DeviceId);
                return false;
            }

            return true;
        }

        protected async Task GenerateExitEvent(CoreDevice coreDevice)
        {
            // The device is removed before publishing, so it leaves the cache even if Publish
            // throws afterwards.
            DevicePositionCache.RemoveDevice(coreDevice);
            Logger.LogTrace("Device {@coreDevice} is removed from position cache", coreDevice);

            // One timestamp serves as both the position time and the event time, so the two always
            // agree.
            var now = TimeProvider.GetUtcNow();
            // The exit event carries a non-visible device with no coordinates, stamped with the same
            // instant used for the event time, while the untouched copy of the cached device is
            // passed alongside it.
            var device = new Device(coreDevice)
            {
                Position = new DevicePosition
                {
                    TimedPosition = new TimedPoint2DF(Point2DF.None, now),
                    IsVisible = false,
                },
                DataProviderType = coreDevice.DataProviderType
            };

            // The floor object carries only the Id, taken from the cached device.
            var floor = new Floor { Id = coreDevice.InternalFloorId };
            // The second Device is built from the unchanged cached entry. IsGenerated marks the
            // event as produced here rather than derived from a received position.
            var exitEvent = new DeviceProcessedEvent(
                device,
                now.UtcDateTime,
                DeviceTransitionType.Outside,
                new Device(coreDevice),
                floor)
            {
                IsGenerated = true
            };

            await EventPublisher.Publish(exitEvent);
            Logger.LogTrace("Exit event {@exitEvent} published", exitEvent);
        }
    }
}
