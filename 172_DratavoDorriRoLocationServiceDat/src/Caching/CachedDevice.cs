using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;

/// <summary>
///     Device data that is stored in cache.
/// </summary>
public record CachedDevice : CoreDevice
{
    internal LimitedSizeSortedDevicePositionSet Positions { get; }

    /// <inheritdoc />
    public override DevicePosition Position => Positions.LastOrDefault() ?? new DevicePosition();

    /// <summary>
    /// Database instance id for a mobicontrol connection
    /// </summary>
    public int McInstanceId { get; set; }

    /// <summary>
    ///     Initializes a new instance of <see cref="CachedDevice" />.
    /// </summary>
    public CachedDevice(CoreDevice coreDevice, int positionsSizeLimit, IEnumerable<DevicePosition> devicePositions)
    {
        DataProviderType = coreDevice.DataProviderType;
        InternalFloorId = coreDevice.InternalFloorId;
        MacAddress = coreDevice.MacAddress;
        McDeviceId = coreDevice.McDeviceId;
        IsConnected = coreDevice.IsConnected;
        DeviceId = coreDevice.DeviceId;
        McInstanceId = coreDevice.McConnectionId;
        // With a limit of 1 only the latest of the given positions survives the loop below; older
        // ones are dropped by the set.
        Positions = new LimitedSizeSortedDevicePositionSet(positionsSizeLimit);
        foreach (var position in devicePositions)
        {
            Positions.Add(position);
        }
    }

    /// <summary>
    ///     Initializes a new instance of <see cref="CachedDevice" />.
    /// </summary>
    public CachedDevice(CoreDevice coreDevice, int positionsSizeLimit, DevicePosition position) :
        this(coreDevice, positionsSizeLimit, [position])
    {
    }

    /// <summary>
    ///     Gets the positions of device.
    /// </summary>
    /// <returns>The positions of device.</returns>
    public IEnumerable<DevicePosition> GetPositions()
    {
        return Positions;
    }
}
