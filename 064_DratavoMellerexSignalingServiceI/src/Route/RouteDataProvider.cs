/*
 * Keeps participant-to-server connection routes, with reads, upserts and deletes, in SQL Server.
 * Each database method builds its own connection and command from the stored connection string and
 * disposes both on return, so calls share no open state and need no order. Reads resolve column
 * ordinals once through GetOrdinalColumnMapping, then build each row with PopulateRouteMapModel.
 * Participant-id lookups skip SQL here and take rows from the injected
 * GetRouteByParticipantIdExecutor. Most parameters pass through DbNullIfMinDate, so null values
 * reach the procedures as SQL NULL.
 */
using Microsoft.Data.SqlClient;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;

using System.Data;

namespace Dratavo.Mellerex.SignalingService.Implementation.Route;

public class RouteDataProvider : IRouteDataProvider
{
    private readonly string _connectionString;
    private readonly GetRouteByParticipantIdExecutor _getRouteByParticipantIdExecutor;

    public RouteDataProvider(string connectionString, 
        GetRouteByParticipantIdExecutor getRouteByParticipantIdExecutor)
    {
        // Rejects empty and whitespace-only strings as well as null, so every later OpenAsync has
        // a non-blank connection string.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new ArgumentNullException(nameof(connectionString));
        }
        _connectionString = connectionString;
        _getRouteByParticipantIdExecutor = getRouteByParticipantIdExecutor;
    }

    public async Task DeleteAsync(Guid connectionId, string serverId, CancellationToken cancellationToken)
    {
        await using SqlConnection connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_Delete";

        // A boxed Guid is never null and never a DateTime, so DbNullIfMinDate hands it back
        // unchanged.
        command.Parameters.Add(new SqlParameter("@ConnectionId", DbNullIfMinDate(connectionId)));
        command.Parameters.Add(new SqlParameter("@ServerId", DbNullIfMinDate(serverId)));

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<IEnumerable<RouteMapModel>> GetDataAsync(RouteMapModel routeMapData, CancellationToken cancellationToken)
    {
        await using SqlConnection connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_Get";

        // A null ServerId, ParticipantId or ConnectionId becomes DBNull.Value here, so the
        // procedure receives SQL NULL for that filter instead of an omitted parameter.
        command.Parameters.AddWithValue("@ServerId", DbNullIfMinDate(routeMapData.ServerId!));
        command.Parameters.AddWithValue("@ParticipantId", DbNullIfMinDate(routeMapData.ParticipantId!));
        command.Parameters.AddWithValue("@ConnectionId", DbNullIfMinDate(routeMapData.ConnectionId!));

        var results = new List<RouteMapModel>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        // Resolves column positions once per result set; every row below reuses them. GetOrdinal
        // throws IndexOutOfRangeException if the procedure returns no column of that name.
        var mapping = GetOrdinalColumnMapping(reader);

        while (await reader.ReadAsync(cancellationToken))
        {
            results.Add(PopulateRouteMapModel(reader, mapping));
        }

        // An empty result set yields an empty list, never null.
        return results;
    }

    public async Task<List<RouteMapModel>> GetByCidAsync(Guid cid, CancellationToken cancellationToken)
    {
        await using SqlConnection connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_GetByCid";
        command.Parameters.AddWithValue("@ConnectionId", cid);

        var results = new List<RouteMapModel>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var mapping = GetOrdinalColumnMapping(reader);

        while (await reader.ReadAsync(cancellationToken))
        {
            results.Add(PopulateRouteMapModel(reader, mapping));
        }

        return results;
    }

    public async Task<RouteMapModel?> GetDeviceByPidAsync(Guid pid, CancellationToken cancellationToken)
    {
        // Returns null when the executor yields no routes; with several, only the first in the
        // executor's order is kept.
        return (await _getRouteByParticipantIdExecutor.GetRouteMapByParticipantIdAsync(pid)).FirstOrDefault();
    }

    public async Task<List<RouteMapModel>?> GetUserByPidAsync(Guid pid, CancellationToken cancellationToken)
    {
        // Materializes every route the executor returns for the participant.
        return (await _getRouteByParticipantIdExecutor.GetRouteMapByParticipantIdAsync(pid)).ToList();
    }

    public async Task UpsertAsync(RouteMapModel routeMapData, bool isDevice, CancellationToken cancellationToken)
    {
        await using SqlConnection connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_Upsert";

        command.Parameters.Add(new SqlParameter("@ServerId", DbNullIfMinDate(routeMapData.ServerId)));
        command.Parameters.Add(new SqlParameter("@ParticipantId", DbNullIfMinDate(routeMapData.ParticipantId)));
        command.Parameters.Add(new SqlParameter("@ConnectionId", DbNullIfMinDate(routeMapData.ConnectionId)));
        // Passed to the procedure alongside the three identifiers.
        command.Parameters.Add(new SqlParameter("@IsDevice", isDevice));

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<int> BatchDeleteByServerIdAsync(string serverId, CancellationToken cancellationToken)
    {
        await using SqlConnection connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_BatchDeleteByServerId";

        command.Parameters.Add(new SqlParameter("@ServerId", DbNullIfMinDate(serverId)));

        // Returns the row count that ExecuteNonQueryAsync reports for the procedure.
        return await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Maps DateTime.MinValue and null to DBNull.Value, maps DBNull.Value to null, and returns
    /// anything else as it was. For example, a string server id comes back unchanged, while a null
    /// one becomes DBNull.Value.
    /// </summary>
    private static object DbNullIfMinDate(object obj)
    {
        if (obj is DateTime dt && dt == DateTime.MinValue) return DBNull.Value;
        if (obj == null) return DBNull.Value;
        if (obj == DBNull.Value) return null;
        return obj;
    }

    /// <summary>
    /// Holds the ordinals found once per reader so each row is read by position instead of by name
    /// lookup.
    /// </summary>
    class OrdinalColumnMapping
    {
        public int ServerId;
        public int ParticipantId;
        public int ConnectionId;
    }

    private static OrdinalColumnMapping GetOrdinalColumnMapping(SqlDataReader reader)
    {
        return new OrdinalColumnMapping
        {
            ServerId = reader.GetOrdinal("ServerId"),
            ParticipantId = reader.GetOrdinal("ParticipantId"),
            ConnectionId = reader.GetOrdinal("ConnectionId")
        };
    }

    /// <summary>
    /// A NULL column is read as null; a value of another type throws InvalidCastException.
    /// </summary>
    private static RouteMapModel PopulateRouteMapModel(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        return new RouteMapModel
        {
            ServerId = (string)DbNullIfMinDate(reader.GetValue(mapping.ServerId)),
            ParticipantId = (Guid?)DbNullIfMinDate(reader.GetValue(mapping.ParticipantId)),
            ConnectionId = (Guid?)DbNullIfMinDate(reader.GetValue(mapping.ConnectionId))
        };
    }
}
