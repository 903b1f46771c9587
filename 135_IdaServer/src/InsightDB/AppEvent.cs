/*
 * Carries one app event (package id, name, version, event time and type, system and browser flags,
 * storage) read from a Dratavo stream. It writes the event into cook_AppEvent as a DataTable row
 * or as SQL insert text. Time is not part of the stream: the caller passes it to Deserialize, and
 * GetTime returns it. The row puts the converted EventTime second and AppId in the PackageId
 * column, so AddToTable has to follow the order of Columns.
 */
using System.Data;
using System.Globalization;
using System.Text;
using Ida.Server.InsightDB.Interfaces;
using Ida.Server.Utils;
using Dratavo.Comm.Protocol;

namespace Ida.Server.InsightDB;

internal sealed class AppEvent : ICookedData {
    private static readonly CultureInfo LogCulture = new("en-US");

    public required long Time { get; init; }
    public required string AppId { get; init; }
    public required string AppName { get; init; }
    public required string Version { get; init; }
    public required long EventTime { get; init; }
    public required int EventType { get; init; }
    public required bool IsSystem { get; init; }
    public required bool IsBrowser { get; init; }
    public required int AppStorage { get; init; }

    /// <summary>
    /// The initializer runs top to bottom, so a null time throws ArgumentNullException before
    /// anything is read from the stream. Otherwise the reader advances by three strings, an Int64,
    /// an Int32, two booleans and an Int32.
    /// </summary>
    public static AppEvent Deserialize(DratavoStreamReader reader, long? time = null) {
        var appEvent = new AppEvent() {
            Time = time ?? throw new ArgumentNullException(nameof(time)),
            AppId = reader.ReadDratavoString(),
            AppName = reader.ReadDratavoString(),
            Version = reader.ReadDratavoString(),
            EventTime = reader.ReadInt64(),
            EventType = reader.ReadInt32(),
            IsSystem = reader.ReadBoolean(),
            IsBrowser = reader.ReadBoolean(),
            AppStorage = reader.ReadInt32(),
        };

        return appEvent;
    }

    public string TableName => "cook_AppEvent";

    public DataColumn[] Columns => m_dataColumns;

    private static readonly DataColumn[] m_dataColumns = [
        new("MessageId", typeof(Guid)),
        new("EventTime", typeof(DateTime)),
        new("PackageId", typeof(string)),
        new("EventTypeId", typeof(int)),
        new("AppName", typeof(string)),
        new("VersionName", typeof(string)),
        new("IsSystemApp", typeof(bool)),
        new("IsBrowserApp", typeof(bool)),
        new("AppStorage", typeof(int))
    ];

    /// <summary>
    /// Values are placed to match m_dataColumns. EventTime goes through UnixTimeStampToDateTime to
    /// fill the DateTime column, while the other values pass through unchanged.
    /// </summary>
    public void AddToTable(DataTable table, Guid messageId) {
        table.Rows.Add(new object[] {
            messageId,
            EventTime.UnixTimeStampToDateTime(),
            AppId,
            EventType,
            AppName,
            Version,
            IsSystem,
            IsBrowser,
            AppStorage,
        });
    }

    public long GetTime(long startTime) => Time;

    // Legacy code view
    public void AppendInsertStatement(StringBuilder sb) {
        sb.Append("insert into cook_AppEvent (" +
                  "MessageId, " +
                  "EventTime, " +
                  "PackageId, " +
                  "EventTypeId, " +
                  "AppName, " +
                  "VersionName, " +
                  "IsSystemApp, " +
                  "IsBrowserApp, " +
                  "AppStorage )");
    }

    // Legacy code view
    public void AppendValue(StringBuilder sb, Guid messageId) {
        // The strings are escaped only here, since they are not escaped when read; the booleans are
        // written as 'True' or 'False'.
        sb.Append(LogCulture, $"'{messageId}','{EventTime.UnixTimeStampToDateTime().ToString("o", CultureInfo.InvariantCulture)}',N'{AppId?.Replace("'", "''")}',{EventType},N'{AppName?.Replace("'", "''")}',N'{Version?.Replace("'", "''")}','{IsSystem}','{IsBrowser}','{AppStorage}'");
    }
}
