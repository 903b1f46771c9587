/*
 * Carries usage figures for an app named by a package string rather than a numeric id. The figures
 * are read from a Dratavo stream in one of two layouts and written into cook_AppUnListed as a
 * DataTable row or as SQL insert text. Connection type is not among the columns, and neither
 * reader fills it.
 */
using System.Data;
using System.Globalization;
using System.Text;
using Ida.Server.InsightDB.Interfaces;
using Dratavo.Comm.Protocol;

namespace Ida.Server.InsightDB;

internal sealed class AppUnlistedData : ICookedData {
    private static readonly CultureInfo LogCulture = new("en-US");

    public long Time { get; set; }

    public string? PackageId { get; set; }

    public byte ConnectionTypeId { get; set; }

    public int ForegroundTime { get; set; }

    public byte VisitCount { get; set; }

    public int Download { get; set; }

    public int Upload { get; set; }

    /// <summary>
    /// Legacy layout: ForegroundTime arrives as an Int16 widened to int, so a stored -1 stays -1
    /// and the record takes 8 + string + 2 + 1 + 4 + 4 bytes.
    /// </summary>
    public static AppUnlistedData DeserializeLegacy(DratavoStreamReader reader) {
        return new AppUnlistedData() {
            Time = reader.ReadInt64(),
            PackageId = reader.ReadDratavoString(),
            ForegroundTime = reader.ReadInt16(),
            VisitCount = reader.ReadByte(),
            Download = reader.ReadInt32(),
            Upload = reader.ReadInt32(),
        };
    }

    /// <summary>
    /// Differs from the legacy layout only in ForegroundTime, which takes four bytes instead of
    /// two; using the wrong reader shifts every later field.
    /// </summary>
    public static AppUnlistedData Deserialize(DratavoStreamReader reader) {
        return new AppUnlistedData() {
            Time = reader.ReadInt64(),
            PackageId = reader.ReadDratavoString(),
            ForegroundTime = reader.ReadInt32(),
            VisitCount = reader.ReadByte(),
            Download = reader.ReadInt32(),
            Upload = reader.ReadInt32(),
        };
    }

    public string TableName => "cook_AppUnListed";

    public DataColumn[] Columns => m_dataColumns;

    private static readonly DataColumn[] m_dataColumns = [
        new("MessageId", typeof(Guid)),
        new("PackageId", typeof(string)),
        new("ForegroundTime", typeof(int)),
        new("VisitCount", typeof(byte)),
        new("Download", typeof(int)),
        new("Upload", typeof(int))
    ];

    /// <summary>
    /// object?[] lets a null PackageId be passed into the row.
    /// </summary>
    public void AddToTable(DataTable table, Guid messageId) {
        table.Rows.Add(new object?[] {
            messageId,
            PackageId,
            ForegroundTime,
            VisitCount,
            Download,
            Upload
        });
    }

    public long GetTime(long startTime) => Time;

    // Legacy code view
    public void AppendInsertStatement(StringBuilder sb) {
        sb.Append("insert into cook_AppUnListed (" +
                  "MessageId, " +
                  "PackageId, " +
                  "ForegroundTime, " +
                  "VisitCount, " +
                  "Download, " +
                  "Upload )");
    }

    // Legacy code view
    public void AppendValue(StringBuilder sb, Guid messageId) {
        // The package id has its single quotes doubled before it is placed inside N'...'; a null
        // id yields N''.
        sb.Append(LogCulture, $"'{messageId}',N'{PackageId?.Replace("'", "''")}',{ForegroundTime},{VisitCount},{Download},{Upload}");
    }
}
