/*
 * Reads device configurations, the device-to-configuration map, its last update time and battery
 * decommission statuses from SQL Server through stored procedures. The connection string is read
 * from the global configuration once, in the constructor. Each method opens and disposes its own
 * connection. The two streaming methods keep the connection and reader open until the caller
 * finishes or abandons enumeration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Ida.Server.Common;
using Microsoft.Data.SqlClient;

namespace Ida.Server.Services;

internal sealed class DeviceConfigurationRepository : IDeviceConfigurationRepository
{
    private readonly string _cs;

    public DeviceConfigurationRepository(IConfigurationService cfgService)
    {
        _cs = cfgService.Get().GlobalConfiguration["sqlConnectionString"];

    }

    /// <summary>
    /// Rows are yielded lazily, one DeviceConfig per row, so the query runs only when enumeration
    /// starts.
    /// </summary>
    public async IAsyncEnumerable<DeviceConfig> GetConfigs()
    {
        using var conn = new SqlConnection(_cs);
        await conn.OpenAsync();

        using var cmd = new SqlCommand("landanix_GetConfigs", conn) { CommandType = CommandType.StoredProcedure };
        using var reader = await cmd.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var configId = reader.GetGuid("ConfigId");
            var type = reader.GetString("Type");
            var configJson = reader.GetString("Config");

            yield return new DeviceConfig(configId, configJson, type);
        }
    }

    public async Task<DateTime> GetDeviceMapLastUpdateTime()
    {
        using var conn = new SqlConnection(_cs);
        await conn.OpenAsync();

        using var cmd = new SqlCommand("landanix_GetDeviceMapLastUpdateTime", conn) { CommandType = CommandType.StoredProcedure };
        using var reader = await cmd.ExecuteReaderAsync();

        // Only the first row is read. If the procedure returns no row, the GetDateTime call below
        // throws.
        await reader.ReadAsync();

        return reader.GetDateTime("LastUpdatedAt");
    }

    public async IAsyncEnumerable<DeviceMapEntry> GetDeviceConfigMap(byte landanixId)
    {
        using var conn = new SqlConnection(_cs);
        await conn.OpenAsync();

        using var cmd = new SqlCommand("landanix_GetDeviceMap", conn)
        {
            CommandType = CommandType.StoredProcedure
        };
        cmd.Parameters.AddWithValue("@landanixId", landanixId);
        using var reader = await cmd.ExecuteReaderAsync();

        while (await reader.ReadAsync())
        {
            var deviceId = reader.GetString("dId");
            // The column holds comma-separated GUIDs. A value like "g1,g2," yields two Guids
            // because empty entries are dropped. Any malformed entry makes Guid.Parse throw.
            var configIdGuids = reader.GetString("cLst")
                                    .Split(',', System.StringSplitOptions.RemoveEmptyEntries)
                                    .Select(cId => Guid.Parse(cId)).ToList();

            yield return new DeviceMapEntry(deviceId, configIdGuids, null);
        }
    }

    /// <summary>
    /// One connection is reused, with one command per battery id. An empty input returns an empty
    /// dictionary, and a duplicate id makes Add throw.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, BatteryDecommissionStatus>> GetBatteryDecomissionStatus(IEnumerable<string> batteryIds)
    {
        var result = new Dictionary<string, BatteryDecommissionStatus>();

        await using var conn = new SqlConnection(_cs);
        await conn.OpenAsync();

        foreach (var bId in batteryIds)
        {
            await using var cmd = new SqlCommand("landanix_GetDecommissionStatus", conn) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@mfgBatteryId", bId);

            // The scalar is unboxed directly, so its type must match the enum's underlying type. A
            // null or DBNull result makes the cast throw.
            var deStatus = (BatteryDecommissionStatus)(await cmd.ExecuteScalarAsync());

            result.Add(bId, deStatus);
        }

        return result;
    }
}
