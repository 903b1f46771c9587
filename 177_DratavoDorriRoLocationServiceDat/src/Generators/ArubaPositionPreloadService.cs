/*
 * Preloads device positions for one floor of an Aruba data provider: it asks the Aruba client for
 * the devices it currently sees there and publishes a DeviceArrivedEvent for each one. Coordinates
 * are converted from the unit each device reports, and the position and the event are stamped with
 * the current time from the TimeProvider. Cancellation during the client calls or publishing is
 * rethrown as an Aruba timeout exception.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Exceptions;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Generators;

internal class ArubaPositionPreloadService : BasePositionPreloadService
{
    /// <summary>
    /// Unit names are matched without regard to case after trimming; in ConvertUom any other name
    /// falls back to the enum's default value.
    /// </summary>
    private static readonly Dictionary<string, UnitOfMeasurement> KnownUnits =
        new Dictionary<string, UnitOfMeasurement>(StringComparer.OrdinalIgnoreCase)
        {
            { "feet", UnitOfMeasurement.Feet },
            { "metres", UnitOfMeasurement.Metre },
        };

    private readonly ILogger<ArubaPositionPreloadService> _logger;
    private readonly IArubaClientFactory _arubaClientFactory;
    private readonly IEventPublisher<DeviceArrivedEvent> _publisher;
    private readonly TimeProvider _timeProvider;

    public ArubaPositionPreloadService(
        IArubaClientFactory arubaClientFactory,
        IDataProviderRepository dataProviderRepository,
        ILocationRepository locationRepository,
        IEventPublisher<DeviceArrivedEvent> publisher,
        TimeProvider timeProvider,
        ILogger<ArubaPositionPreloadService> logger,
        IOptionsMonitor<PositionPreloadSettings> settings) : base(dataProviderRepository,
                                                                  locationRepository,
                                                                  logger,
                                                                  settings)
    {
        _arubaClientFactory = arubaClientFactory;
        _publisher = publisher;
        _logger = logger;
        _timeProvider = timeProvider;
    }

    protected override DataProviderType Type => DataProviderType.Aruba;

    [SuppressMessage("Roslynator", "RCS1046:Asynchronous method name should end with 'Async'.",
        Justification = "Naming convention is defined by the interface this implements")]
    protected override async ValueTask PreloadPositionsForLocation(
        DataProvider dataProvider,
        Framework.Contracts.Locations.Floor floor,
        CancellationToken cancellationToken)
    {
        try
        {
            // A new client is created for each floor preloaded.
            var arubaClient = await _arubaClientFactory.CreateClient(dataProvider, cancellationToken);
            var devices = await arubaClient.GetClients(floor.FloorReference, dataProvider, cancellationToken);

            foreach (var client in devices)
            {
                // Each device's unit is looked up separately, so devices on one floor may report
                // different units.
                var uom = ConvertUom(client.Unit);

                // X and Y are converted with the same unit; the device's error level becomes the
                // confidence factor, and the floor's internal id is attached.
                await _publisher.Publish(new DeviceArrivedEvent(new Device(client.DeviceMac,
                                                                           new TimedPoint2DF(new Point2DF(
                                                                                                 UnitConverter.Convert(client.X, uom),
                                                                                                 UnitConverter.Convert(client.Y, uom)),
                                                                                             _timeProvider.GetUtcNow()))
                                                            {
                                                                InternalFloorId = floor.Id,
                                                                ConfidenceFactor = client.ErrorLevel,
                                                                DataProviderType = DataProviderType.Aruba,
                                                            },
                                                        _timeProvider.GetUtcNow().UtcDateTime));
            }

            // Logged only after every publish has completed; a failing publish skips this line and
            // leaves earlier events already sent.
            _logger.LogDebug("Published {ClientCount} events for floor {FloorId}", devices.Count, floor.Id);
        }
        catch (Exception ex) when (ex is OperationCanceledException or TaskCanceledException)
        {
            // Both cancellation types are turned into an ArubaBusinessLogicException timeout built
            // from the caught exception.
            throw ArubaBusinessLogicException.Timeout(ex);
        }
    }

    private static UnitOfMeasurement ConvertUom(string unit)
    {
        // Example: " Metres " trims to "Metres" and maps to Metre, while "yards" is not in the
        // table and yields default(UnitOfMeasurement).
        return KnownUnits.TryGetValue(unit.Trim(), out var uom) ? uom : default;
    }
}
