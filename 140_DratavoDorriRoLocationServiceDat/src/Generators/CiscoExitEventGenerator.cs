/*
 * Reports, for each Cisco floor, the device MACs that have been located recently, for the base
 * exit generator to compare against. For each floor with an external id, it streams that floor's
 * clients from the Cisco adapter. It keeps only clients last located after the cutoff and collects
 * their device ids into a set keyed by the internal floor id.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Generators;

public class CiscoExitEventGenerator(
    IEventPublisher<DeviceProcessedEvent> eventPublisher,
    IDevicePositionCache devicePositionCache,
    IDataProviderRepository dataProviderRepository,
    ILocationRepository locationRepository,
    TimeProvider timeProvider,
    ILogger<CiscoExitEventGenerator> logger,
    ICiscoAdapter adapter)
    : BaseExitEventGenerator(eventPublisher, devicePositionCache, dataProviderRepository, locationRepository, timeProvider, logger)
{
    protected override Framework.Contracts.DataProviders.DataProviderType ExitEventDataProviderType => DataProviderType.CiscoSpaces;

    protected override async Task<Dictionary<Guid, HashSet<string>>> GetActiveMacAddresses(
        DataProvider dataProvider,
        IList<Framework.Contracts.Locations.Floor> floors,
        DateTime cutOffTime,
        CancellationToken cancellationToken)
    {
        Dictionary<Guid, HashSet<string>> result = [];

        // Floors whose IncomingId is null, empty, or whitespace get no entry at all in the result.
        foreach (var floor in floors.Where(f => !string.IsNullOrWhiteSpace(f.FloorReference.IncomingId)))
        {
            // Case-insensitive comparison means MACs that differ only in letter case count once.
            var macAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            await foreach (var client in adapter
                .GetClientsByExternalId(dataProvider, floor.FloorReference.IncomingId!, cancellationToken)
                .Where(c => c.LastLocatedAt > cutOffTime)
                .WithCancellation(cancellationToken))
            {
                macAddresses.Add(client.DeviceId);
            }

            // A floor with no recent clients still gets an empty set, which differs from having no
            // entry.
            result[floor.Id] = macAddresses;
        }

        return result;
    }
}
