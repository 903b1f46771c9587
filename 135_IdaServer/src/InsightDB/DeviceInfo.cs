/*
 * Holds one device's hardware and OS details, reads them from a protocol stream, and inserts them
 * as one row into cook_DeviceInfo. DeSerialize fills the properties in a fixed wire order. Commit
 * builds a command from PrepareStatement's SQL on the caller's connection, binds values through
 * SqlCommandWithParameters and awaits the insert. The JSON property names let the same object also
 * be serialized as JSON.
 */
using System;
using System.Text.Json.Serialization;
using Dratavo.Comm.Protocol;
using Microsoft.Data.SqlClient;

namespace Ida.Server.InsightDB
{
    // Represents basic device information reported by an DorriRo Agent.
    internal sealed class DeviceInfo
    {
        // Device model name.
        [JsonPropertyName("model")]
        public string Model { get; set; }

        // Device manufacturer name.
        [JsonPropertyName("manufacturer")]
        public string Manufacturer { get; set; }

        // Cellular carrier/network provider name.
        [JsonPropertyName("carrier")]
        public string Carrier { get; set; }

        // Internal storage capacity.
        [JsonPropertyName("internalStorage")]
        public long InternalStorage { get; set; }

        // System storage capacity.
        [JsonPropertyName("systemStorage")]
        public long SystemStorage { get; set; }

        // Battery capacity in milliampere-hours (mAh).
        [JsonPropertyName("batterySize")]
        public int BatterySize { get; set; }

        // Operating system version string.
        [JsonPropertyName("osVersion")]
        public string OsVersion { get; set; }

        /// <summary>
        /// Reads fields in stream order, which differs from declaration order: OsVersion comes
        /// before BatterySize, so reordering these reads would misalign every value after them.
        /// </summary>
        public static DeviceInfo DeSerialize(DratavoStreamReader reader)
        {
            return new DeviceInfo
            {
                Model = reader.ReadDratavoString(),
                Manufacturer = reader.ReadDratavoString(),
                Carrier = reader.ReadDratavoString(),
                InternalStorage = reader.ReadInt64(),
                SystemStorage = reader.ReadInt64(),
                OsVersion = reader.ReadDratavoString(),
                BatterySize = reader.ReadInt32(),
            };
        }

        public static string PrepareStatement()
        {
            return @"INSERT INTO [dbo].[cook_DeviceInfo]
                       ([MessageId]
                       ,[Model]
                       ,[Manufacturer]
                       ,[CellularCarrier]
                       ,[InternalStorage]
                       ,[SystemStorage]
                       ,[BatteryCapacity_mAh]
                       ,[OSVersion])
                 VALUES
                       (@MessageId
                       ,@Model
                       ,@Manufacturer
                       ,@CellularCarrier
                       ,@InternalStorage
                       ,@SystemStorage
                       ,@BatteryCapacity_mAh
                       ,@OSVersion)";
        }

        public static System.Threading.Tasks.Task SqlCommandWithParameters(SqlCommand cmd, Guid messageId, string deviceId, DeviceInfo deviceInfo)
        {
            // The message GUID is bound as its string form, not as a uniqueidentifier value.
            cmd.Parameters.AddWithValue("@MessageId", messageId.ToString());
            cmd.Parameters.AddWithValue("@Model", deviceInfo.Model);
            cmd.Parameters.AddWithValue("@Manufacturer", deviceInfo.Manufacturer);
            cmd.Parameters.AddWithValue("@CellularCarrier", deviceInfo.Carrier);
            cmd.Parameters.AddWithValue("@InternalStorage", deviceInfo.InternalStorage);
            cmd.Parameters.AddWithValue("@SystemStorage", deviceInfo.SystemStorage);
            cmd.Parameters.AddWithValue("@OSVersion", deviceInfo.OsVersion);
            cmd.Parameters.AddWithValue("@BatteryCapacity_mAh", deviceInfo.BatterySize);

            // Returns the pending execution without awaiting it, so the caller must await it
            // before the command is disposed.
            return cmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// The connection must already be open; it belongs to the caller and is left open here,
        /// while the command is disposed only after the awaited insert finishes.
        /// </summary>
        public static async System.Threading.Tasks.Task Commit(Guid messageId, string deviceId, SqlConnection con, DeviceInfo deviceInfo)
        {
            using (var cmd = new SqlCommand(PrepareStatement(), con))
            {
                await DeviceContextManagerExtensions.ConfigureTaskScheduler(SqlCommandWithParameters(cmd, messageId, deviceId, deviceInfo));
            }
        }

    }
}
