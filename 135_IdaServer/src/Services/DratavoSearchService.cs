/*
 * Looks up the devices tied to a session by running a stored procedure against the SQL database
 * named in the global configuration, scoped to the instance id from the app configuration. Only
 * the session overload of GetDevices has a body; the other interface members throw
 * NotSupportedException.
 */
using Ida.Server.Common;
using Ida.Server.Logging;
using Ida.Server.Utils;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using Landanix.Contracts;

namespace Ida.Server.Services;

/// <summary>
/// Dratavo search service.
/// </summary>
internal sealed class DratavoSearchService : IDratavoSearchService
{
    private readonly string sqlConnectionString;

    private readonly ILogger<DratavoSearchService> logger;

    private readonly string landanixId;

    public DratavoSearchService(ILogger<DratavoSearchService> logger)
    {
        this.logger = logger;

        // Both settings are read once here through the static container, so configuration changes
        // made after construction are not seen by this instance.
        var config = Container.GetService<IConfigurationService>();
        this.sqlConnectionString = config.Get().GlobalConfiguration["sqlConnectionString"];
        var appConfig = Container.GetService<IConfigurationService>().Get().AppConfiguration;
        this.landanixId = appConfig["landanix_instance_id"];
    }

    /// <summary>
    /// Returns the first column of every row the landanix_GetLvSession procedure yields for this
    /// instance and session. On any failure the error is logged and the devices read so far are
    /// returned instead of an exception, so an empty list can mean either no devices or a failed
    /// query.
    /// </summary>
    public IReadOnlyCollection<string> GetDevices(int sId)
    {
        SqlConnection? connection = null;
        var devices = new List<string>();
        try
        {
            // The connection is assigned to the outer variable rather than declared in the using,
            // so the catch block can still reach it.
            using (connection = new SqlConnection(this.sqlConnectionString))
            {
                connection.Open();

                using (var cmd = new SqlCommand("landanix_GetLvSession", connection) { CommandType = CommandType.StoredProcedure })
                {
                    cmd.Parameters.AddWithValue("landanixId", this.landanixId);
                    cmd.Parameters.AddWithValue("sessionId", sId);

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Only the first column of each row is kept; a database NULL becomes
                            // an empty string through DBNull.ToString.
                            devices.Add(rdr[0].ToString());
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "LiveViewSearch: Failed to insert live data Details");
            if (connection != null)
            {
                connection.Close();
                // ClearPool discards the pooled connections for this connection string, so the
                // next open after a failure starts from a fresh physical connection.
                SqlConnection.ClearPool(connection);
                connection = null;
            }
        }

        return devices;
    }

    public void UpdateDeviceStatus(string deviceId, int serverId, bool connected)
    {
        throw new NotSupportedException();
    }

    public int FindServerByDeviceId(string deviceId)
    {
        throw new NotSupportedException();
    }

    public IReadOnlyCollection<string> GetDevices(int mobicontrolId, string filter)
    {
        throw new NotSupportedException();
    }

    public bool IsInSession(int mobicontrolId, string deviceId, string filter)
    {
        throw new NotSupportedException();
    }
}
