namespace Ida.Server.InsightDB;

using System.Data;
using System.Globalization;
using System.Text;
using Dratavo.Comm.Protocol;
using Ida.Server.InsightDB.Interfaces;

internal sealed class WifiInfo : ICookedData
{
    private static readonly CultureInfo culture = new("en-US");
    private static readonly DataColumn[] columns = new[]
    {
        new DataColumn("MessageId", typeof(Guid)),
        new DataColumn("DevApId", typeof(short)),
        new DataColumn("SSID", typeof(string)),
        new DataColumn("BSSID", typeof(byte[])),
        new DataColumn("IsMetered", typeof(bool)),
        new DataColumn("FreqBandId", typeof(byte))
    };

    public required long TimeStart { get; init; }
    public required short DevApId { get; init; }
    public required string Ssid { get; init; }
    public required byte[] Bssid { get; init; }
    public required bool IsMetered { get; init; }
    public required byte FreqBandId { get; init; }

    public static WifiInfo Deserialize(DratavoStreamReader reader)
    {
        // The BSSID is a fixed 6 bytes, so the string before it must consume exactly its own
        // length. TimeStart is kept as read, as in the other records.
        return new WifiInfo
        {
            TimeStart = reader.ReadInt64(),
            DevApId = reader.ReadInt16(),
            Ssid = reader.ReadDratavoString(),
            Bssid = reader.ReadBytes(6),
            IsMetered = reader.ReadBoolean(),
            FreqBandId = reader.ReadByte(),
        };
    }

    public string TableName => "cook_WifiInfo";
    public DataColumn[] Columns => columns;

    public void AddToTable(DataTable table, Guid messageId)
    {
        // Quotes are kept as-is here, so the table row holds the same SSID text as the SQL
        // literal path.
        table.Rows.Add(new object[]
        {
           messageId, DevApId, Ssid, Bssid, IsMetered, FreqBandId
        });
    }

    public long GetTime(long startTime) => TimeStart;

    public void AppendInsertStatement(StringBuilder sb) => sb.Append("insert into cook_WifiInfo (MessageId, DevApId,SSID,BSSID,IsMetered,FreqBandId)");

    public void AppendValue(StringBuilder sb, Guid messageId)
    {
        // A null SSID becomes SQL NULL, and single quotes are doubled. The BSSID becomes a hex
        // literal, e.g. bytes 0A-1B-2C-3D-4E-5F give 0x0A1B2C3D4E5F. The bool is written as 1 or
        // 0.
        sb.Append(culture, $"'{messageId}',{DevApId},{(Ssid == null ? "NULL" : "'" + Ssid.Replace("'", "''") + "'")},{"0x" + BitConverter.ToString(Bssid).Replace("-", "")},{(IsMetered ? 1 : 0)},{FreqBandId}");
    }
}
