namespace Ida.Server.InsightDB;

using System;
using System.Data;
using System.Data.SqlTypes;
using System.Dynamic;
using System.Globalization;
using System.Text;

using Ida.Server.InsightDB.Interfaces;
using Ida.Server.Utils;

using Dratavo.Comm.Protocol;

/// <summary>
/// One location and signal reading, read from the device stream and written as one Cook_Location
/// row or as SQL values text.
/// </summary>
internal sealed class Location : ICookedData
{
  /// <summary>
  /// Gets the utc time of the data reading.
  /// </summary>
  public long ReadingTime { get; private set; }

  /// <summary>
  /// Gets the Latitude.
  /// </summary>
  public double? Latitude { get; private set; }

  /// <summary>
  /// Gets the Longitude.
  /// </summary>
  public double? Longitude { get; private set; }

  /// <summary>
  /// Gets the network type.
  /// </summary>
  public byte? NetworkTypeId { get; private set; }

  /// <summary>
  /// Gets the gsm signal strength.
  /// </summary>
  public byte? CellularSignalStrength { get; private set; }

  /// <summary>
  /// Gets the WWAN roaming status.
  /// </summary>
  public int? IsRoaming { get; private set; }

  /// <summary>
  /// Gets the Signal to Noise Ratio of the wireless signal.
  /// </summary>
  public byte? Snr { get; private set; }

  /// <summary>
  /// Get the Reference Signal Received Quality of the wireless signal.
  /// </summary>
  public byte? Rsrq { get; private set; }

  /// <summary>
  /// Gets the number of dropped calls.
  /// </summary>
  public byte? DropCnt { get; private set; }

  /// <summary>
  /// Gets the band frequency id.
  /// </summary>
  public byte? FreqBandId { get; private set; }

  /// <summary>
  /// Gets the wireless access point hash key.
  /// </summary>
  public short? WifiHashKey { get; private set; }

  /// <summary>
  /// Gets the WLAN signal strength.
  /// </summary>
  public byte? WifiStrength { get; private set; }

  /// <summary>
  /// Deserialize the data from the given stream reader.
  /// </summary>
  /// <param name="reader">DratavoStreamReader.</param>
  /// <returns>Location.</returns>
  public static Location Deserialize(DratavoStreamReader reader)
  {
    // Field order is the wire format: reading time, then optional position, optional cellular
    // block, drop count, optional Wi-Fi block. Reordering any read shifts every later field.
    var data = new Location
    {
      ReadingTime = reader.ReadInt64(),
    };

    // Each block is preceded by a presence flag; when the flag is false the block's bytes are
    // absent and its properties stay null.
    if (reader.ReadBoolean())
    {
      data.Latitude = reader.ReadDouble();
      data.Longitude = reader.ReadDouble();
    }

    if (reader.ReadBoolean())
    {
      data.NetworkTypeId = reader.ReadByte();
      data.CellularSignalStrength = reader.ReadByte();
      // The roaming flag is stored as 1 or 0 because the IsRoaming column is typed int.
      data.IsRoaming = reader.ReadBoolean() ? 1 : 0;
      data.Snr = reader.ReadByte();
      data.Rsrq = reader.ReadByte();
      data.FreqBandId = reader.ReadByte();
    }

    // The drop count is always present, outside any flagged block, so it is never null after this
    // method.
    data.DropCnt = reader.ReadByte();

    if (reader.ReadBoolean())
    {
      data.WifiHashKey = reader.ReadInt16();
      data.WifiStrength = reader.ReadByte();
    }

    return data;
  }

  /// <summary>
  /// Deserialize the legacy data from the given stream reader.
  /// </summary>
  /// <param name="reader">DratavoStreamReader.</param>
  /// <returns>Location.</returns>
  public static Location DeserializeLegacy(DratavoStreamReader reader)
  {
    // The legacy layout always carries latitude and longitude, has no SNR, RSRQ or band fields,
    // and no drop count, so those stay null.
    var data = new Location
    {
      ReadingTime = reader.ReadInt64(),
      Latitude = reader.ReadDouble(),
      Longitude = reader.ReadDouble(),
    };

    if (reader.ReadBoolean())
    {
      data.NetworkTypeId = reader.ReadByte();
      data.CellularSignalStrength = reader.ReadByte();
      data.IsRoaming = reader.ReadBoolean() ? 1 : 0;
    }

    // The string and the 64-bit value in the legacy Wi-Fi block are read only to advance the
    // stream; only the strength is kept, so WifiHashKey stays null.
    if (reader.ReadBoolean())
    {
      reader.ReadDratavoString();
      reader.ReadInt64();
      data.WifiStrength = reader.ReadByte();
    }

    return data;
  }

