/*
 * Passes a VPN payload string unchanged to the landanix_WriteVpn stored procedure on a connection
 * opened and disposed within each call.
 */
namespace Ida.Server.InsightDB;

using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

internal static class VpnStatsData
{
  public static async Task Insert(string payload, string sqlConnectionString)
  {
    using (SqlConnection con = new(sqlConnectionString))
    {
      con.Open();
      using (SqlCommand cmd = new("landanix_WriteVpn", con))
      {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        // A timeout of 0 lets the procedure run without limit.
        cmd.CommandTimeout = 0;
        cmd.Parameters.AddWithValue("@vpnData", payload);
        await cmd.ExecuteNonQueryAsync().ConfigureTaskScheduler();
      }
    }
  }
}
