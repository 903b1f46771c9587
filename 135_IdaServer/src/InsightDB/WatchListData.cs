/*
 * Writes watch-list topic events through the landanix_WriteWlEvent stored procedure, on a
 * connection opened and disposed within each Insert.
 */
namespace Ida.Server.InsightDB;

using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Threading.Tasks;

using Ida.Server.Utils;

using Landanix.Contracts;

internal static class WatchListData
{
  public static async Task Insert(WatchListMessage watchList, string sqlConnectionString)
  {
    using (SqlConnection con = new(sqlConnectionString))
    {
      con.Open();
      using (SqlCommand cmd = new("landanix_WriteWlEvent", con))
      {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        // Every row shares the message time, converted once to a round-trip ("o") string.
        var date = TimeConverter.UnixTimeStampToDateTime(watchList.Time).ToString("o", CultureInfo.InvariantCulture);
        foreach (WatchList wl in watchList.WList)
        {
          var wlId = wl.WatchListId;
          // One procedure call runs per topic of each watch list, so an empty WList or TopicList
          // makes no calls.
          foreach (TopicList topic in wl.TopicList)
          {
            // this writer would reuse the command configuration
            cmd.Parameters.Clear();

            cmd.Parameters.AddWithValue("@McDeviceId", watchList.DeviceId);
            cmd.Parameters.AddWithValue("@wlId", wlId);
            cmd.Parameters.AddWithValue("@tId", topic.TopicId);
            cmd.Parameters.AddWithValue("@enter", topic.Entry);
            cmd.Parameters.AddWithValue("@eventTime", date);
            // Each call is awaited before the next, so rows go out one at a time in list order.
            await cmd.ExecuteNonQueryAsync().ConfigureTaskScheduler();
          }
        }
      }
    }
  }
}
