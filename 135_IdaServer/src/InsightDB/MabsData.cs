namespace Ida.Server.InsightDB;

using System;
using System.Data;
using System.Globalization;
using System.Text;

using Ida.Server.InsightDB.Interfaces;
using Ida.Server.Utils;

using Dratavo.Comm.Protocol;

/// <summary>
/// One battery statistics record, read from the device stream and written to cook_BatteryRaw.
/// </summary>
internal sealed class MabsData : ICookedData
{
  /// <summary>
  /// Gets or sets the UTC time.
  /// </summary>
  public long Time { get; set; }

  /// <summary>
  /// Gets or sets the id of the device battery.
  /// </summary>
  public short DevBatteryId { get; set; }

  /// <summary>
  /// Gets utc time of the event.
  /// </summary>
  public long EventTime { get; init; }

  /// <summary>
  /// Gets or sets battery level percent.
  /// </summary>
  public byte BatteryLevel { get; set; }

  /// <summary>
  /// Gets or sets the charging current aggregate throughout the hour.
  /// </summary>
  public long SumChargeCurrent { get; set; }

  /// <summary>
  /// Gets or sets the discharging current aggregate throughout the hour.
  /// </summary>
  public long SumDischargeCurrent { get; set; }

  /// <summary>
  /// Gets or sets the count of the device being in a state of charge.
  /// </summary>
  public int ChargeCount { get; set; }

  /// <summary>
  /// Gets or sets the count of the device being in the discharging state.
  /// </summary>
  public int DischargeCount { get; set; }

  /// <summary>
  /// Gets or sets the count of the device screen getting turned on.
  /// </summary>
  public int ScreenOnCount { get; set; }

  /// <summary>
  /// Gets or sets the battery voltage.
  /// </summary>
  public short BatteryVoltage { get; set; }

  /// <summary>
  /// Gets or sets the battery temperature reading.
  /// </summary>
  public short BatteryTemp { get; set; }

  public static MabsData Deserialize(DratavoStreamReader reader)
  {
    // Property initializers run in order, so this list is also the wire order of the fields.
    return new MabsData()
    {
      Time = reader.ReadInt64(),
      DevBatteryId = reader.ReadInt16(),
      EventTime = reader.ReadInt64(),
      BatteryLevel = reader.ReadByte(),
      SumChargeCurrent = reader.ReadInt64(),
      SumDischargeCurrent = reader.ReadInt64(),
      ChargeCount = reader.ReadInt32(),
      DischargeCount = reader.ReadInt32(),
      ScreenOnCount = reader.ReadInt32(),
      BatteryVoltage = reader.ReadInt16(),
      BatteryTemp = reader.ReadInt16(),
    };
  }

  public string TableName => "cook_BatteryRaw";

  public DataColumn[] Columns => WifiColumns;

  /// <summary>
  /// Time is read from the stream but has no column; it only feeds GetTime.
  /// </summary>
  private static readonly DataColumn[] WifiColumns = [
    new DataColumn("MessageId", typeof(Guid)),
    new DataColumn("devBatteryId", typeof(short)),
    new DataColumn("eventTime", typeof(DateTime)),
    new DataColumn("batteryLevel", typeof(byte)),
    new DataColumn("sumChargeCurrent", typeof(long)),
    new DataColumn("sumDischargeCurrent", typeof(long)),
    new DataColumn("chargeCount", typeof(int)),
    new DataColumn("dischargeCount", typeof(int)),
    new DataColumn("screenOnCount", typeof(int)),
    new DataColumn("batteryVoltage", typeof(short)),
    new DataColumn("batteryTemp", typeof(short)),
  ];

  /// <summary>
  /// Argument order must match the column array above.
  /// </summary>
  public void AddToTable(DataTable table, Guid messageId)
  {
    table.Rows.Add(
      messageId,
      this.DevBatteryId,
      TimeConverter.UnixTimeStampToDateTime(this.EventTime),
      this.BatteryLevel,
      this.SumChargeCurrent,
      this.SumDischargeCurrent,
      this.ChargeCount,
      this.DischargeCount,
      this.ScreenOnCount,
      this.BatteryVoltage,
      this.BatteryTemp);
  }

  public long GetTime(long startTime) => this.Time;

  public void AppendInsertStatement(StringBuilder sb)
  {
    sb.Append("insert into cook_BatteryRaw (MessageId, DevBatteryId, EventTime, BatteryLevel, " +
      "SumChargeCurrent, SumDischargeCurrent, ChargeCount, DischargeCount, ScreenOnCount, " +
      "BatteryVoltage, BatteryTemp)");
  }

  /// <summary>
  /// All values are non-nullable numbers, so only the message id and event time need quoting.
  /// </summary>
  public void AppendValue(StringBuilder sb, Guid messageId)
  {
    sb.Append(
      Culture,
      $"'{messageId}'," +
      $"{this.DevBatteryId}," +
      $"'{TimeConverter.UnixTimeStampToDateTime(this.EventTime).ToString("o", CultureInfo.InvariantCulture)}'," +
      $"{this.BatteryLevel}," +
      $"{this.SumChargeCurrent}," +
      $"{this.SumDischargeCurrent}," +
      $"{this.ChargeCount}," +
      $"{this.DischargeCount}," +
      $"{this.ScreenOnCount}," +
      $"{this.BatteryVoltage}," +
      $"{this.BatteryTemp}");
  }

  private static readonly CultureInfo Culture = new("en-US");
}
