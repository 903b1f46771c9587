/*
 * Receives batches of Cisco Spaces notifications over POST and turns the usable ones into
 * published DeviceArrivedEvent messages. The whole batch is checked first, and then the caller
 * must carry a data provider id claim. After that, coordinates are converted in place to the
 * internal unit, notifications are narrowed to presence and in/out types, and each one is mapped,
 * given the provider's internal floor id and published. Exiting events are dropped unless the
 * position cache still holds the device on that floor. Every outcome, including rejection, answers
 * 200 OK, and a GET returns the assembly version.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Models;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Geometry;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Device = Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices.Device;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Controllers;

[ApiController]
[Route("")]
public class CiscoSpacesPositionController(ILogger<CiscoSpacesPositionController> logger,
                                           IEventPublisher<DeviceArrivedEvent> deviceArrivedEventPublisher,
                                           IValidFloorEventFilter filter,
                                           IEventTimeValidator timeValidator,
                                           IDevicePositionCache devicePositionCache,
                                           IDataAdapterTelemetry telemetry) : ControllerBase
{
    private readonly ILogger<CiscoSpacesPositionController> _logger = logger;
    private readonly IEventPublisher<DeviceArrivedEvent> _deviceArrivedEventPublisher = deviceArrivedEventPublisher;
    private readonly IEventTimeValidator _timeValidator = timeValidator;
    private readonly IValidFloorEventFilter _filter = filter;
    private readonly IDevicePositionCache _devicePositionCache = devicePositionCache;
    private readonly IDataAdapterTelemetry _telemetry = telemetry;

    /// <summary>
    /// This method will parse the incoming event and trigger the <see cref="DeviceArrivedEvent" /> event
    /// </summary>
    [HttpPost]
    [DataProviderAuthorize(DataProviderType.CiscoSpaces)]
    public async Task<IActionResult> CiscoSpacesUpdate(CiscoSpacesPositionUpdateRequest request)
    {
        _logger.LogTrace("Cisco Spaces incoming request:  {@request}", request);

        // A single bad notification discards the whole batch; the null-conditional lets a missing
        // request reach ValidateRequest's null check.
        if (!ValidateRequest(request?.Notifications))
        {
            _logger.LogDebug("CiscoSpacesUpdate: The request is invalid");
            return Ok();
        }
        
        // Guid.Empty marks a request with no provider claim, so the batch is dropped and counted
        // as an authorization failure.
        var authorizationId = HttpContext.GetDataProviderIdFromClaim();
        if (authorizationId == Guid.Empty)
        {
            _logger.LogDebug("No authorization claims are found, all events are discarded");
            _telemetry.IncrementInvalidAuthorizationCounter();
            return Ok();
        }

        // Runs after validation, which guarantees that Notifications is non-empty, and before
        // mapping, so Point2DF values are built from the converted X and Y.
        request?.ToInternalUom();

        // Materialized so that the log mapping and the loop below do not re-run the filter.
        var filteredEvents = FilterEvents(request!.Notifications).ToList();
        // This batch is built only for the log; the loop below maps each notification again, so
        // the published events are separate instances.
        var deviceArrivedEvents = MapToEvent(filteredEvents);
        if (_logger.IsEnabled(LogLevel.Trace))
        {
            _logger.LogTrace("Cisco Spaces Outgoing Device Arrived:  {@deviceArrivedEvents}", deviceArrivedEvents);
        }
        else
        {
            _logger.LogDebug("Cisco Spaces Outgoing Device Arrived");
        }

        // Mapping one notification at a time keeps its FloorUuid paired with the event; a
        // notification without a coordinate or device id yields no event.
        foreach (var notification in filteredEvents)
        foreach (var arrivedEvent in MapToEvent(new[] { notification }))
        {
            // Floor is taken from the notification that produced this event.
            var arrivedDeviceFloorUud = notification.FloorUuid;
            // A null result means the floor is not registered for this provider, so only this
            // event is skipped.
            var internalFloorId = await _filter.GetFloorInternalId(arrivedDeviceFloorUud, authorizationId);
            if (internalFloorId == null)
            {
                _logger.LogDebug("Event for {MacAddress} is rejected (unauthorized floor for given provider)", arrivedEvent.Device.MacAddress);
                _telemetry.IncrementInvalidFloorCounter();
                continue;
            }
            // Must be set before IsEventActual, whose cache lookup is keyed by the internal floor
            // id.
            arrivedEvent.Device.InternalFloorId = internalFloorId.Value;

            if (IsEventActual(arrivedEvent))
            {
                await _deviceArrivedEventPublisher.Publish(arrivedEvent);
                _telemetry.IncrementSuccessfulEventsCounter();
            }
            else
            {
                _logger.LogDebug("Event for {MacAddress} is rejected (not actual anymore)", arrivedEvent.Device.MacAddress);
            }
        }

        return Ok();
    }

    /// <summary>
    /// Endpoint to check service version.
    /// Asset Tracking uses this endpoint for Data Provider health check
    /// </summary>
    [HttpGet]
    public IActionResult GetVersion()
    {
        // The executing assembly's version is returned as the response body.
        var assembly = Assembly.GetExecutingAssembly();
        var assemblyName = assembly.GetName();
        var ver = assemblyName.Version;

        return Ok(ver);
    }

    /// <summary>
    /// Only Exiting events are checked: one passes when the cache holds at least one position for
    /// that device on that floor, and every other transition passes.
    /// </summary>
    private bool IsEventActual(DeviceArrivedEvent evt)
    {
        if (evt.DeviceTransitionType == DeviceTransitionType.Exiting)
            return _devicePositionCache.GetAllDevicePositions(evt.Device.InternalFloorId, evt.Device.MacAddress).Any();
        return true;
    }

    /// <summary>
    /// The property pattern also rejects null entries.
    /// </summary>
    private static IEnumerable<CiscoSpacesEvent> FilterEvents(IEnumerable<CiscoSpacesEvent> ciscoSpacesEvents) => 
        ciscoSpacesEvents.Where(events => events is { NotificationType: EventNotificationType.DevicePresence or EventNotificationType.InOut });

    /// <summary>
    /// The created time is the moment of mapping, while LastSeen travels as the coordinate's
    /// timestamp. The transition comes from Boundary for any non-Unknown type, so a DevicePresence
    /// notification with an Unknown boundary becomes Entering.
    /// </summary>
    private static IEnumerable<DeviceArrivedEvent> MapToEvent(IEnumerable<CiscoSpacesEvent> csEvents)
    {
        return csEvents.Where(evt => evt.LocationCoordinate != null && evt.DeviceId != null)
                       .Select(evt => new DeviceArrivedEvent(
                                 new Device(evt.DeviceId, ToCoordinate(evt.LocationCoordinate, evt.LastSeen), evt.GeoCoordinate, true)
                                 {
                                     ConfidenceFactor = CiscoSpacesConfidenceFactorConverter.Convert(evt.ConfidenceFactor),
                                     ApMacAddress = evt.MaxDetectedRssi?.ApMacAddress,
                                     Rssi = evt.MaxDetectedRssi?.Rssi,
                                     DataProviderType = DataProviderType.CiscoSpaces
                                 },
                                 DateTime.UtcNow,
                                 evt.NotificationType == EventNotificationType.Unknown ? DeviceTransitionType.Entering : GetDeviceTransitionType(evt.Boundary)));
    }

    private static TimedPoint2DF ToCoordinate(LocationCoordinate coordinate, DateTimeOffset time) =>
        coordinate == null
            ? new TimedPoint2DF(Point2DF.None, time)
            : new TimedPoint2DF(new Point2DF(coordinate.X, coordinate.Y), time);

    /// <summary>
    /// Inside maps to Staying, Outside to Exiting, and any other boundary, including Unknown, to
    /// Entering.
    /// </summary>
    private static DeviceTransitionType GetDeviceTransitionType(EventBoundary eventBoundary) => eventBoundary switch
    {
        // ReSharper disable once SwitchStatementMissingSomeEnumCasesNoDefault
        EventBoundary.Inside => DeviceTransitionType.Staying,
        EventBoundary.Outside => DeviceTransitionType.Exiting,
        _ => DeviceTransitionType.Entering
    };

    /// <summary>
    /// Stops at the first failing event, so one counter increment covers the whole batch.
    /// Structural checks run before the time check, so each kind of failure lands in its own
    /// counter; InOut notifications need a known boundary, and DeviceId must pass as a MAC address.
    /// </summary>
    private bool ValidateRequest(List<CiscoSpacesEvent> events)
    {
        if (events == null || events.Count == 0)
        {
            _logger.LogDebug("Incoming Cisco position update didn't pass validation. Events' collection is invalid.");
            _telemetry.IncrementInvalidEventCounter();
            return false;
        }

        foreach (var ev in events)
        {
            if (ev == null ||
                ev.NotificationType == EventNotificationType.Unknown ||
                string.IsNullOrWhiteSpace(ev.DeviceId) ||
                string.IsNullOrWhiteSpace(ev.FloorUuid) ||
                ev.LastSeen == default ||
                ev.LocationCoordinate == null ||
                ev.NotificationType == EventNotificationType.InOut && ev.Boundary == EventBoundary.Unknown ||
                !MacAddressValidator.Validate(ev.DeviceId))
            {
                _logger.LogDebug("Incoming Cisco position update didn't pass validation. Event is invalid.");
                _telemetry.IncrementInvalidEventCounter();
                return false;
            }

            if (!_timeValidator.Validate(ev.LastSeen))
            {
                _logger.LogDebug("Incoming Cisco position update didn't pass validation. LastSeen {LastSeen} value is invalid.", ev.LastSeen);
                _telemetry.IncrementInvalidArrivedTimeCounter();
                return false;
            }
        }
        return true;
    }
}
