namespace Ida.Server.InsightDB;

using System;
using System.Data;
using System.Globalization;
using System.Text;

using Ida.Server.InsightDB.Interfaces;

using Dratavo.Comm.Protocol;

/// <summary>
/// One web app error count record, written to cook_WebAppError.
/// </summary>
internal sealed class WebAppError : ICookedData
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
  /// Gets the HTTP response code (100-999).
  /// </summary>
  public required short ErrorCode { get; init; }

  /// <summary>
  /// Gets the count of instances that the specific code being returned.
  /// </summary>
  public required byte ErrorCount { get; init; }

  public static WebAppError Deserialize(DratavoStreamReader reader)
  {
    // Initializer order is the wire order: time, app id, error code, error count.
    return new WebAppError()
    {
      Time = reader.ReadInt64(),
      WebAppId = reader.ReadInt32(),
      ErrorCode = reader.ReadInt16(),
      ErrorCount = reader.ReadByte(),
    };
  }

  public string TableName => "cook_WebAppError";

  public DataColumn[] Columns => TableColumns;

  /// <summary>
  /// Time has no column; it only feeds GetTime.
  /// </summary>
  private static readonly DataColumn[] TableColumns = [
    new DataColumn("MessageId", typeof(Guid)),
    new DataColumn("WebAppId", typeof(int)),
    new DataColumn("ErrorCode", typeof(short)),
    new DataColumn("ErrorCount", typeof(byte)),
  ];

  public void AddToTable(DataTable table, Guid messageId)
  {
    table.Rows.Add(
      messageId,
      this.WebAppId,
      this.ErrorCode,
      this.ErrorCount);
  }

  public long GetTime(long startTime) => this.Time;

  public void AppendInsertStatement(StringBuilder sb)
  {
    sb.Append("insert into cook_WebAppError (MessageId, WebAppId, ErrorCode, ErrorCount )");
  }

  /// <summary>
  /// Values follow the column list in AppendInsertStatement; only the message id is quoted.
  /// </summary>
  public void AppendValue(StringBuilder sb, Guid messageId)
  {
    sb.Append(
      Culture, $"'{messageId}'," +
      $"{this.WebAppId}," +
      $"{this.ErrorCode}," +
      $"{this.ErrorCount}");
  }

  private static readonly CultureInfo Culture = new("en-US");
}
