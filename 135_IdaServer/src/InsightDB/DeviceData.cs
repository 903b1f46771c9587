/*
 * Holds one device status record (roaming time, battery figures, free storage) read from a Dratavo
 * stream and writes it into cook_DeviceData as a DataTable row or as SQL insert text. Both writers
 * test BatteryLevel: when it equals 0xFF every battery column is left null, and only the message
 * id, roaming time and free storage carry values. Two properties land in differently named
 * columns: ChargeTypeCounts goes to ChargeCounts, and TotalDischargeTime goes to
 * TotalDischargeTime_Sec.
 */
using Ida.Server.InsightDB.Interfaces;
using Dratavo.Comm.Protocol;
using System.Data.SqlTypes;
using System.Data;
using System.Globalization;
using System.Text;

namespace Ida.Server.InsightDB;

internal sealed class DeviceData : ICookedData {
    private static readonly CultureInfo LogCulture = new("en-US");

    public required long Time { get; init; }
    public required short TimeInRoaming { get; init; }
    public required byte BatteryTemp { get; init; }
    public required short ChargePatternCounts { get; init; }
    public required short ChargeTypeCounts { get; init; }
    public required byte BatteryLevel { get; init; }
    public required byte BatteryDischarge { get; init; }
    public required int CalculatedBatteryCapacity { get; init; }
    public required short TotalDischargeTime { get; init; }
    public required int TotalFreeStorageKb { get; init; }

    /// <summary>
    /// Wire order is Int64, Int16, byte, Int16, Int16, byte, byte, Int32, Int16, Int32, which is 27
    /// bytes in all; the initializer reads them in exactly that order.
    /// </summary>
    public static DeviceData Deserialize(DratavoStreamReader reader) {
        var ddata = new DeviceData() {
            Time = reader.ReadInt64(),
            TimeInRoaming = reader.ReadInt16(),
            BatteryTemp = reader.ReadByte(),
            ChargePatternCounts = reader.ReadInt16(),
            ChargeTypeCounts = reader.ReadInt16(),
            BatteryLevel = reader.ReadByte(),
            BatteryDischarge = reader.ReadByte(),
            CalculatedBatteryCapacity = reader.ReadInt32(),
            TotalDischargeTime = reader.ReadInt16(),
            TotalFreeStorageKb = reader.ReadInt32(),
        };

        return ddata;
    }

    public string TableName => "cook_DeviceData";

    public DataColumn[] Columns => m_dataColumns;

    private static readonly DataColumn[] m_dataColumns = [
        new("MessageId", typeof(Guid)),
        new("TimeInRoaming", typeof(short)),
        new("BatteryTemp", typeof(byte)),
        new("ChargePatternCounts", typeof(short)),
        new("ChargeCounts", typeof(short)),
        new("BatteryLevel", typeof(byte)),
        new("BatteryDischarge", typeof(byte)),
        new("CalculatedBatteryCapacity", typeof(int)),
        new("TotalDischargeTime_Sec", typeof(short)),
        new("TotalFreeStorageKb", typeof(int))
    ];

    /// <summary>
    /// Example: a record with BatteryLevel 0xFF and TotalFreeStorageKb 2048 yields a row of the
    /// message id, TimeInRoaming, seven nulls, then 2048.
    /// </summary>
    public void AddToTable(DataTable table, Guid messageId) {
        if (BatteryLevel != 0xFF) {
            table.Rows.Add(new object[] {
                messageId,
                TimeInRoaming,
                BatteryTemp,
                ChargePatternCounts,
                ChargeTypeCounts,
                BatteryLevel,
                BatteryDischarge,
                CalculatedBatteryCapacity,
                TotalDischargeTime,
                TotalFreeStorageKb
            });
        }
        else {
            // object?[] lets the seven battery slots hold null; the array must stay ten long to
            // match m_dataColumns.
            table.Rows.Add(new object?[] {
                messageId,
                TimeInRoaming,
                null, // BatteryTemp
                null, // ChargePatternCounts
                null, // ChargeCounts
                null, // BatteryLevel
                null, // BatteryDischarge
                null, // CalculatedBatteryCapacity
                null, // TotalDischargeTime_Sec
                TotalFreeStorageKb
            });
        }
    }

    public long GetTime(long startTime) => Time;

    // Legacy code view
    public void AppendInsertStatement(StringBuilder sb) {
        sb.Append("insert into cook_DeviceData " +
            "([MessageId],[TimeInRoaming],[BatteryTemp],[ChargePatternCounts],[ChargeCounts],[BatteryLevel],[BatteryDischarge],[CalculatedBatteryCapacity],[TotalDischargeTime_Sec],[TotalFreeStorageKb])");
    }

    // Legacy code view
    public void AppendValue(StringBuilder sb, Guid messageId) {
        // Uses the same BatteryLevel test as AddToTable, so the SQL text and the table row agree
        // on which columns are null.
        if (BatteryLevel != 0xFF) {
            sb.AppendFormat(LogCulture, $"'{messageId}',{TimeInRoaming},{BatteryTemp},{ChargePatternCounts},{ChargeTypeCounts},{BatteryLevel},{BatteryDischarge},{CalculatedBatteryCapacity},{TotalDischargeTime},{TotalFreeStorageKb}");
        }
        else {
            // The SqlTypes Null values are formatted in place of the seven battery numbers,
            // keeping ten values in line with the column list.
            sb.AppendFormat(LogCulture, $"'{messageId}',{TimeInRoaming},{SqlByte.Null},{SqlInt16.Null},{SqlInt16.Null},{SqlByte.Null},{SqlByte.Null},{SqlInt32.Null},{SqlInt16.Null},{TotalFreeStorageKb}");
        }
    }
}
