/*
 * Maps the raw battery structs in the snapshot to typed accessors, leaving serial, dates, level
 * and the model assembly to derived collectors. Every accessor indexes the snapshot list by btyNo,
 * a 0-based position. An index at or beyond BatteryCount throws ArgumentOutOfRangeException.
 */
using PanasonicSocket.interfaces;
using Panasonic.Toughbook.Library;
using Panasonic.Toughbook.DeviceManagement;

namespace PanasonicSocket.collectors
{
    internal abstract class BatteryData : BaseBatteryData, IBatteryData
    {
        public abstract models.BatteryInfo BatteryInfo(int btyNo);

        public abstract string Serial(int btyNo);

        public abstract string MfdDate(int btyNo);

        public abstract int BatteryLevel(int btyNo);

        public abstract string FirstUsedDate(int btyNo);

        /// <summary>
        /// Ignores btyNo and returns the library's model number, so every battery reports the same
        /// part number.
        /// </summary>
        public string PartNo(int btyNo) =>
            Library.ModelNumber;

        public virtual string UniqueId(int btyNo) =>
            batteryInfos[btyNo].BatteryID;

        public virtual int HealthPercentage(int btyNo) =>
            batteryInfos[btyNo].BatteryHealth;

        public virtual int RatedCapacity(int btyNo) =>
            batteryInfos[btyNo].DesignedCapacity;

        /// <summary>
        /// The full-charged capacity serves as current capacity, and the collector compares it with
        /// DesignedCapacity to compute health.
        /// </summary>
        public virtual int CurrentCapacity(int btyNo) =>
            batteryInfos[btyNo].FullChargedCapacity;

        public virtual int CurrentCharge(int btyNo) =>
            batteryInfos[btyNo].RemainingCapacity;

        public virtual int CycleCount(int btyNo) =>
            batteryInfos[btyNo].TotalChargeIndex;

        public virtual int Rate(int btyNo) =>
            batteryInfos[btyNo].Rate;

        public virtual int Voltage(int btyNo) =>
            batteryInfos[btyNo].Voltage;

        public virtual string BatteryName(int btyNo) =>
            batteryInfos[btyNo].BatteryName;

        /// <summary>
        /// Enum ToString gives the member name, or the number itself when the value has no named
        /// member.
        /// </summary>
        public virtual string Chemistry(int btyNo) =>
            ((BatteryChemistryType)batteryInfos[btyNo].Chemistry).ToString();

        /// <summary>
        /// 0 maps to normal, 1 to high, and any other value to an empty string.
        /// </summary>
        public virtual string EnvironmentStatus(int btyNo) =>
        batteryInfos[btyNo].EnvironmentStatus switch
        {
            0 => Utils.Constants.EnvStatusNormal,
            1 => Utils.Constants.EnvStatusHigh,
            _ => string.Empty
        };

        public virtual string LastRecalibrationDate(int btyNo) =>
            batteryInfos[btyNo].LastRecalibrationDate.ToString();

        public virtual int Temperature(int btyNo) =>
            batteryInfos[btyNo].Temperature;

        public virtual string PowerState(int btyNo) =>
            ((BatteryPowerState)batteryInfos[btyNo].PowerState).ToString();
    }
}
