/*
 * Loads device records through stored procedures and filters out devices without a usable MAC
 * address. Lookups by device id, by device id string and by MAC each return one device or null,
 * the bulk query returns a list, and two more procedures answer find-profile questions, one with a
 * list of ids and one with a count. All reader callbacks share GetColumnMapping and ParseEntity.
 * ParseEntity logs and returns null for rows whose MAC does not pass MacAddressValidator, so such
 * devices are not returned to callers.
 */
using System.Data;
using Microsoft.Extensions.Logging;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;

internal class McDeviceDataProvider : IMcDeviceDataProvider
{
    private readonly IDatabase _database;
    private readonly ILogger<McDeviceDataProvider> _logger;

    public McDeviceDataProvider(IDatabase database, ILogger<McDeviceDataProvider> logger)
    {
        _database = database;
        _logger = logger;
    }

    public async Task<McDeviceInfo?> GetMcDeviceByDeviceId(int deviceId, int mcConnectionId, CancellationToken cancellationToken)
    {
        var command = _database.StoredProcedures["[ls_GetMcDeviceByDeviceId]"];
        command.Parameters.Add("DeviceId", deviceId);
        command.Parameters.Add("McConnectionId", mcConnectionId);
        return await command.ExecuteReaderAsync(ReadEntity, cancellationToken);
    }

    public async Task<McDeviceInfo?> GetMcDeviceById(string mcDeviceId, CancellationToken cancellationToken)
    {
        var command = _database.StoredProcedures["[ls_GetMcDeviceById]"];
        command.Parameters.Add("McDeviceId", mcDeviceId);
        return await command.ExecuteReaderAsync(ReadEntity, cancellationToken);
    }

    public async Task<McDeviceInfo?> GetMcDeviceByMac(string mac, CancellationToken cancellationToken)
    {
        var command = _database.StoredProcedures["[ls_GetMcDeviceByMac]"];
        // The MAC is lowercased before it is passed, so the casing of the input does not change
        // the lookup value. A null mac throws here before the procedure runs.
        command.Parameters.Add("MacInput", mac.ToLowerInvariant());
        return await command.ExecuteReaderAsync(ReadEntity, cancellationToken);
    }

    public async Task<ICollection<McDeviceInfo>> GetAllMcDevices(CancellationToken cancellationToken)
    {
        var command = _database.StoredProcedures["[ls_GetAllMcDevice]"];
        return await command.ExecuteReaderAsync<ICollection<McDeviceInfo>>(ReadCollection, cancellationToken);
    }

    public async Task<IReadOnlyList<string>> GetFindProfileDeviceIds(short landanixId, CancellationToken cancellationToken = default)
    {
        var command = _database.StoredProcedures["[ls_GetFindProfileDeviceIds]"];
        command.Parameters.Add("LandanixId", landanixId);
        return await command.ExecuteReaderAsync<IReadOnlyList<string>>(ReadIds, cancellationToken);
    }

    public async Task<bool> IsDeviceInFindProfile(string mcDeviceId, CancellationToken cancellationToken = default)
    {
        var command = _database.StoredProcedures["[ls_IsDeviceInFindProfile]"];
        command.Parameters.Add("McDeviceId", mcDeviceId);
        // The procedure's scalar is treated as a count, and any value above zero means the device
        // belongs to a find profile.
        var count = await command.ExecuteScalarAsync<int>(cancellationToken);
        return count > 0;
    }

    /// <summary>
    /// Every row is parsed and the last one decides the result. An empty result gives null, and so
    /// does a final row without a valid MAC.
    /// </summary>
    private McDeviceInfo? ReadEntity(IDataReader reader)
    {
        McDeviceInfo? entity = null;
        var columns = GetColumnMapping(reader);

        while (reader.Read())
        {
            entity = ParseEntity(reader, columns);
        }

        return entity;
    }

    /// <summary>
    /// Reads the first column of every row as a string. The values must not be null, since
    /// GetString is called without a DBNull check.
    /// </summary>
    private static IReadOnlyList<string> ReadIds(IDataReader reader)
    {
        var ids = new List<string>();
        while (reader.Read())
        {
            ids.Add(reader.GetString(0));
        }

        return ids;
    }

    private ICollection<McDeviceInfo> ReadCollection(IDataReader reader)
    {
        var entities = new List<McDeviceInfo>();
        var columns = GetColumnMapping(reader);

        while (reader.Read())
        {
            var entity = ParseEntity(reader, columns);
            // Rows that ParseEntity rejected for a missing or invalid MAC are dropped rather than
            // added as null.
            if (entity is not null)
            {
                entities.Add(entity);
            }
        }

        return entities;
    }

    private static OrdinalColumnMapping GetColumnMapping(IDataRecord reader)
    {
        return new()
        {
            McConnectionId = reader.GetOrdinal(nameof(McDeviceInfo.McConnectionId)),
            DeviceId = reader.GetOrdinal(nameof(McDeviceInfo.DeviceId)),
            McDeviceId = reader.GetOrdinal(nameof(McDeviceInfo.McDeviceId)),
            Mac = reader.GetOrdinal(nameof(McDeviceInfo.Mac)),
            OsId = reader.GetOrdinal(nameof(McDeviceInfo.OsId)),
            LandanixId = reader.GetOrdinal(nameof(McDeviceInfo.LandanixId))
        };
    }

    private McDeviceInfo? ParseEntity(IDataRecord reader, OrdinalColumnMapping mapping)
    {
        // McDeviceId, McConnectionId and DeviceId are read without DBNull checks, so those columns
        // must hold values. OsId and LandanixId fall back to zero when null.
        var mcDeviceId = reader.GetString(mapping.McDeviceId);

        // A DBNull MAC becomes an empty string; otherwise the trimmed value goes through
        // MacAddressValidator. A null or whitespace result from either path leads to the skip
        // below.
        var mac = reader.IsDBNull(mapping.Mac)
            ? string.Empty
            : MacAddressValidator.GetValidOrDefault(reader.GetString(mapping.Mac).Trim());

        if (string.IsNullOrWhiteSpace(mac))
        {
            _logger.LogDebug("Device with MC ID {McDeviceId} will be ignored as it is missing a valid MAC address.", mcDeviceId);
            return null;
        }

        return new()
        {
            McConnectionId = reader.GetInt32(mapping.McConnectionId),
            DeviceId = reader.GetInt32(mapping.DeviceId),
            McDeviceId = mcDeviceId,
            Mac = MacAddressValidator.GetValidOrDefault(reader.GetString(mapping.Mac).Trim()),
            OsId = reader.IsDBNull(mapping.OsId) ? 0 : reader.GetInt32(mapping.OsId),
            LandanixId = reader.IsDBNull(mapping.LandanixId) ? (short)0 : reader.GetInt16(mapping.LandanixId)
        };
    }

    private sealed class OrdinalColumnMapping
    {
        public int McConnectionId;
        public int DeviceId;
        public int McDeviceId;
        public int Mac;
        public int OsId;
        public int LandanixId;
    }
}
