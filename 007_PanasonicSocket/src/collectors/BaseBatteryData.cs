/*
 * Snapshots the device's battery slots once, at construction. Derived collectors read that
 * snapshot by list position, so fresh values need a new instance.
 */
using Panasonic.Toughbook.DeviceManagement;

namespace PanasonicSocket.collectors;

internal abstract class BaseBatteryData
{
    protected readonly List<BatteryInfoStruct> batteryInfos;

    protected BaseBatteryData()
    {
        batteryInfos = new List<BatteryInfoStruct>();
        // Slots 1 and 2 are probed, and an ArgumentException skips a slot. When slot 1 is absent,
        // index 0 therefore refers to slot 2.
        for (var i = 1; i <= 2; i++)
        {
            var batteryInfo = new BatteryInfoStruct();

            try
            {
                DeviceManager.GetBatteryInfo(i, ref batteryInfo);
            }
            catch (ArgumentException)
            {
                continue;
            }

            batteryInfos.Add(batteryInfo);
        }
    }

    protected int BatteryCount() => batteryInfos.Count;
}
