/*
 * Receives Extreme position updates by HTTP POST and turns each valid one into a published
 * DeviceArrivedEvent; a GET returns the assembly version. Each POST goes through authorization,
 * parsing by IExtremeUpdateService, validation, unit conversion, construction of a Device, floor
 * resolution, and then publishing. GetDevicePosition sets _isCoordinateSystemLeftOriented before
 * UpdateDevice reads it to construct the Device, so the position must be computed first. A request
 * with no provider claim gets 401, every rejection after that still answers 200 OK, and telemetry
 * counts each outcome.
 */
using System.Reflection;
using System.Text.Json.Nodes;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Controllers;

/// <summary>
/// Provides API end point definitions.
/// </summary>
[ApiController]
[Route("")]
public class ExtremePositionController : ControllerBase
{
    /// <summary>
    /// Custom header of the username.
    /// </summary>
    public const string CustomLoginHeader = "username";

    /// <summary>
    /// Custom header of the password.
    /// </summary>
    public const string CustomPasswordHeader = "password";

    /// <summary>
    /// The unit passed to UnitConverter.Convert for every coordinate and floor-plan dimension of an
    /// incoming event.
    /// </summary>
    private const UnitOfMeasurement ExtremeUom = UnitOfMeasurement.Meter;

    private readonly IExtremeUpdateService _extremeUpdateService;
    private readonly IValidFloorEventFilter _filter;
    private readonly IEventPublisher<DeviceArrivedEvent> _eventPublisher;
    private readonly IEventTimeValidator _timeValidator;
    private readonly IDataAdapterTelemetry _telemetry;
    private readonly ILogger<ExtremePositionController> _logger;

    /// <summary>
    /// True when GetDevicePosition has flipped the Y axis against the floor length; it is consumed
    /// by the Device constructor in the same UpdateDevice call.
    /// </summary>
    private bool _isCoordinateSystemLeftOriented;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExtremePositionController" /> class.
    /// </summary>
    public ExtremePositionController(
        IExtremeUpdateService extremeUpdateService,
        IEventPublisher<DeviceArrivedEvent> eventPublisher,
        IValidFloorEventFilter filter,
        IEventTimeValidator timeValidator,
        IDataAdapterTelemetry telemetry,
        ILogger<ExtremePositionController> logger)
    {
        _extremeUpdateService = extremeUpdateService;
        _eventPublisher = eventPublisher;
        _filter = filter;
        _timeValidator = timeValidator;
        _telemetry = telemetry;
        _logger = logger;
    }

    /// <summary>
    /// Retrieves the current version of the API.
    /// </summary>
    /// <returns>
    /// An <see cref="IActionResult" /> containing the version of the API as the response content.
    /// </returns>
    [HttpGet]
    public IActionResult GetVersion()
    {
        Assembly myAssembly = Assembly.GetExecutingAssembly();
        // The assembly may carry no version, in which case the response body is null.
        Version? version = myAssembly.GetName().Version;
        return Ok(version);
    }

    /// <summary>
    /// Handles incoming data for Extreme update requests and processes the data based on the input.
    /// </summary>
    /// <param name="data">The data sent by the client. It must not be null.</param>
    /// <returns>An <see cref="IActionResult" /> indicating the result of the operation.</returns>
    [HttpPost]
    [DataProviderAuthorize(DataProviderType.Extreme, CustomLoginHeader, CustomPasswordHeader)]
    public async Task<IActionResult> ExtremeUpdate(JsonObject data)
    {
        // The guard avoids serializing the whole payload unless trace logging is enabled.
        if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace("ExtremeUpdate Data: {Data}", data.ToJsonString());
        }

        var dataProviderId = HttpContext.GetDataProviderIdFromClaim();

        // This is the only path that returns 401; later rejections return Ok so the sender does
        // not treat them as failures.
        if (dataProviderId == Guid.Empty)
        {
            _logger.LogDebug("No authorization claims are found, all events are discarded");
            _telemetry.IncrementInvalidAuthorizationCounter();
            return Unauthorized();
        }

        BaseExtremeEvent? eventData = _extremeUpdateService.ParseData(data);

        // ParseData yields null for payloads it cannot map to an event, and these are counted as
        // invalid events.
        if (eventData == null)
        {
            _logger.LogDebug("Device event is rejected (null data)");
            _telemetry.IncrementInvalidEventCounter();
            return Ok();
        }

