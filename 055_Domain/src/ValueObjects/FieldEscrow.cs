/*
 * Records that carry device readings: network data usage per app over a From–To span, battery
 * state, Bluetooth state and cellular radio details. Only two members compute anything: the
 * battery health percentage and the Fahrenheit temperature. Callers must assign every required
 * member in an object initializer. As records, instances compare by value.
 */
using System;
using Domain.Enums;

namespace Domain.ValueObjects
{
    public record AppDataUsageInfo
    {
        /// <summary>
        /// Because these members are required, the caller's initializer always assigns them after
        /// the defaults are applied. So the empty string here, and the OTHER default on
        /// NetworkType, are never seen unless a caller passes them itself.
        /// </summary>
        public required string     AppId         {get;set;} = "";
        public required ulong      BytesSent     {get;set;}
        public required ulong      BytesReceived {get;set;}
        public required string     AppName       {get;set;} = "";
        public required long       From          {get;set;}
        public required long       To            {get;set;}
        public required bool       IsRoaming     {get;set;}
        public required int        Metered       {get;set;}
        public required NetworkType NetworkType  {get;set;} = NetworkType.OTHER;
    }

    public record BatteryInfo
    {
        public required int Level { get; init; }

        public required int Health { get; init; }

        public required BatteryStatus Plugged { get; init; }

        public required int DesignCapacity { get; init; }

        /// <summary>
        /// Gives Health as a rounded percentage of DesignCapacity. For example, 2850 over 3000
        /// gives 95. Any capacity of zero or less yields -1 instead, which also avoids dividing by
        /// zero.
        /// </summary>
        public int HealthLevel => DesignCapacity <= 0 ? -1 : (int)Math.Round(Health * 100.0 / DesignCapacity);

        /// <summary>电池温度（摄氏度）</summary>
        public float TemperatureC { get; set; }

        /// <summary>电池温度（华氏度）</summary>
        public float TemperatureF => TemperatureC == -1f ? -1f : TemperatureC * 1.8f + 32f;

        /// <summary>
        /// The declaration order fixes the underlying values, from NotPresent as 0 to Charging as
        /// 3. Reordering the members would change what stored or compared integers mean.
        /// </summary>
        public enum BatteryStatus { NotPresent, Discharging, Idle, Charging }
    }

    public record BluetoothInfo
    {
        public required bool IsEnabled { get; set; }
        public required bool IsConnected { get; set; }
        public required int BondedCount { get; set; }
        public required string ConnectedName { get; set; }
    }

    public record CellularInfo
    {
        /// <summary>
        /// As with the other required members, the caller's initializer overwrites this -1 default,
        /// so the default never reaches a reader.
        /// </summary>
        public required int SignalStrength { get; init; } = -1;//(电信信号强度)

        public required string Carrier { get; init; } = string.Empty;
        public required string PublicIp { get; set; } = string.Empty;
        public required string InternalIp { get; set; } = string.Empty;

        public required string Mac { get; set; } = string.Empty;//没有流量时一直等于:"02:00:00:00:00:00"

        /// <summary>默认网络类型（HSPA/LTE/EDGE 等）</summary>
        public required string DataNetworkType { get; init; } = string.Empty;

        /// <summary>电话网络类型</summary>
        public required int VoiceNetworkType { get; init; } = -1;

        /// <summary>覆盖网络类型（5G NSA 等）</summary>
        public required int OverrideNetworkType { get; init; } = -1;

        /// <summary>是否漫游</summary>
        public required bool IsRoaming { get; init; } = false;

        /// <summary>RSRP 参考信号接收功率（dBm），LTE/4G Modem 返回</summary>
        public int? RSRP { get; init; } = -1;

        /// <summary>RSRQ 参考信号接收质量（dB），LTE/4G Modem 返回</summary>
        public int? RSRQ { get; init; } = -1;

        /// <summary>SINR 信干噪比（dB），LTE Modem 返回</summary>
        public int? SINR { get; init; } = -1;

        /// <summary>Cell ID，LteCellIdentity / GsmCellIdentity 返回</summary>
        public int? CellId { get; init; } = -1;

        /// <summary>网络类型详情（NR-SA/NR-NSA/LTE 等）</summary>
        public string NetType { get; init; } = string.Empty;

        /// <summary>频带（Band 1~78）</summary>
        public string Band { get; init; } = string.Empty;
    }
}
