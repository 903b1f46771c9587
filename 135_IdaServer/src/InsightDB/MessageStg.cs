/*
 * Inserts one row describing a message into cook_Message. Commit builds a SqlCommand from
 * PrepareStatement on the caller's connection, and SqlCommandWithParameters binds the values by
 * name and runs it. The connection is neither opened nor closed here, so it must already be open
 * and stays open afterwards.
 */
namespace Ida.Server.InsightDB;

using System;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;

using Ida.Server.Utils;

internal static class MessageStg
{
  public static string SQL_STMT = "insert into cook_Message (" +
    "MessageId, McDeviceId, StartTime, DeviceTimeZoneOffset, ArrivedAt, AgentVersion)";

  public static string FMT_VALUES = "('{0}','{1}','{2}',{3},'{4}',{5}),";

  public static string PrepareStatement()
  {
    return
      """
      INSERT INTO [cook_Message]
                ([MessageId]
                      ,[McDeviceId]
                      ,[StartTime]
                      ,[DeviceTimeZoneOffset]
                      ,[AgentVersion]
                      ,[ArrivedAt]
                      )
                 VALUES
                       (@MessageId
                       ,@McDeviceId
                       ,@StartTime
                       ,@Offset
                       ,@AgentVersion
                       ,@ArrivedAt
                       )
      """;
  }

  /// <summary>
  /// Values are bound by parameter name, so the order of these calls need not match the column
  /// order in PrepareStatement. Times go out as round-trip ("o") strings in the invariant culture.
  /// ArrivedAt is the server's UTC time at binding, not a device time.
  /// </summary>
  public static Task SqlCommandWithParameters(SqlCommand cmd, Guid transactionId, string deviceId, uint flags, double offset, long agentVersion, Guid messageId, long timeStart)
  {
    cmd.Parameters.AddWithValue("@MessageId", messageId.ToString());
    cmd.Parameters.AddWithValue("@McDeviceId", deviceId);
    cmd.Parameters.AddWithValue("@StartTime", TimeConverter.UnixTimeStampToDateTime(timeStart).ToString("o", CultureInfo.InvariantCulture));
    cmd.Parameters.AddWithValue("@EndTime", TimeConverter.UnixTimeStampToDateTime(timeStart + (long)TimeSpan.FromHours(1).TotalMilliseconds).ToString("o", CultureInfo.InvariantCulture));
    cmd.Parameters.AddWithValue("@Flags", Convert.ToInt32(flags));
    cmd.Parameters.AddWithValue("@Offset", offset);
    cmd.Parameters.AddWithValue("@DeviceMessageId", transactionId.ToString());
    cmd.Parameters.AddWithValue("@ArrivedAt", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
    cmd.Parameters.AddWithValue("@AgentVersion", agentVersion);
    // The task is returned, not awaited, so the caller must await it before disposing the command.
    return cmd.ExecuteNonQueryAsync();
  }

  public static async Task Commit(Guid transactionId, string deviceId, uint flags, double offset, long agentVersion, Guid messageId, long timeStart, SqlConnection con)
  {
    {
      // The command is disposed only after the awaited insert finishes.
      using (SqlCommand cmd = new(PrepareStatement(), con))
      {
        await SqlCommandWithParameters(cmd, transactionId, deviceId, flags, offset, agentVersion, messageId, timeStart).ConfigureTaskScheduler();
      }
    }
  }
}
