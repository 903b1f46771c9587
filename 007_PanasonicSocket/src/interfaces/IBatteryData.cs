/*
 * Contract for per-battery readings, each addressed by btyNo. The collectors treat btyNo as a
 * 0-based position in the snapshot and return -1 or empty strings where data is missing.
 */
using PanasonicSocket.models;

namespace PanasonicSocket.interfaces
{
    internal interface IBatteryData
    {
        BatteryInfo BatteryInfo(int btyNo);

        string UniqueId(int btyNo);

        string Serial(int btyNo);

        string MfdDate(int btyNo);

        int HealthPercentage(int btyNo);

        int CycleCount(int btyNo);

        int CurrentCapacity(int btyNo);

        int CurrentCharge(int btyNo);

        int RatedCapacity(int btyNo);

        int BatteryLevel(int btyNo);

        string PartNo(int btyNo);

        string FirstUsedDate(int btyNo);
    }
}