        // InputValidation increments its own telemetry counters, so none is incremented here.
        if (!InputValidation(eventData))
        {
            _logger.LogDebug("Device event is rejected (invalid data)");
            return Ok();
        }

        // Conversion runs after validation and before UpdateDevice, so the Y flip in
        // GetDevicePosition uses converted coordinates and floor length.
        ToInternalUom(eventData);

        DeviceArrivedEvent deviceArrivedEvent = UpdateDevice(eventData);

        // When FloorName is blank, validation guarantees that FloorId is set, so this id only
        // matters in the lookup below, which happens when FloorId is null.
        var incomingId = ExtremeIdMapper.BuildIncomingId(eventData.SiteName, eventData.FloorName!);

        // An explicit FloorId bypasses the filter; otherwise the filter maps the site and floor to
        // this provider's internal floor, and null means the floor is not allowed.
        var internalFloorId = eventData.FloorId ?? await _filter.GetFloorInternalId(incomingId, dataProviderId).ConfigureAwait(false);

        if (internalFloorId == null)
        {
            _logger.LogDebug("Event for {MacAddress} is rejected (unauthorized floor for given provider)", deviceArrivedEvent.Device.MacAddress);

            _telemetry.IncrementInvalidFloorCounter();
            return Ok();
        }

        deviceArrivedEvent.Device.InternalFloorId = internalFloorId.Value;

        // The event is published only after its internal floor is known.
        await _eventPublisher.Publish(deviceArrivedEvent).ConfigureAwait(false);

