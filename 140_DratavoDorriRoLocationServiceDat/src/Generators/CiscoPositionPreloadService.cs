/*
 * Preloads current Cisco client positions into the event pipeline for one floor. It streams
 * clients by the floor's external id, maps each usable client to a generated DeviceArrivedEvent,
 * stamps it with the internal floor id, and publishes it. It then logs how many were published.
 * Clients without coordinates or a device id are skipped.
 */
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Controllers;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Generators;


internal class CiscoPositionPreloadService(
    ILogger<CiscoPositionPreloadService> logger,
    IDataProviderRepository dataProviderRepository,
    ICiscoAdapter ciscoAdapter,
    IEventPublisher<DeviceArrivedEvent> deviceArrivedEventPublisher, 
    ILocationRepository locationRepository,
    IOptionsMonitor<PositionPreloadSettings> settings         
    ) : BasePositionPreloadService(dataProviderRepository, locationRepository, logger, settings)
{
    private readonly ILogger<CiscoPositionPreloadService> _logger = logger;

    protected override DataProviderType Type => DataProviderType.CiscoSpaces;

    protected override async ValueTask PreloadPositionsForLocation(
        DataProvider dataProvider,
        Framework.Contracts.Locations.Floor floor,
        CancellationToken cancellationToken)
    {
        // For a string, default is null, so only a null IncomingId stops the load here.
        if (floor.FloorReference.IncomingId == default)
        {
            _logger.LogDebug("Floor has null incomingId, hence positions for floor were not loaded");
            return;
        }

        var clientCounter = 0;
        await foreach (var deviceData in ciscoAdapter.GetClientsByExternalId(dataProvider, floor.FloorReference.IncomingId, cancellationToken))
        {
            // ProcessCiscoData returns 1 per published event and 0 per skipped client, so the
            // counter counts only published events.
            clientCounter += await ProcessCiscoData(floor.Id, deviceData);
        }

        _logger.LogDebug("{Clients} clients received from Cisco Data Provider", clientCounter);
    }
    private async Task<int> ProcessCiscoData(Guid locationId, Client client)
    {
       
        var deviceArrivedEvent = MapToEvent(client);
        // A null event means the client lacked coordinates or a device id.
        if (deviceArrivedEvent == default)
        {
            return 0;
        }

        // MapToEvent does not know the floor, so the internal floor id is set here before
        // publishing.
        deviceArrivedEvent.Device.InternalFloorId = locationId;
        await deviceArrivedEventPublisher.Publish(deviceArrivedEvent);

        return 1;
    }

    private static DeviceArrivedEvent? MapToEvent(Client client)
    {
        // A client needs a non-empty coordinate list and a device id to produce an event.
        if (client.Coordinates.IsNullOrEmpty() || string.IsNullOrEmpty(client.DeviceId))
        {
            return default;
        }

        return new DeviceArrivedEvent(
            new Device(
                client.DeviceId,
                ToCoordinate(ToInternalUom(client.Coordinates!), client.LastLocatedAt),
                ToGeoCoordinate(client.GeoCoordinates),
                true)
            {
                ConfidenceFactor = CiscoSpacesConfidenceFactorConverter.Convert(client.ConfidenceFactor),
                ApMacAddress = client.MaxDetectedRssi?.ApMacAddress,
                Rssi = client.MaxDetectedRssi?.Rssi,
                DataProviderType = DataProviderType.CiscoSpaces
            },
            DateTime.UtcNow,
            DeviceTransitionType.Generated) { IsGenerated = true };
    }

    private static TimedPoint2DF ToCoordinate(
        IList<float>? coordinate,
        DateTime time)
    {
        // Only the first two values are used as X and Y; a null list yields Point2DF.None.
        return new TimedPoint2DF(
            coordinate == null
                ? Point2DF.None
                : new(coordinate[0], coordinate[1]),
            time);
    }

    private static GpsCoordinate ToGeoCoordinate(List<double>? geoCoordinates)
    {
        // Exactly two values are required; any other count gives GpsCoordinate.None.
        return geoCoordinates != null && geoCoordinates.Count == 2
            ? new GpsCoordinate(geoCoordinates[0], geoCoordinates[1])
            : GpsCoordinate.None;
    }

    private static List<float> ToInternalUom(List<float> position)
    {
        return position.Select(p => p.Convert(
            Framework.Contracts.Locations.UnitOfMeasurement.Meters)
        ).ToList();
    }
}