  public string TableName => "Cook_Location";

  public DataColumn[] Columns => Columns_;

  /// <summary>
  /// Column order must match the argument order in AddToTable and the column list in
  /// AppendInsertStatement.
  /// </summary>
  private static readonly DataColumn[] Columns_ =
    [
      new DataColumn("MessageId", typeof(Guid)),
      new DataColumn("LastReadingTime", typeof(DateTime)),
      new DataColumn("Latitude", typeof(double)),
      new DataColumn("Longitude", typeof(double)),
      new DataColumn("NetworkTypeId", typeof(byte)),
      new DataColumn("SignalStrength", typeof(byte)),
      new DataColumn("IsRoaming", typeof(int)),
      new DataColumn("SNR", typeof(byte)),
      new DataColumn("RSRQ", typeof(byte)),
      new DataColumn("DropCnt", typeof(byte)),
      new DataColumn("FreqBandId", typeof(byte)),
      new DataColumn("DevApId", typeof(short)),
      new DataColumn("WiFiSignalStrength", typeof(byte)),
    ];

  public void AddToTable(DataTable table, Guid messageId)
  {
    table.Rows.Add(messageId,
      TimeConverter.UnixTimeStampToDateTime(this.ReadingTime),
      this.Latitude,
      this.Longitude,
      this.NetworkTypeId,
      this.CellularSignalStrength,
      this.IsRoaming,
      this.Snr,
      this.Rsrq,
      this.DropCnt,
      this.FreqBandId,
      this.WifiHashKey,
      this.WifiStrength
      );
  }

  /// <summary>
  /// Rounds the reading time down to the start of its hour in milliseconds; for example 7,250,000
  /// becomes 7,200,000. The startTime argument is not used.
  /// </summary>
  public long GetTime(long startTime) => this.ReadingTime - (this.ReadingTime % (1000 * 60 * 60));

  public void AppendInsertStatement(StringBuilder sb)
  {
    sb.Append("insert into Cook_Location (MessageId,LastReadingTime,Latitude,Longitude,NetworkTypeId,"
      + "SignalStrength,IsRoaming,SNR,RSRQ,DropCnt,FreqBandId,DevApId,WiFiSignalStrength)");
  }

  public void AppendValue(StringBuilder sb, Guid messageId) => sb.Append(this.FormatValues(messageId));

  public string FormatValues(Guid messageId)
  {
    // Forces a dot decimal separator so latitude and longitude render as valid SQL numbers.
    Culture.NumberFormat.NumberDecimalSeparator = ".";
    // A null position renders as the text of SqlDouble.Null and is emitted unquoted.
    string latitude = SqlDouble.Null.ToString();
    string longitude = SqlDouble.Null.ToString();
    if (this.Latitude != null)
    {
      latitude = ((double)this.Latitude).ToString(Culture);
    }

    if (this.Longitude != null)
    {
      longitude = ((double)this.Longitude).ToString(Culture);
    }

    var ci = Culture;
    var fmt = ValFormat;
    var args = new object[]
    {
      messageId,
      TimeConverter.UnixTimeStampToDateTime(this.ReadingTime).ToString("o", CultureInfo.InvariantCulture),
      latitude,
      longitude,
      this.NetworkTypeId != null ? (SqlByte)this.NetworkTypeId : SqlByte.Null,
      this.CellularSignalStrength != null ? (SqlByte)this.CellularSignalStrength : SqlByte.Null,
      this.IsRoaming != null ? (SqlInt32)this.IsRoaming : SqlInt32.Null,
      this.Snr != null ? (SqlByte)this.Snr : SqlByte.Null,
      this.Rsrq != null ? (SqlByte)this.Rsrq : SqlByte.Null,
      this.DropCnt != null ? (SqlByte)this.DropCnt : SqlByte.Null,
      this.FreqBandId != null ? (SqlByte)this.FreqBandId : SqlByte.Null,
      this.WifiHashKey != null ? (SqlInt16)this.WifiHashKey : SqlInt16.Null,
      this.WifiStrength != null ? (SqlByte)this.WifiStrength : SqlByte.Null,
    };

    // Only the message id and timestamp are quoted in the format; every other value is inserted as
    // a bare number or null literal.
    return string.Format(ci, fmt, args);
  }

  private static readonly CultureInfo Culture = new("en-US");
  private static string ValFormat = "'{0}','{1}',{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}";
}
