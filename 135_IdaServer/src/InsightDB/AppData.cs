/*
 * Holds one per-app usage record (time, numeric app id, connection type, foreground time, visit
 * count, download and upload) read from a Dratavo stream. It writes the record into cook_AppListed
 * either as a DataTable row keyed by a message Guid or as SQL insert text. Columns, AddToTable and
 * the insert statement list the same seven columns in the same order, so a change to one has to be
 * made in all three.
 */
using System.Data;
using System.Globalization;
using System.Text;
using Ida.Server.InsightDB.Interfaces;
using Dratavo.Comm.Protocol;

namespace Ida.Server.InsightDB;

internal sealed class AppData : ICookedData {
    private static readonly CultureInfo LogCulture = new("en-US");

    public long Time { get; set; }

    public int AppId { get; set; }

    public byte ConnectionTypeId { get; set; }

    public short ForegroundTime { get; set; }

    public byte VisitCount { get; set; }

    public int Download { get; set; }

    public int Upload { get; set; }

    /// <summary>
    /// Reads past one legacy record so the reader lands on whatever follows: an Int64, a string,
    /// two bytes, an Int16, a byte and two Int32 values. Nothing read is kept, so the returned
    /// object has every property at its default.
    /// </summary>
    public static AppData DeserializeLegacy(DratavoStreamReader reader) {
        reader.ReadInt64(); // time
        reader.ReadDratavoString().Replace("'", "''");
        reader.ReadByte();
        reader.ReadByte();
        reader.ReadInt16();
        reader.ReadByte();
        reader.ReadInt32();
        reader.ReadInt32();

        return new AppData();
    }

    /// <summary>
    /// The initializer reads in property order, which is the wire order: 8 + 4 + 1 + 2 + 1 + 4 + 4
    /// = 24 bytes per record.
    /// </summary>
    public static AppData Deserialize(DratavoStreamReader reader) {
        return new AppData() {
            Time = reader.ReadInt64(),
            AppId = reader.ReadInt32(),
            ConnectionTypeId = reader.ReadByte(),
            ForegroundTime = reader.ReadInt16(),
            VisitCount = reader.ReadByte(),
            Download = reader.ReadInt32(),
            Upload = reader.ReadInt32()
        };
    }

    public string TableName => "cook_AppListed";

    public DataColumn[] Columns => m_dataColumns;

    private static readonly DataColumn[] m_dataColumns = [
        new("MessageId", typeof(Guid)),
        new("AppId", typeof(int)),
        new("ConnectionTypeid", typeof(byte)),
        new("ForegroundTime", typeof(short)),
        new("VisitCount", typeof(byte)),
        new("Download", typeof(int)),
        new("Upload", typeof(int))
    ];

    public void AddToTable(DataTable table, Guid messageId) {
        table.Rows.Add(new object[] {
            messageId,
            AppId,
            ConnectionTypeId,
            ForegroundTime,
            VisitCount,
            Download,
            Upload
        });
    }

    /// <summary>
    /// The startTime argument is not used; the record's own Time is returned.
    /// </summary>
    public long GetTime(long startTime) => Time;

    // Legacy code view
    public void AppendInsertStatement(StringBuilder sb) {
        sb.Append("insert into cook_AppListed (" +
                  "MessageId, " +
                  "AppId, " +
                  "ConnectionTypeid, " +
                  "ForegroundTime, " +
                  "VisitCount, " +
                  "Download, " +
                  "Upload )");
    }

    // Legacy code view
    public void AppendValue(StringBuilder sb, Guid messageId) {
        sb.Append(LogCulture, $"'{messageId}',N'{AppId}',{ConnectionTypeId},{ForegroundTime},{VisitCount},{Download},{Upload}");
    }
}
