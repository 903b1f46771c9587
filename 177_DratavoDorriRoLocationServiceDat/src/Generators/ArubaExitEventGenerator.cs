/*
 * Supplies the base exit-event generator with the devices that the Aruba client currently reports,
 * as a map from each floor id to the set of MAC addresses seen on that floor, compared without
 * regard to case. This class adds only the Aruba data-provider type and the per-floor client
 * queries.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Generators;

internal class ArubaExitEventGenerator : BaseExitEventGenerator
{
    private readonly IArubaClientFactory _arubaClientFactory;

    public ArubaExitEventGenerator(
        IEventPublisher<DeviceProcessedEvent> eventPublisher,
        IDevicePositionCache devicePositionCache,
        IDataProviderRepository dataProviderRepository,
        ILocationRepository locationRepository,
        TimeProvider timeProvider,
        IArubaClientFactory arubaClientFactory,
        ILogger<ArubaExitEventGenerator> logger) : base(eventPublisher,
                                                        devicePositionCache,
                                                        dataProviderRepository,
                                                        locationRepository,
                                                        timeProvider,
                                                        logger)
    {
        _arubaClientFactory = arubaClientFactory;
    }

    protected override DataProviderType ExitEventDataProviderType => DataProviderType.Aruba;

    protected override async Task<Dictionary<Guid, HashSet<string>>> GetActiveMacAddresses(
        DataProvider dataProvider,
        IList<Framework.Contracts.Locations.Floor> floors,
        DateTime cutOffTime,
        CancellationToken cancellationToken)
    {
        Dictionary<Guid, HashSet<string>> result = new();
        // One client is created per call and reused for every floor queried.
        var client = await _arubaClientFactory.CreateClient(dataProvider, cancellationToken);

        // Floors sharing the same incoming and outgoing reference pair are queried once, and only
        // the first such floor gets an entry. Example: if floors F1 and F2 both reference (7, 9),
        // there is one GetClients call and a key for F1 only.
        foreach (var floor in floors.DistinctBy(item =>
                                                    (item.FloorReference.IncomingId, item.FloorReference.OutgoingId)))
        {
            var clients = await client.GetClients(floor.FloorReference, dataProvider, cancellationToken);

            // Assigning by index overwrites an entry rather than throwing. Case-insensitive
            // comparison merges MAC addresses that differ only in letter case.
            result[floor.Id] =
                clients.Select(device => device.DeviceMac).ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        return result;
    }
}
