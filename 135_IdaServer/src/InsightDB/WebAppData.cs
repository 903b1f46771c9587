namespace Ida.Server.InsightDB;

using System;
using System.Data;
using System.Globalization;
using System.Text;

using Ida.Server.InsightDB.Interfaces;

using Dratavo.Comm.Protocol;

/// <summary>
/// One web app usage record, written to cook_WebAppData.
/// </summary>
internal sealed class WebAppData : ICookedData
{
  /// <summary>
  /// Gets the time of the reading.
  /// </summary>
  public required long Time { get; init; }

  /// <summary>
  /// Gets the application unique runtime identifier (existing in WebAppRuntime table).
  /// </summary>
  public required int WebAppId { get; init; }

  /// <summary>
  /// Gets the time (in milliseconds) that the particular serving Web App was in foreground state.
  /// </summary>
  public required short ForegroundTime { get; init; }

  /// <summary>
  /// Gets the count of instances of the serving Web App being accessed (visited)
  /// by the Web App runtime wrapper.
  /// </summary>
  public required byte VisitCount { get; init; }

  /// <summary>
  /// Gets the average Time-To-Live (TTL) in milliseconds.
  /// </summary>
  public required short TtlAvg { get; init; }

  /// <summary>
  /// Gets the average Time To First Byte (TTFB) in milliseconds.
  /// </summary>
  public required short TtfbAvg { get; init; }

  public static WebAppData Deserialize(DratavoStreamReader reader)
  {
    // Initializer order is the wire order: time, app id, foreground time, visit count, TTL
    // average, TTFB average.
    return new WebAppData()
    {
      Time = reader.ReadInt64(),
      WebAppId = reader.ReadInt32(),
      ForegroundTime = reader.ReadInt16(),
      VisitCount = reader.ReadByte(),
      TtlAvg = reader.ReadInt16(),
      TtfbAvg = reader.ReadInt16(),
    };
  }

  public string TableName => "cook_WebAppData";

  public DataColumn[] Columns => TableColumns;

  /// <summary>
  /// Time is read but not stored as a column; it only feeds GetTime.
  /// </summary>
  private static readonly DataColumn[] TableColumns = [
    new DataColumn("MessageId", typeof(Guid)),
    new DataColumn("WebAppId", typeof(int)),
    new DataColumn("ForegroundTime", typeof(short)),
    new DataColumn("VisitCount", typeof(byte)),
    new DataColumn("TTLAvg", typeof(short)),
    new DataColumn("TTFBAvg", typeof(short)),
  ];

  /// <summary>
  /// Argument order must match the column array above.
  /// </summary>
  public void AddToTable(DataTable table, Guid messageId)
  {
    table.Rows.Add(
      messageId,
      this.WebAppId,
      this.ForegroundTime,
      this.VisitCount,
      this.TtlAvg,
      this.TtfbAvg);
  }

  public long GetTime(long startTime) => this.Time;

  public void AppendInsertStatement(StringBuilder sb)
  {
    sb.Append("insert into cook_WebAppData (MessageId, WebAppId, ForegroundTime, VisitCount, TTLAvg, TTFBAvg )");
  }

  /// <summary>
  /// All values are non-nullable numbers, so only the message id is quoted.
  /// </summary>
  public void AppendValue(StringBuilder sb, Guid messageId)
  {
    sb.Append(
      Culture, $"'{messageId}'," +
      $"{this.WebAppId}," +
      $"{this.ForegroundTime}," +
      $"{this.VisitCount}," +
      $"{this.TtlAvg}," +
      $"{this.TtfbAvg}");
  }

  private static readonly CultureInfo Culture = new("en-US");
}
