/*
 * Writes a device's event payload to SQL Server by calling the landanix_WriteEvent stored
 * procedure. The connection string is read once from global configuration when the object is
 * constructed.
 */
using Ida.Server.Common;
using Ida.Server.InsightDB.Interfaces;
using System.Data;
using System.Data.SqlClient;
using Ida.Server.Utils;

namespace Ida.Server.InsightDB;

internal class DataDeliveryEventStorage : IDataDeliveryEventStorage {
    private readonly string connectionString;
    public DataDeliveryEventStorage(IConfigurationService configuration) {
        connectionString = configuration.Get().GlobalConfiguration["sqlConnectionString"];
    }
    /// <summary>
    /// Each call opens its own connection and disposes it, together with the command, when the
    /// method returns.
    /// </summary>
    public async Task Insert(string deviceId, string payload) {
        using var con = new SqlConnection(connectionString);
        con.Open();
        using var cmd = new SqlCommand("landanix_WriteEvent", con) {
            CommandType = CommandType.StoredProcedure
        };

        cmd.Parameters.AddWithValue("@mcDeviceId", deviceId);
        cmd.Parameters.AddWithValue("@events", payload);
        await cmd.ExecuteNonQueryAsync().ConfigureTaskScheduler();
    }
}
