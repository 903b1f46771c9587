/*
 * Turns firehose event records into DeviceArrivedEvent publications for one data provider.
 * ConvertAndPublish sends location updates down one path and exit presence events down another.
 * Other event types are logged and dropped. Both paths first check the event time, then resolve
 * the provider's floor to an internal floor id, and publish only if both checks pass. Each
 * rejection increments a specific telemetry counter. The success counter is incremented only after
 * a publish completes. The exit path also reads the device position cache to skip exits for
 * devices with no cached position on that floor.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;

using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Geometry;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Controllers;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;

internal class CiscoFirehoseConverter : ICiscoFirehoseConverter
{
    private readonly IEventPublisher<DeviceArrivedEvent> _eventPublisher;
    private readonly IValidFloorEventFilter _floorFilter;
    private readonly IEventTimeValidator _timeValidator;
    private readonly IDevicePositionCache _devicePositionCache;
    private readonly IDataAdapterTelemetry _telemetry;
    private readonly ILogger<CiscoFirehoseConverter> _logger;

    public CiscoFirehoseConverter(
        IEventPublisher<DeviceArrivedEvent> eventPublisher,
        IValidFloorEventFilter floorFilter,
        IEventTimeValidator timeValidator,
        IDevicePositionCache devicePositionCache,
        IDataAdapterTelemetry telemetry,
        ILogger<CiscoFirehoseConverter> logger)
    {
        _eventPublisher = eventPublisher;
        _floorFilter = floorFilter;
        _timeValidator = timeValidator;
        _devicePositionCache = devicePositionCache;
        _telemetry = telemetry;
        _logger = logger;
    }

    public async Task ConvertAndPublish(EventRecord update, Guid dataProviderId, CancellationToken token)
    {
        if (update == null)
        {
            // A null record is counted as invalid and never reaches the type switch.
            _telemetry.IncrementInvalidEventCounter();
            _logger.LogDebug("Ignoring empty Cisco Firehose update for data provider {DataProviderId}", dataProviderId);
            return;
        }

        _logger.LogTrace("Received Cisco Firehose update for data provider {DataProviderId}: {@Update}", dataProviderId, update);

        switch (update.EventType)
        {
            case EventType.DeviceLocationUpdate:
                await HandleDevicePositionUpdate(update.DeviceLocationUpdate, dataProviderId, token);
                break;
            case EventType.DevicePresence:
                await HandleDeviceExit(update.DevicePresence, dataProviderId, token);
                break;
            default:
                _logger.LogDebug(
                    "Ignoring unrelated Cisco Firehose update ({EventType}) for data provider {DataProviderId}",
                    update.EventType, dataProviderId);
                break;
        }
    }

    private async Task HandleDeviceExit(DevicePresence update, Guid dataProviderId, CancellationToken token)
    {
        // Only exit presence events are handled; any other presence type is logged without
        // touching a telemetry counter.
        if (update.PresenceEventType != DevicePresenceEventType.DeviceExitEvent)
        {
            _logger.LogDebug(
                "Ignoring Cisco Firehose presence update ({PresenceEventType}) for data provider {DataProviderId}",
                update.PresenceEventType, dataProviderId);
            return;
        }

        // The time check comes before the floor lookup, so events with a bad time never call the
        // floor filter.
        if (!ValidateTime(update.ExitTimestamp, update.Device.MacAddress))
        {
            return;
        }

        var internalFloorId = await GetFloorId(update.Location, update.Device.MacAddress, dataProviderId, token);
        if (internalFloorId == null)
        {
            return;
        }

        // If the cache has no positions for this MAC on the resolved floor, the device is treated
        // as already exited, and no second exit is published.
        if (!_devicePositionCache.GetAllDevicePositions(internalFloorId.Value, update.Device.MacAddress).Any())
        {
            _logger.LogDebug("Cisco Firehose event for {MacAddress} is rejected. Duplicate exit.",
                update.Device.MacAddress);
            return;
        }

        // The exit is sent as a DeviceArrivedEvent with transition Exited. It has no position or
        // GPS coordinate, only the exit timestamp, and the event time is the current UTC time
        // rather than the device's time.
        await _eventPublisher.Publish(new DeviceArrivedEvent(
            new PositionProcessing.Devices.Device(update.Device.MacAddress,
                new TimedPoint2DF(Point2DF.None, update.ExitTimestamp),
                GpsCoordinate.None,
                true)
            {
                InternalFloorId = internalFloorId.Value,
                DataProviderType = DataProviderType.CiscoSpaces
            },
            DateTime.UtcNow,
            DeviceTransitionType.Exited));

        _telemetry.IncrementSuccessfulEventsCounter();
    }

    private async Task HandleDevicePositionUpdate(DeviceLocation update, Guid dataProviderId, CancellationToken token)
    {
        if (!ValidateTime(update.LastSeen, update.Device.MacAddress))
        {
            return;
        }

        var internalFloorId = await GetFloorId(update.Location, update.Device.MacAddress, dataProviderId, token);
        if (internalFloorId == null)
        {
            return;
        }

        // The position comes from ConvertCoordinates, GPS from Latitude/Longitude, and the
        // confidence factor is mapped by CiscoSpacesConfidenceFactorConverter.
        await _eventPublisher.Publish(new DeviceArrivedEvent(
            new PositionProcessing.Devices.Device(update.Device.MacAddress,
                ConvertCoordinates(update),
                new GpsCoordinate(update.Latitude, update.Longitude),
                true)
            {
                InternalFloorId = internalFloorId.Value,
                ConfidenceFactor = CiscoSpacesConfidenceFactorConverter.Convert(update.ConfidenceFactor),
                DataProviderType = DataProviderType.CiscoSpaces,
                Rssi = update.MaxDetectedRssi
            },
            DateTime.UtcNow,
            DeviceTransitionType: DeviceTransitionType.Arrived));

        _telemetry.IncrementSuccessfulEventsCounter();
    }

    private bool ValidateTime(long time, string macAddress)
    {
        // The raw value is treated as Unix milliseconds; for example, 1000 becomes
        // 1970-01-01T00:00:01Z before it is passed to the validator.
        if (!_timeValidator.Validate(DateTimeOffset.FromUnixTimeMilliseconds(time)))
        {
            _logger.LogDebug("Cisco Firehose event for {MacAddress} is rejected. Time value is invalid ({Time}).",
                macAddress,
                time);
            _telemetry.IncrementInvalidArrivedTimeCounter();
            return false;
        }

        return true;
    }

    private async Task<Guid?> GetFloorId(Location location, string macAddress, Guid dataProviderId,
        CancellationToken token)
    {
        // The firehose SourceLocationId is the external floor id that the filter maps to an
        // internal id for this provider.
        var floorId = location.SourceLocationId;
        var internalFloorId =
            await _floorFilter.GetFloorInternalId(floorId, dataProviderId, token);

        // A null result means the floor is not allowed for this provider; callers stop on null, so
        // the invalid-floor counter is the only counter incremented.
        if (internalFloorId == null)
        {
            _logger.LogDebug(
                "Cisco Firehose event for {MacAddress} is rejected (unauthorized floor for given provider)",
                macAddress);
            _telemetry.IncrementInvalidFloorCounter();
        }

        return internalFloorId;
    }

    /// <summary>
    /// X and Y are each passed through Convert with Feet as the unit and timed with LastSeen.
    /// </summary>
    private static TimedPoint2DF ConvertCoordinates(DeviceLocation locationUpdate) =>
        new(
            locationUpdate.XPos.Convert(
                Framework.Contracts.Locations.UnitOfMeasurement.Feet),
            locationUpdate.YPos.Convert(
                Framework.Contracts.Locations.UnitOfMeasurement.Feet),
            locationUpdate.LastSeen);
}
