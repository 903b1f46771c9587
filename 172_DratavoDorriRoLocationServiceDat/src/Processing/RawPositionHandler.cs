using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Database.Access.Settings;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

/// <summary>
/// Handler which stores raw device position updates
/// in the database from device location updates from
/// MobiControl.
/// </summary>
internal class RawPositionHandler(
    ILogger<RawPositionHandler> logger,
    IRawPositionRepository rawPositionRepository,
    IFilterSettingsRepository filterSettingsRepository)
    : IEventHandler<DeviceProcessedEvent>
{
    /// <inheritdoc />
    public async Task HandleBatch(IEnumerable<DeviceProcessedEvent> eventsToHandle, CancellationToken cancellationToken)
    {
        // Errors, including a failure to read the settings, are logged and swallowed so the
        // handler never fails the event pipeline.
        try
        {
            var canSaveUnmanaged = await CanSaveUnmanagedDevicePosition(cancellationToken);

            // ExtractRawData is lazy, so events are enumerated inside the repository call and
            // inside this try block.
            await rawPositionRepository.InsertRawDeviceData(
                    ExtractRawData(eventsToHandle, canSaveUnmanaged), cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error while storing raw device position updates to the database");
        }
    }

    /// <inheritdoc />
    public Task Handle(DeviceProcessedEvent eventToHandle, CancellationToken cancellationToken) =>
        HandleBatch(new[] { eventToHandle }, cancellationToken);

    private IEnumerable<RawDeviceData> ExtractRawData(IEnumerable<DeviceProcessedEvent> events, bool canSaveUnmanaged)
    {
        foreach (var eventToHandle in events)
        {
            var device = eventToHandle.Device;
            // Unmanaged devices are kept only when the filter settings allow it. An exit event is
            // generated only for a device that passes this check.
            if (device.IsManaged || canSaveUnmanaged)
            {
                yield return ExtractRawData(
                    eventToHandle.Device,
                    eventToHandle.DeviceTransitionType == DeviceTransitionType.Outside);

                // Create an exit event for devices that move between floors
                // that were previously tracked on another floor
                var exitOnFloorChange = ExtractExitEventOnFloorChange(eventToHandle);
                if (exitOnFloorChange != null)
                {
                    yield return exitOnFloorChange;
                }
            }
        }
    }

    /// <summary>
    /// Create an exit event for the previous floor if the the floor has changed.
    /// </summary>
    /// <param name="e">The device processed event.</param>
    /// <returns>An exit event in the previous floor or <c>null</c>.</returns>
    private RawDeviceData? ExtractExitEventOnFloorChange(DeviceProcessedEvent e)
    {
        // Was not previously tracked or the floor has not changed
        if (e.PreviousPosition is null || e.Device.InternalFloorId == e.PreviousPosition.InternalFloorId)
        {
            return null;
        }

        // The exit row is built from the previous position's device, so it carries the old floor
        // and has no coordinates.
        var data = ExtractRawData(e.PreviousPosition, true);
        // Backdating by one second orders the exit on the old floor before the entry on the new
        // one. For example, an entry at 10:00:05 gets an exit at 10:00:04.
        data.TimeStamp = e.Device.Position.TimedPosition.DateTime.AddSeconds(-1);
        return data;
    }

    private static RawDeviceData ExtractRawData(CoreDevice device, bool isExitEvent)
    {
        // The concrete row type is chosen by IsManaged: unmanaged rows are keyed by MAC address,
        // and managed rows by instance and device id.
        RawDeviceData data = !device.IsManaged
            ? new RawUnmanagedDeviceData { MacAddress = device.MacAddress }
            : new RawManagedDeviceData { McInstanceId = device.McConnectionId, DeviceId = device.DeviceId };
        data.FloorId = device.InternalFloorId;
        data.TimeStamp = device.Position.TimedPosition.DateTime;
        data.DataProviderTypeId = device.DataProviderType;
        if (isExitEvent)
        {
            // Exit events must not have a location
            return data;
        }

        // Coordinates stay null when the position has no geo coordinate.
        data.Latitude = device.Position.GeoCoordinate?.Latitude;
        data.Longitude = device.Position.GeoCoordinate?.Longitude;
        return data;
    }

    private async Task<bool> CanSaveUnmanagedDevicePosition(CancellationToken cancellationToken)
    {
        var filterSettings = await filterSettingsRepository.GetFilterSettingsFromCache(cancellationToken);
        return filterSettings.SaveUnmanagedDevicesData;
    }
}
