/*
 * Turns the battery snapshot into BatteryInfo models, one per present battery. It substitutes -1
 * wherever a capacity, charge or count is unavailable, and empty strings for serial and dates.
 */
using PanasonicSocket.Utils;

namespace PanasonicSocket.collectors;

internal sealed class BatteryCollector : BatteryData
{
    public List<models.BatteryInfo> BatteryInfoList() =>
        Enumerable.Range(0, BatteryCount()).Select(BatteryInfo).ToList();

    public override models.BatteryInfo BatteryInfo(int btyNo) => new()
    {
        id = UniqueId(btyNo),
        mfd = MfdDate(btyNo),
        partNo = PartNo(btyNo),
        serNo = Serial(btyNo),
        cycCount = GetCycleCount(btyNo),
        health = HealthPercentage(btyNo),
        ratedCap = MWhRatedCapacity(btyNo),
        currCap = MWhCurrentCapacity(btyNo),
        currCharge = MWhCurrentCharge(btyNo),
        batteryLevel = BatteryLevel(btyNo)
    };

    /// <summary>
    /// An empty battery id marks the reading as unusable, so cycle count, current capacity and
    /// current charge all fall back to -1.
    /// </summary>
    private int GetCycleCount(int btyNo) => UniqueId(btyNo) == string.Empty ? -1 : CycleCount(btyNo);

    private int MWhCurrentCapacity(int btyNo) =>
        CurrentCapacity(btyNo) <= 0 || UniqueId(btyNo) == string.Empty ? -1 : CurrentCapacity(btyNo);

    private int MWhRatedCapacity(int btyNo) => RatedCapacity(btyNo) > 0 ? RatedCapacity(btyNo) : -1;

    private int MWhCurrentCharge(int btyNo) =>
        CurrentCharge(btyNo) <= 0 || UniqueId(btyNo) == string.Empty ? -1 : CurrentCharge(btyNo);

    /// <summary>
    /// Integer percentage of full-charge capacity. For example, charge 3000 and capacity 4000 give
    /// 3000*100/4000 = 75, with any remainder truncated.
    /// </summary>
    public override int BatteryLevel(int btyNo) =>
        CurrentCapacity(btyNo) <= 0 ? -1 : CurrentCharge(btyNo) * 100 / CurrentCapacity(btyNo);

    public override int HealthPercentage(int btyNo)
    {
        if (RatedCapacity(btyNo) <= 0)
        {
            return -1;
        }

        if (CurrentCapacity(btyNo) <= 0)
        {
            return -1;
        }

        // A negative device-reported health is replaced by the capacity ratio. For example, 4500
        // full-charge over 5000 design gives 90. The two guards above rule out dividing by zero.
        return base.HealthPercentage(btyNo) < 0
            ? CurrentCapacity(btyNo) * 100 / RatedCapacity(btyNo)
            : base.HealthPercentage(btyNo);
    }

    public override string FirstUsedDate(int btyNo) => string.Empty;

    public override string MfdDate(int btyNo) => string.Empty;

    public override string Serial(int btyNo) => string.Empty;
}
