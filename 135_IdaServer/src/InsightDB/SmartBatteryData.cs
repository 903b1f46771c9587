namespace Ida.Server.InsightDB;

using System;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;

using Ida.Server.InsightDB.Interfaces;

using Dratavo.Comm.Protocol;

/// <summary>
/// One smart battery snapshot, read from the device stream and written to cook_SmartBatteryData.
/// </summary>
internal sealed class SmartBatteryData : ICookedData
{
  /// <summary>
  /// Gets the time at which the battery snapshot was generated.
  /// </summary>
  public required long Time { get; init; }

  /// <summary>
  /// Gets the battery identifier that is meaningful to the end
  /// user/customer and is manufacturer specific.
  /// </summary>
  public required string BatteryId { get; init; }

  /// <summary>
  /// Gets the pack discharge level in percentage (0-100).
  /// </summary>
  public required short BatteryDischargeLevel { get; init; }

  /// <summary>
  /// Gets the pack discharge time since the last battery charging.
  /// </summary>
  public required short BatteryDischargeTime { get; init; }

  /// <summary>
  /// Gets the battery charge gain as a percentage drift or increment
  /// compared to the previous pack.
  /// </summary>
  public required short BatteryChargeGain { get; init; }

  /// <summary>
  /// Gets the battery tested capacity in custom units.
  /// </summary>
  public required short CurrentCapacity { get; init; }

  /// <summary>
  /// Gets the count of the completed battery charge cycles.
  /// </summary>
  public required int ChargeCycleCnt { get; init; }

  /// <summary>
  /// Gets the charge level is the amount of the battery capacity
  /// currently stored in percentage (0-100).
  /// </summary>
  public required byte CurrentChargeLevel { get; init; }

  /// <summary>
  /// Gets the count of the battery removal events captured in the snapshot.
  /// </summary>
  public required byte? RemoveCount { get; init; }

  /// <summary>
  /// Gets the overall OEM battery health percentage (0-100).
  /// </summary>
  public required byte? OemHealthPercent { get; init; }

  public static SmartBatteryData Deserialize(DratavoStreamReader reader)
  {
    // Battery discharge is measured in percentages 0 to 100.
    var epoch = reader.ReadInt64();
    var batteryId = reader.ReadDratavoString();
    var dischargeLevel = reader.ReadInt16();
    var dischargeTime = reader.ReadInt16();
    var chargeGain = reader.ReadInt16();
    var capacity = reader.ReadInt16();
    var chargeCycleCnt = reader.ReadInt32();
    var chargeLevel = reader.ReadByte();

    // The current layout carries no removal count, so RemoveCount is always null here.
    byte? removeCount = null;
    // A zero byte means no health value was reported, so zero maps to null and any other byte is
    // taken as the health percentage.
    var unitIsPresent = reader.ReadByte();
    byte? unitHealthPercent = unitIsPresent != 0 ? unitIsPresent : null;

    return new SmartBatteryData()
    {
      Time = epoch,
      BatteryId = batteryId,
      BatteryDischargeLevel = dischargeLevel,
      BatteryDischargeTime = dischargeTime,
      BatteryChargeGain = chargeGain,
      CurrentCapacity = capacity,
      ChargeCycleCnt = chargeCycleCnt,
      CurrentChargeLevel = chargeLevel,
      RemoveCount = removeCount,
      OemHealthPercent = unitHealthPercent,
    };
  }

  /// <summary>
  /// The legacy layout ends with a removal count and has no health byte.
  /// </summary>
  public static SmartBatteryData DeserializeLegacy(DratavoStreamReader reader)
  {
    // Battery discharge is measured in percentages 0 to 100.
    return new SmartBatteryData()
    {
      Time = reader.ReadInt64(),
      BatteryId = reader.ReadDratavoString(),
      BatteryDischargeLevel = reader.ReadInt16(),
      BatteryDischargeTime = reader.ReadInt16(),
      BatteryChargeGain = reader.ReadInt16(),
      CurrentCapacity = reader.ReadInt16(),
      ChargeCycleCnt = reader.ReadInt32(),
      CurrentChargeLevel = reader.ReadByte(),
      RemoveCount = reader.ReadByte(),
      OemHealthPercent = null,
    };
  }

  public string TableName => "cook_SmartBatteryData";

  public DataColumn[] Columns => TableColumns;

  /// <summary>
  /// RemoveCount and Time have no column and are never written.
  /// </summary>
  private static readonly DataColumn[] TableColumns = [
    new DataColumn("MessageId", typeof(Guid)),
    new DataColumn("mfgBatteryId", typeof(string)),
    new DataColumn("BatteryDischargeLevel", typeof(short)),
    new DataColumn("BatteryDischargeTime", typeof(short)),
    new DataColumn("BatteryChargeGain", typeof(short)),
    new DataColumn("CurrentCapacity", typeof(short)),
    new DataColumn("ChargeCycleCnt", typeof(int)),
    new DataColumn("CurrentChargeLevel", typeof(byte)),
    new DataColumn("HlthPcnt", typeof(byte)),
  ];

  public void AddToTable(DataTable table, Guid messageId)
  {
    table.Rows.Add(
      messageId,
      this.BatteryId,
      this.BatteryDischargeLevel,
      this.BatteryDischargeTime,
      this.BatteryChargeGain,
      this.CurrentCapacity,
      this.ChargeCycleCnt,
      this.CurrentChargeLevel,
      this.OemHealthPercent);
  }

  public long GetTime(long startTime) => this.Time;

  public void AppendInsertStatement(StringBuilder sb)
  {
    sb.Append("insert into cook_SmartBatteryData (MessageId, MfgBatteryId,BatteryDischargeLevel," +
      "BatteryDischargeTime,BatteryChargeGain,CurrentCapacity,ChargeCycleCnt,CurrentChargeLevel,HlthPcnt)");
  }

  public void AppendValue(StringBuilder sb, Guid messageId)
  {
    // Quotes in the battery id are doubled so the id stays inside its N'' literal; a null id
    // becomes an empty string.
    sb.Append(Culture, $"'{messageId}'," +
      $"N'{this.BatteryId?.Replace("'", "''")}'," +
      $"'{this.BatteryDischargeLevel}'," +
      $"{this.BatteryDischargeTime}," +
      $"'{this.BatteryChargeGain}'," +
      $"'{this.CurrentCapacity}'," +
      $"'{this.ChargeCycleCnt}'," +
      $"'{this.CurrentChargeLevel}'," +
      $"{(this.OemHealthPercent != null ? (SqlByte)this.OemHealthPercent : SqlByte.Null)}");
  }

  private static readonly CultureInfo Culture = new("en-US");
}
