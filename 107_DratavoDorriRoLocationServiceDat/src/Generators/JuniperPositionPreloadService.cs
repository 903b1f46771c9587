/*
 * Seeds positions for one floor by fetching the clients Juniper currently reports and publishing a
 * DeviceArrivedEvent for each, marked as generated. It is the Juniper override that
 * BasePositionPreloadService calls with a data provider and a floor; Type tells the base class
 * which provider type this service handles.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Generators;

internal class JuniperPositionPreloadService(
    IJuniperAdapter juniperAdapter,
    IDataProviderRepository dataProviderRepository,
    ILocationRepository locationRepository,
    IEventPublisher<DeviceArrivedEvent> publisher,
    TimeProvider timeProvider,
    ILogger<JuniperPositionPreloadService> logger,
    IOptionsMonitor<PositionPreloadSettings> settings)
    : BasePositionPreloadService(dataProviderRepository, locationRepository, logger, settings)
{
    protected override DataProviderType Type => DataProviderType.Juniper;

    protected override async ValueTask PreloadPositionsForLocation(
        DataProvider dataProvider,
        Floor floor,
        CancellationToken cancellationToken)
    {
        // An empty client list publishes nothing and still logs a count of zero.
        var clients = await juniperAdapter.GetClients(floor.FloorReference, dataProvider, cancellationToken);

        foreach (var client in clients)
        {
            // Events are awaited one at a time in the adapter's order. The device point keeps the
            // client's own LastSeen, while the event time is the current UTC time from
            // TimeProvider, so the two can differ. The transition is always Deteriorated.
            await publisher.Publish(new DeviceArrivedEvent(
                new Device(
                    client.MacAddress,
                    new TimedPoint2DF(new Point2DF(client.X, client.Y), client.LastSeen))
                {
                    InternalFloorId = floor.Id,
                    Rssi = client.Rssi,
                    ConfidenceFactor = client.ConfidenceFactor,
                    DataProviderType = DataProviderType.Juniper
                },
                timeProvider.GetUtcNow().UtcDateTime,
                DeviceTransitionType.Deteriorated)
            {
                // Marks the event as produced by preloading rather than by a live position report.
                IsGenerated = true
            });
        }
        
        logger.LogDebug("Published {ClientCount} events for floor {FloorId}", clients.Count, floor.Id);
    }
}
