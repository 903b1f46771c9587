/*
 * Immutable result of a connected-device count: the count and an optional selected server tick,
 * both set once in the constructor.
 */
namespace Landanix.Contracts;

public class GetConnectedDeviceCountResponse
{
    public int DeviceCount { get; }
    public uint? SelectedServerTick { get; }

    public GetConnectedDeviceCountResponse(int deviceCount, uint? selectedServerTick)
    {
        DeviceCount = deviceCount;
        SelectedServerTick = selectedServerTick;
    }
}
