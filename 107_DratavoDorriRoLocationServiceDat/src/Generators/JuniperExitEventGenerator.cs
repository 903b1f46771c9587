/*
 * Supplies the Juniper part of exit detection: for a data provider and its floors, it asks the
 * Juniper adapter for the clients on each floor and returns, per floor id, the MAC addresses seen
 * after a cut-off time. Everything else is inherited from BaseExitEventGenerator, which receives
 * the injected publisher, position cache, repositories, clock and logger.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Generators;

internal sealed class JuniperExitEventGenerator(IJuniperAdapter adapter,
        IEventPublisher<DeviceProcessedEvent> eventPublisher,
        IDevicePositionCache devicePositionCache,
        IDataProviderRepository dataProviderRepository, 
        ILocationRepository locationRepository,
        TimeProvider timeProvider,
        ILogger<JuniperExitEventGenerator> logger)
    : BaseExitEventGenerator(eventPublisher, devicePositionCache, dataProviderRepository, locationRepository, timeProvider, logger)
{
    protected override DataProviderType ExitEventDataProviderType => DataProviderType.Juniper;

    protected override async Task<Dictionary<Guid, HashSet<string>>> GetActiveMacAddresses(DataProvider dataProvider,
        IList<Floor> floors, DateTime cutOffTime, CancellationToken cancellationToken)
    {
        var result = new Dictionary<Guid, HashSet<string>>();
        // Floors are grouped by the pair of incoming and outgoing reference ids, so floors A and B
        // sharing one pair cause a single adapter call, and only A's id gets a key in the result.
        foreach (var floor in floors.DistinctBy(item =>
                     new ValueTuple<string, string>(item.FloorReference.IncomingId, item.FloorReference.OutgoingId)))
        {
            var clients = await adapter.GetClients(floor.FloorReference, dataProvider, cancellationToken);
            // The comparison is strict, so a client last seen exactly at the cut-off is left out.
            // The set ignores case, so "AA:BB" and "aa:bb" count once. Assigning by index means a
            // repeated floor id keeps the last set.
            result[floor.Id] = clients.Where(item => item.LastSeen > cutOffTime).Select(item => item.MacAddress).ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        return result;
    }
}
