/*
 * Turns raw Aruba location reports into device-arrival events. Both public overloads parse the
 * outer response and pass it to one private pipeline. That pipeline checks the response's
 * timestamp and subject, then parses the embedded location record and checks its required fields.
 * It then resolves the floor string to an internal location id for the given data provider, and
 * only after that builds and publishes a Device. Each rejection bumps a telemetry counter and logs
 * at debug level; parse errors are not caught here and reach the caller.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

internal class ArubaMessageConverter : IArubaMessageConverter
{
    private readonly IEventPublisher<DeviceArrivedEvent> _eventPublisher;
    private readonly IValidFloorEventFilter _floorFilter;
    private readonly IEventTimeValidator _timeValidator;
    private readonly IDataAdapterTelemetry _telemetry;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<ArubaMessageConverter> _logger;

    public ArubaMessageConverter(IEventPublisher<DeviceArrivedEvent> eventPublisher,
                                 IValidFloorEventFilter floorFilter,
                                 IEventTimeValidator timeValidator,
                                 IDataAdapterTelemetry telemetry,
                                 TimeProvider timeProvider,
                                 ILogger<ArubaMessageConverter> logger)
    {
        _eventPublisher = eventPublisher;
        _floorFilter = floorFilter;
        _timeValidator = timeValidator;
        _telemetry = telemetry;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    public Task ParseAndPublish(ArraySegment<byte> message, Guid dataProviderId, CancellationToken token)
    {
        var response = ArubaResponse.Parser.ParseFrom(message);
        return ParseAndPublish(response, dataProviderId, token);
    }

    public Task ParseAndPublish(Stream data, Guid dataProviderId, CancellationToken token)
    {
        var response = ArubaResponse.Parser.ParseFrom(data);
        return ParseAndPublish(response, dataProviderId, token);
    }

    private async Task ParseAndPublish(ArubaResponse response, Guid dataProviderId, CancellationToken token)
    {
        // Validate has already incremented the matching telemetry counter, so no further count is
        // made on this path.
        if (!Validate(response))
        {
            _logger.LogDebug("Aruba response didn't pass validation and will be discarded");
            return;
        }

        // Data is known to be non-empty here, because Validate(ArubaResponse) rejected empty
        // payloads.
        var location = stream_location.Parser.ParseFrom(response.Data);
        if (!Validate(location))
        {
            _logger.LogDebug("Aruba position update didn't pass validation and will be discarded");
            _telemetry.IncrementInvalidEventCounter();
            return;
        }

        // Floors that cannot be resolved for this data provider are dropped rather than published
        // without a location.
        var locationId = await _floorFilter.GetFloorInternalId(location.FloorIdString, dataProviderId, token);
        if (!locationId.HasValue)
        {
            _logger.LogDebug("No location found for '{FloorId}' floor.", location.FloorIdString);
            _telemetry.IncrementInvalidFloorCounter();
            return;
        }

        // Both the coordinates and the error level are read in this unit; any unrecognized unit
        // falls back to pixels.
        var uom = ConvertUom(location.Unit);
        // MAC bytes become uppercase hex with no separators before validation, and the position
        // time is the report's own timestamp cut down to milliseconds.
        var device = new Device(new CoreDevice(new TimedPoint2DF(UnitConverter.Convert(location.StaLocationX, uom),
                                                                 UnitConverter.Convert(location.StaLocationY, uom),
                                                                 ConvertToMilliseconds(response.Timestamp)),
                                               locationId.Value,
                                               MacAddressValidator.GetValidOrDefault(
                                                   Convert.ToHexString(location.StaEthMac.Addr.Span)),
                                               isVisible: false,
                                               ConvertGps(location),
                                               isCoordinateSystemLeftOriented: true))
        {
            ConfidenceFactor = ArubaConfidenceFactorConverter.ConfidenceFactor(location.ErrorLevel, uom),
            IsConnected = location.Associated,
            DataProviderType = DataProviderType.Aruba
        };
        _logger.LogTrace("Aruba position update arrived: {@Device}", device);
        // The event time is the current UTC time from the TimeProvider, which is when the report
        // was processed rather than when the position was measured.
        await _eventPublisher.Publish(
            new DeviceArrivedEvent(device, _timeProvider.GetUtcNow().UtcDateTime, DeviceTransitionType.NewPosition));
        // If Publish throws, this line is skipped, so only events that were actually published are
        // counted as successful.
        _telemetry.IncrementSuccessfulEventsCounter();
    }

    private bool Validate(ArubaResponse response)
    {
        // The timestamp check runs first, so a stale response is counted only as an invalid
        // arrival time and never also as an invalid event; integer division truncates, e.g.
        // 5_999_999 ns becomes 5 ms.
        if (!_timeValidator.Validate(DateTimeOffset.FromUnixTimeMilliseconds(ConvertToMilliseconds(response.Timestamp))))
        {
            _telemetry.IncrementInvalidArrivedTimeCounter();
            return false;
        }

        if (response.Subject != "location" || response.Data.Length == 0)
        {
            _telemetry.IncrementInvalidEventCounter();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Timestamp is passed as nanoseconds but we need milliseconds
    /// </summary>
    private static long ConvertToMilliseconds(long nanosecondTimestamp) => nanosecondTimestamp / 1_000_000;

    /// <summary>
    /// The null-conditional on StaEthMac makes a missing MAC message fail validation instead of
    /// throwing, while latitude, longitude and association stay optional.
    /// </summary>
    private static bool Validate(stream_location location)
        => location != null && location.HasStaLocationX && location.HasStaLocationY && location.HasFloorIdString &&
           location.StaEthMac?.HasAddr == true;

    private static UnitOfMeasurement ConvertUom(measurement_unit unit) => unit switch
    {
        measurement_unit.Meters => UnitOfMeasurement.Meters,
        measurement_unit.Feet => UnitOfMeasurement.Feet,
        _ => UnitOfMeasurement.Pixels
    };

    /// <summary>
    /// Both coordinates must be present; the property pattern also yields null when the message
    /// itself is null.
    /// </summary>
    private static GpsCoordinate? ConvertGps(stream_location message) => message is { HasLatitude: true, HasLongitude: true }
        ? new GpsCoordinate(message.Latitude, message.Longitude)
        : null;
}