        if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace("Extreme Device Arrived Event Data: {@DeviceArrivedEvent}", deviceArrivedEvent);
        }
        else
        {
            _logger.LogDebug("Extreme Device Arrived Event processed");
        }

        _telemetry.IncrementSuccessfulEventsCounter();
        return Ok();
    }

    /// <summary>
    /// Builds the Device from the event. Rssi starts at 0, and the transition type stays at its
    /// default unless the event is an entered or exit event.
    /// </summary>
    private DeviceArrivedEvent UpdateDevice(BaseExtremeEvent extremeEvent)
    {
        TimedPoint2DF devicePosition = GetDevicePosition(extremeEvent);

        var device = new Device(extremeEvent.ClientMac, devicePosition, null, _isCoordinateSystemLeftOriented);
        DeviceTransitionType deviceTransitionType = default;

        device.ApMacAddress = extremeEvent.SensorMac;
        device.DataProviderType = DataProviderType.Extreme;
        SetMaxRssi(device, 0);

        switch (extremeEvent)
        {
            case BssLocationEvent bssLocation:
                // Confidence is a fraction turned into a percentage: 0.874 gives 87, and 1.3 gives
                // 130, which is clamped to 100.
                device.ConfidenceFactor = Math.Clamp((int)Math.Round(bssLocation.Confidence * 100), 0, 100);
                break;
            case DeviceEnteredEvent enteredEvent:
                deviceTransitionType = DeviceTransitionType.Arrived;
                // Because Rssi is still 0, this reading always replaces it, even when negative.
                SetMaxRssi(device, enteredEvent.RssiValue);
                break;
            case DeviceExitEvent:
                deviceTransitionType = DeviceTransitionType.Leaving;
                break;
            // The pattern requires Obs; a LocationEvent without observations matches no case, so
            // confidence stays unset and Rssi stays 0.
            case LocationEvent { Obs: not null } locationEvent:
                device.ConfidenceFactor = Math.Clamp((int)Math.Round(locationEvent.Confidence * 100), 0, 100);
                foreach (Mac mac in locationEvent.Obs)
                {
                    SetMaxRssi(device, mac.Rssi);
                }

                break;
        }

        // Timestamp is read as milliseconds since the Unix epoch, so 90000 gives epoch plus 1.5
        // minutes. The position time comes from EventTime instead.
        return new DeviceArrivedEvent(device, DateTime.UnixEpoch.AddMilliseconds(extremeEvent.Timestamp), deviceTransitionType);
    }

    private TimedPoint2DF GetDevicePosition(BaseExtremeEvent extremeEvent)
    {
        float? x = extremeEvent.X;
        float? y = extremeEvent.Y;
        // The flag is reset on every call, so it is true only when this event's Y was flipped.
        _isCoordinateSystemLeftOriented = false;
        if (extremeEvent?.Y != null && extremeEvent.FloorPlanDetails.Length > 0)
        {
            // Y is mirrored against the floor length: with length 40 and y 12, the result is 28.
            y = extremeEvent.FloorPlanDetails.Length - y;
            _isCoordinateSystemLeftOriented = !_isCoordinateSystemLeftOriented;
        }

        // Events missing a coordinate, which validation allows for types other than location
        // events, get Point2DF.None.
        if (x == null || y == null)
        {
            return GetDevicePosition(Point2DF.None, extremeEvent);
        }

        var extremePoint = new Point2DF(x.Value, y.Value);
        return GetDevicePosition(extremePoint, extremeEvent);
    }

    private static TimedPoint2DF GetDevicePosition(Point2DF point, BaseExtremeEvent extremeEvent)
    {
        return new TimedPoint2DF(point, extremeEvent.EventTime);
    }

    /// <summary>
    /// Keeps the largest reading, but a current value of exactly 0 is always overwritten. Starting
    /// from 0, the readings -70, -60 and -80 end at -60.
    /// </summary>
    private static void SetMaxRssi(Device device, float rssi)
    {
        if (device.Rssi == null)
        {
            device.Rssi = rssi;
        }
        else if (device.Rssi <= rssi || (device?.Rssi == 0))
        {
            device!.Rssi = rssi;
        }
    }

    private static void ToInternalUom(BaseExtremeEvent extremeEvent)
    {
        // Events without both coordinates are left entirely unconverted, floor plan included.
        if (extremeEvent == null || !extremeEvent.X.HasValue || !extremeEvent.Y.HasValue)
        {
            return;
        }

        var fpd = new FloorPlanDetails
        {
            Elevation = UnitConverter.Convert(extremeEvent.FloorPlanDetails.Elevation, ExtremeUom),
            Width = UnitConverter.Convert(extremeEvent.FloorPlanDetails.Width, ExtremeUom),
            Length = UnitConverter.Convert(extremeEvent.FloorPlanDetails.Length, ExtremeUom),
            Scale = extremeEvent.FloorPlanDetails.Scale / UnitConverter.Convert(1f, ExtremeUom),
        };

        extremeEvent.X = UnitConverter.Convert(extremeEvent.X.Value, ExtremeUom);
        extremeEvent.Y = UnitConverter.Convert(extremeEvent.Y.Value, ExtremeUom);
        extremeEvent.FloorPlanDetails = fpd;
    }

    /// <summary>
    /// Checks run in order and stop at the first failure. Each failure increments exactly one
    /// counter, with time failures counted apart from other invalid data.
    /// </summary>
    private bool InputValidation(BaseExtremeEvent extremeEvent)
    {
        // Check if the required string properties are not null, empty, or consist only of white space
        if (string.IsNullOrWhiteSpace(extremeEvent.EventType) ||
            string.IsNullOrWhiteSpace(extremeEvent.SiteName) ||
            (string.IsNullOrWhiteSpace(extremeEvent.FloorName) && !extremeEvent.FloorId.HasValue))
        {
            _telemetry.IncrementInvalidEventCounter();
            return false;
        }

        // A confidence of exactly 0 is treated as missing, just like absent coordinates.
        if (extremeEvent is BssLocationEvent { Confidence: 0f } or BssLocationEvent { X: null } or BssLocationEvent { Y: null })
        {
            _telemetry.IncrementInvalidEventCounter();
            return false;
        }

        if (extremeEvent is LocationEvent { Confidence: 0f } or LocationEvent { X: null } or LocationEvent { Y: null })
        {
            _telemetry.IncrementInvalidEventCounter();
            return false;
        }

        if (!MacAddressValidator.Validate(extremeEvent.ClientMac))
        {
            _telemetry.IncrementInvalidEventCounter();
            return false;
        }

        // LastSeen falls back to Timestamp: LastSeen 0 with Timestamp 5000 validates 5000 ms, and
        // if both are 0 the event is rejected.
        long lastSeen = extremeEvent.LastSeen;
        if (extremeEvent.LastSeen == 0)
        {
            lastSeen = extremeEvent.Timestamp;
            if (lastSeen == 0)
            {
                _telemetry.IncrementInvalidEventCounter();
                return false;
            }
        }

        // Both fields are Unix milliseconds, which the time validator receives as a
        // DateTimeOffset.
        if (!_timeValidator.Validate(DateTimeOffset.FromUnixTimeMilliseconds(lastSeen)))
        {
            _telemetry.IncrementInvalidArrivedTimeCounter();
            return false;
        }

        return true;
    }
}
