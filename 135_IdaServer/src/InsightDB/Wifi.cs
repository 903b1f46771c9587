/*
 * Wifi reads one Wi-Fi record from a binary stream and writes it out in one of two ways: as a
 * DataTable row, or as SQL insert text. The row and value order follow the columns array.
 * TimeStart is only exposed through GetTime and is never stored.
 */
namespace Ida.Server.InsightDB;

using System.Data;
using System.Globalization;
using System.Text;
using Dratavo.Comm.Protocol;
using Ida.Server.InsightDB.Interfaces;

internal sealed class Wifi : ICookedData
{
    private static readonly CultureInfo culture = new("en-US");
    /// <summary>
    /// The column order must match the object array in AddToTable, because rows are added by
    /// position.
    /// </summary>
    private static readonly DataColumn[] columns = new[]
    {
        new DataColumn("MessageId", typeof(Guid)),
        new DataColumn("DevApId", typeof(short)),
        new DataColumn("WiFiSignalStrength", typeof(byte)),
        new DataColumn("ConnectionTime", typeof(short)),
        new DataColumn("DisconnectCount", typeof(short))
    };

    public long TimeStart { get; private set; }
    public short DevApId { get; private set; }
    public byte WiFiSignalStrength { get; private set; }
    public short ConnectionTime { get; private set; }
    public short DisconnectCount { get; private set; }

    /// <summary>
    /// The read order is the record layout, so reordering these reads shifts every later field.
    /// </summary>
    public static Wifi Deserialize(DratavoStreamReader reader)
    {
        return new Wifi
        {
            TimeStart = reader.ReadInt64(),
            DevApId = reader.ReadInt16(),
            WiFiSignalStrength = reader.ReadByte(),
            ConnectionTime = reader.ReadInt16(),
            DisconnectCount = reader.ReadInt16()
        };
    }

    public string TableName => "Cook_Wifi";
    public DataColumn[] Columns => columns;
    public void AddToTable(DataTable table, Guid messageId)
    {
        table.Rows.Add(new object[]
        {
            messageId, DevApId, WiFiSignalStrength, ConnectionTime, DisconnectCount
        });
    }

    /// <summary>
    /// startTime is ignored, and the record's own TimeStart is returned as it was read.
    /// </summary>
    public long GetTime(long startTime) { return TimeStart; }

    /// <summary>
    /// This writes only the column list, with no VALUES. The caller must append the text from
    /// AppendValue.
    /// </summary>
    public void AppendInsertStatement(StringBuilder sb)
    {
        sb.Append("insert into Cook_Wifi (MessageId,DevApId,WiFiSignalStrength,ConnectionTime,DisconnectCount)");
    }

    public void AppendValue(StringBuilder sb, Guid messageId)
    {
        // The fixed culture keeps number text independent of the server's culture. For example,
        // DevApId 3, strength 70, time 120 and count 2 give "'<guid>',3,70,120,2".
        sb.Append(culture, $"'{messageId}',{DevApId},{WiFiSignalStrength},{ConnectionTime},{DisconnectCount}");
    }
}
