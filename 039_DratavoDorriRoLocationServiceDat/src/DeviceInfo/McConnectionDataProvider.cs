/*
 * Reads device connection records through two stored procedures on the shared database object: one
 * returns every connection, the other looks up a single connection id by installation GUID. Each
 * public method fetches a named procedure, adds any parameters and passes a static reader callback
 * to ExecuteReaderAsync, which turns the result set into the return value.
 */
using System.Data;
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;

internal class McConnectionDataProvider : IMcConnectionDataProvider
{
    private readonly IDatabase _database;

    public McConnectionDataProvider(IDatabase database)
    {
        _database = database;
    }

    public async Task<ICollection<McConnectionInfo>> GetAllMcConnections(CancellationToken cancellationToken)
    {
        var command = _database.StoredProcedures["[ls_GetAllMcConnections]"];
        return await command.ExecuteReaderAsync<ICollection<McConnectionInfo>>(ReadCollection, cancellationToken);
    }

    public async Task<int?> GetMcConnectionIdByMcInstallationId(Guid mcInstallationId, CancellationToken cancellationToken)
    {
        var command = _database.StoredProcedures["[ls_GetMcConnectionIdByMcGuid]"];
        command.Parameters.Add("McInstallationId", mcInstallationId);
        return await command.ExecuteReaderAsync<int?>(ReadMcConnectionId, cancellationToken);
    }

    /// <summary>
    /// Only the first row is read, and an empty result gives null, meaning no connection matches
    /// the GUID.
    /// </summary>
    private static int? ReadMcConnectionId(IDataReader reader)
    {
        return reader.Read()
            ? reader.GetInt32(reader.GetOrdinal("McConnectionId"))
            : null;
    }

    private static ICollection<McConnectionInfo> ReadCollection(IDataReader reader)
    {
        var entities = new List<McConnectionInfo>();
        // Column positions are resolved once from the result set's schema before the loop, so each
        // row is read by ordinal rather than by name.
        var columns = GetColumnMapping(reader);

        while (reader.Read())
        {
            entities.Add(ParseEntity(reader, columns));
        }

        return entities;
    }

    private static OrdinalColumnMapping GetColumnMapping(IDataRecord reader)
    {
        return new()
        {
            McConnectionId = reader.GetOrdinal(nameof(McConnectionInfo.McConnectionId)),
            McGuid = reader.GetOrdinal("McGuid")
        };
    }

    /// <summary>
    /// The McGuid column fills McInstallationId. Both columns must hold values, since GetInt32 and
    /// GetGuid are called without a DBNull check.
    /// </summary>
    private static McConnectionInfo ParseEntity(IDataRecord reader, OrdinalColumnMapping mapping)
    {
        return new()
        {
            McConnectionId = reader.GetInt32(mapping.McConnectionId),
            McInstallationId = reader.GetGuid(mapping.McGuid)
        };
    }

    private sealed class OrdinalColumnMapping
    {
        public int McConnectionId;
        public int McGuid;
    }
}
