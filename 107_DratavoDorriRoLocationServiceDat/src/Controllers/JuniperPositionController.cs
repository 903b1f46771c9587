/*
 * Receives Juniper position updates over HTTP and turns each usable Wi-Fi event into a published
 * DeviceArrivedEvent; a GET on the same root route returns the assembly version. The POST action
 * runs behind JuniperAuthorizationFilter and then reads the data provider id from the request
 * claims. Validation covers the whole batch before anything is published, so one bad event rejects
 * every event. After that, each event is handled on its own: unsupported types and unknown maps
 * are counted and skipped, while the rest are resolved to an internal floor and published. The
 * injected services are set once in the constructor and shared by both actions.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Models;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Controllers;

[ApiController]
[Route("")]
public class JuniperPositionController : ControllerBase
{
    /// <summary>
    /// Collaborators set once by the constructor; the handler and the validation helper both report
    /// their outcomes through _telemetry.
    /// </summary>
    private readonly IEventPublisher<DeviceArrivedEvent> _eventPublisher;
    private readonly IValidFloorEventFilter _filter;
    private readonly IEventTimeValidator _timeValidator;
    private readonly IDataAdapterTelemetry _telemetry;
    private readonly ILogger<JuniperPositionController> _logger;

    /// <inheritdoc />
    public JuniperPositionController(
        IEventPublisher<DeviceArrivedEvent> eventPublisher,
        IValidFloorEventFilter filter,
        IEventTimeValidator timeValidator,
        IDataAdapterTelemetry telemetry,
        ILogger<JuniperPositionController> logger)
    {
        _eventPublisher = eventPublisher;
        _filter = filter;
        _timeValidator = timeValidator;
        _telemetry = telemetry;
        _logger = logger;
    }

    /// <summary>
    /// Gets the version of the assembly.
    /// </summary>
    /// <returns>The assembly version.</returns>
    [HttpGet]
    public IActionResult GetVersion()
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version;
        return Ok(value: version);
    }

    /// <summary>
    /// Posts the position update event to the backend service.
    /// </summary>
    /// <param name="topic">The topic.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    [HttpPost]
    [ServiceFilter(typeof(JuniperAuthorizationFilter))]
    public async Task<IActionResult> HandlePositionUpdate(PositionTopic topic, CancellationToken cancellationToken)
    {
        // The full payload is serialized only when Trace logging is on; otherwise a short Debug
        // line is written.
        if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace("Incoming position update from Juniper: {@PositionTopic}", topic);
        }
        else
        {
            _logger.LogDebug("Incoming position update from Juniper");
        }

        var dataProviderId = HttpContext.GetDataProviderIdFromClaim();
        // An empty Guid means no provider id came from the claims, so the request gets a 401 and
        // nothing is read from the body.
        if (dataProviderId == Guid.Empty)
        {
            _logger.LogWarning("Unauthorized data provider, ignoring incoming update");
            _telemetry.IncrementInvalidAuthorizationCounter();
            return Unauthorized();
        }

        // A null topic or an empty event list is a 400, counted as an invalid event.
        if (topic?.Events == null || topic.Events.Count == 0)
        {
            _logger.LogDebug("Incoming position event didn't pass validation.");
            _telemetry.IncrementInvalidEventCounter();
            return BadRequest(error: "Invalid data");
        }

        // All stops at the first failing event, so only that event's counter is incremented and
        // the whole batch is rejected unpublished.
        if (!topic.Events.All(ValidateEvent))
        {
            _logger.LogDebug("Incoming position event didn't pass validation.");
            return BadRequest(error: "Invalid data");
        }

        foreach (var positionEvent in topic.Events)
        {
            // Non-Wifi events are skipped one by one; the request can still return 200.
            if (positionEvent.Type != JuniperClientType.Wifi)
            {
                _logger.LogDebug("Unsupported event type: {EventType}", positionEvent.Type);
                _telemetry.IncrementInvalidEventCounter();
                continue;
            }

            // The floor is looked up by the map id as a string together with the provider id;
            // events without a match are counted and skipped.
            var internalId = await _filter.GetFloorInternalId(positionEvent.MapId.ToString(), dataProviderId, cancellationToken);
            if (!internalId.HasValue)
            {
                _telemetry.IncrementInvalidFloorCounter();
                _logger.LogDebug("No location found for {MapId} map.", positionEvent.MapId);
                continue;
            }

            // The timestamp is in Unix seconds and is scaled to milliseconds, e.g. 1700000000
            // becomes 1700000000000. The event time is the moment of receipt, DateTime.UtcNow.
            await _eventPublisher.Publish(new DeviceArrivedEvent(new Device(positionEvent.FormattedMac, new TimedPoint2DF(Convert(positionEvent.X), Convert(positionEvent.Y), (long)positionEvent.Timestamp * 1000))
            {
                // The confidence factor is derived from the same RSSI value that is stored
                // alongside it.
                InternalFloorId = internalId.Value,
                ConfidenceFactor = JuniperMath.ConfidenceFactor(positionEvent.Rssi),
                Rssi = positionEvent.Rssi,
                DataProviderType = DataProviderType.Juniper,
            }, DateTime.UtcNow));
            // Counted once per published event, after Publish has completed.
            _telemetry.IncrementSuccessfulEventsCounter();
        }

        // Returns 200 even when every event was skipped.
        return Ok();
    }

    /// <summary>
    /// Converts the point to meters.
    /// </summary>
    /// <param name="point">The point.</param>
    /// <returns>Value.</returns>
    private float Convert(float point)
    {
        // Passes the raw coordinate to UnitConverter with meters as the unit; it is applied to
        // both X and Y.
        return UnitConverter.Convert(point, UnitOfMeasurement.Meters);
    }

    /// <summary>
    /// Validates the event.
    /// </summary>
    /// <param name="positionEvent">The position event.</param>
    /// <returns><c>true</c> if the event is valid, <c>false</c> otherwise.</returns>
    private bool ValidateEvent(PositionEvent positionEvent)
    {
        // The timestamp is read as Unix seconds, the same unit that is multiplied by 1000 when the
        // event is published.
        var eventTime = DateTimeOffset.FromUnixTimeSeconds((long)positionEvent.Timestamp);
        // The time check runs first, so an event with both a bad time and a bad MAC is counted
        // only under the arrived-time counter.
        if (!_timeValidator.Validate(eventTime))
        {
            _telemetry.IncrementInvalidArrivedTimeCounter();
            return false;
        }

        // A missing map id or an invalid MAC address rejects the event.
        if (positionEvent.MapId == Guid.Empty || !MacAddressValidator.Validate(positionEvent.Mac))
        {
            _telemetry.IncrementInvalidEventCounter();
            return false;
        }

        return true;
    }
}
