using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;

/// <summary>
///     Defines a device position cache.
/// </summary>
public interface IDevicePositionCache
{
    /// <summary>
    ///     Gets the last known visible coreDevice position of the given MacAddress.
    /// </summary>
    /// <param name="macAddress">The Mac Address of the device.</param>
    /// <returns>The last device known visible position or null if no position found.</returns>
    CoreDevice? GetLastKnownVisiblePosition(string macAddress);

    /// <summary>
    ///     Removes the given device from the position cache.
    ///     </summary>
    /// <param name="device">The device.</param>
    /// <returns>The basic device with the latest position before that of <see cref="CoreDevice"/>.</returns>
    CoreDevice? RemoveDevice(CoreDevice device);

    /// <summary>
    ///     Adds a device to the cache.
    /// </summary>
    /// <param name="coreDevice">The device to be added to the cache.</param>
    /// <returns>The basic device with its position before that of the added device.</returns>
    CoreDevice? AddDevicePosition(CoreDevice coreDevice);

    /// <summary>
    ///     Gets all cached device position for the given floor.
    /// </summary>
    /// <param name="includeInvisible">If invisible devices should also be included.</param>
    /// <param name="locationIds">The Id of the realmanaged locations.</param>
    IEnumerable<CoreDevice> GetVisibleDevices(bool includeInvisible = false, params Guid[] locationIds);

    /// <summary>
    ///     Gets all coreDevice positions.
    /// </summary>
    /// <param name="floorId">The floor identifier.</param>
    /// <param name="macAddress">The mac address.</param>
    /// <returns>All coreDevice positions.</returns>
    public IEnumerable<DevicePosition> GetAllDevicePositions(Guid floorId, string macAddress);
    
    /// <summary>
    ///     Gets the last known positions for all devices with matching Device MC Ids
    /// </summary>
    /// <param name="deviceMcIds"> The device MC ID</param>
    /// <param name="floorId"> The floor identifier.</param>
    /// <returns>An enumerable collection with basic devices and their latest positions</returns>
    IEnumerable<CoreDevice> GetLastKnownVisiblePositions(IReadOnlyCollection<string> deviceMcIds, Guid? floorId = null);
}
