/*
 * Tells the responsible Landanix server when a tracked device enters, leaves or switches floors,
 * based on processed position events. The checks run in order: a floor change and a device id, a
 * nonzero LandanixId from cached device details, an open channel to that server, and membership in
 * a find profile. Only after all of them pass is the device's floor sent. Each failed check logs
 * at debug level and returns.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using Dratavo.DorriRo.LocationService.Hosting.Server.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.FindDevice;

internal class FindDeviceEventHandler(
    IServerChannelManager channelManager,
    IDeviceDetailsCache deviceCache,
    IXSightCookRepository dorriRoRepository,
    ILogger<FindDeviceEventHandler> logger)
    : IEventHandler<DeviceProcessedEvent>
{
    public async Task Handle(DeviceProcessedEvent eventToHandle, CancellationToken cancellationToken)
    {
        // The in-memory checks come first, so cache, channel and repository lookups happen only
        // for floor changes of devices that have an id.
        if (!IsFloorChanged(eventToHandle) || eventToHandle.Device.McDeviceId is null)
        {
            logger.LogDebug("Position update from {MacAddress} is not floor enter/exit event, skipping.", eventToHandle.Device.MacAddress);
            return;
        }

        var deviceDetails = await deviceCache.GetMcDeviceInfoByMacAddress(eventToHandle.Device.MacAddress, cancellationToken);

        // A LandanixId of 0 means no responsible administration server is known, so there is no one to
        // notify.
        if (deviceDetails.LandanixId == 0)
        {
            logger.LogDebug("Landanix not found for device {MacAddress}, skipping the event.", eventToHandle.Device.MacAddress);
            return;
        }

        // Null here means no connection to that server is currently held.
        var findDeviceService = channelManager.GetService<IFindDeviceIndoorService>(ServerType.Landanix, deviceDetails.LandanixId);

        if (findDeviceService is null)
        {
            logger.LogDebug("Connection to LANDANIX not found ({LandanixId}), skipping the event.", deviceDetails.LandanixId);
            return;
        }

        // If device is not part of any FindProfile then it should not be tracked
        if (!await dorriRoRepository.IsDeviceInFindProfile(eventToHandle.Device.McDeviceId, cancellationToken))
        {
            logger.LogDebug("Device {DeviceId} is not part of any FindProfile, skipping.", eventToHandle.Device.McDeviceId);
            return;
        }

        // An exit is sent as Guid.Empty, meaning the device is on no floor; entries and
        // floor-to-floor moves send the current floor.
        var floorId = eventToHandle.DeviceTransitionType == DeviceTransitionType.FloorExit
            ? Guid.Empty
            : eventToHandle.Device.InternalFloorId;

        // The device id is wrapped in a one-element collection, and the cancellation token is not
        // passed on.
        await findDeviceService.DeviceFloorChanged([eventToHandle.Device.McDeviceId], floorId);
    }

    private static bool IsFloorChanged(DeviceProcessedEvent deviceEvent)
    {
        // A missing previous position counts as Guid.Empty. For example, no previous position and
        // a current floor F gives Guid.Empty != F, which counts as a change.
        var previousFloorId = deviceEvent.PreviousPosition?.InternalFloorId ?? Guid.Empty;
        var currentFloorId = deviceEvent.Device.InternalFloorId;
        // Any transition type other than None counts as a change even when the floor ids match,
        // but a move onto Guid.Empty alone does not.
        return deviceEvent.DeviceTransitionType != DeviceTransitionType.None ||
               (currentFloorId != Guid.Empty && previousFloorId != currentFloorId);
    }
}
