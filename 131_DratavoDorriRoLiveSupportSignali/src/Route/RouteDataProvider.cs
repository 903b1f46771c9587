/*
 * Stores, reads and deletes participant routing records in SQL Server through stored procedures.
 * Each database method opens its own connection and builds a stored-procedure command from the
 * model or arguments; most parameter values go through DbNull first. The connection, command and
 * reader are disposed when the method returns. Both query methods share one mapping path: column
 * ordinals are resolved once per result set, then each row becomes a RouteMapModel. Lookups by
 * participant id are handed to the injected executor and open no connection here.
 */
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Route;

public class RouteDataProvider : IRouteDataProvider
{
    private readonly string _connectionString;
    private readonly GetRouteByParticipantIdExecutor _getRouteByParticipantIdExecutor;

    public RouteDataProvider(string connectionString, GetRouteByParticipantIdExecutor getRouteByParticipantIdExecutor)
    {
        // Whitespace-only strings are rejected along with null and empty, so every method can open
        // a connection without checking the string again.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new ArgumentNullException(nameof(connectionString));
        }

        _connectionString = connectionString;
        _getRouteByParticipantIdExecutor = getRouteByParticipantIdExecutor;
    }

    public async Task DeleteAsync(Guid connectionId, string serverId, CancellationToken cancellationToken)
    {
        // No connection is kept between calls; `await using` disposes it when the method ends,
        // even if the command throws.
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = System.Data.CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_Delete";

        // A Guid is a value type, so DbNull returns it unchanged; a null serverId becomes
        // DBNull.Value and reaches the procedure as SQL NULL.
        command.Parameters.Add(new SqlParameter("@ConnectionId", DbNull(connectionId)));
        command.Parameters.Add(new SqlParameter("@ServerId", DbNull(serverId)));

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<IEnumerable<RouteMapModel>> GetDataAsync(RouteMapModel routeMapData, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = System.Data.CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_Get";

        // Each null field of the filter model is sent as DBNull.Value, so the parameter is still
        // passed to the procedure.
        command.Parameters.AddWithValue("@ServerId", DbNull(routeMapData.ServerId));
        command.Parameters.AddWithValue("@ParticipantId", DbNull(routeMapData.ParticipantId));
        command.Parameters.AddWithValue("@ConnectionId", DbNull(routeMapData.ConnectionId));

        var routeMaps = new List<RouteMapModel>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        // Ordinals are looked up once, before the loop, so rows are read by index; GetOrdinal
        // throws IndexOutOfRangeException if the result set lacks one of the three columns.
        var ordinals = GetOrdinalColumnMapping(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            routeMaps.Add(MapRouteMap(reader, ordinals));
        }

        return routeMaps;
    }

    public async Task<List<RouteMapModel>> GetByCidAsync(Guid cid, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = System.Data.CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_GetByCid";

        // The Guid is passed directly because a value type cannot be null.
        command.Parameters.AddWithValue("@ConnectionId", cid);

        var routeMaps = new List<RouteMapModel>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var ordinals = GetOrdinalColumnMapping(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            routeMaps.Add(MapRouteMap(reader, ordinals));
        }

        return routeMaps;
    }

    public async Task<RouteMapModel?> GetDeviceByPidAsync(Guid pid, CancellationToken cancellationToken)
    {
        // Takes the first record the executor returns, or null when the executor returns none.
        return (await _getRouteByParticipantIdExecutor.GetRouteMapByParticipantIdAsync(pid)).FirstOrDefault();
    }

    public async Task<List<RouteMapModel>> GetUserByPidAsync(Guid pid, CancellationToken cancellationToken)
    {
        // Copies every record for the participant into a list; if no record is found, the list is
        // empty.
        return (await _getRouteByParticipantIdExecutor.GetRouteMapByParticipantIdAsync(pid)).ToList();
    }

    public async Task UpsertAsync(RouteMapModel routeMapData, bool isDevice, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = System.Data.CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_Upsert";

        command.Parameters.Add(new SqlParameter("@ServerId", DbNull(routeMapData.ServerId)));
        command.Parameters.Add(new SqlParameter("@ParticipantId", DbNull(routeMapData.ParticipantId)));
        command.Parameters.Add(new SqlParameter("@ConnectionId", DbNull(routeMapData.ConnectionId)));
        // The flag comes from the caller, not from the model, so one model can be stored as either
        // a device or a user route.
        command.Parameters.Add(new SqlParameter("@IsDevice", isDevice));

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<int> BatchDeleteByServerIdAsync(string serverId, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = System.Data.CommandType.StoredProcedure;
        command.CommandText = "dbo.SignalingRoutingMap_BatchDeleteByServerId";

        command.Parameters.Add(new SqlParameter("@ServerId", DbNull(serverId)));
        // Returns the affected-row count reported by ExecuteNonQueryAsync; this is -1 if the
        // procedure turns on SET NOCOUNT.
        return await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Converts values for parameters: null and DateTime.MinValue become DBNull.Value, so SQL
    /// receives NULL, while DBNull.Value becomes null. For example, default(DateTime) gives
    /// DBNull.Value and a Guid is returned unchanged.
    /// </summary>
    private static object? DbNull(object? value)
    {
        if (value is DateTime dt && dt == DateTime.MinValue)
            return DBNull.Value;

        if (value == null)
            return DBNull.Value;

        if (value == DBNull.Value)
            return null;

        return value;
    }

    /// <summary>
    /// Holds the column positions of one result set, so each row can be read by index.
    /// </summary>
    private class OrdinalColumnMapping
    {
        public int ServerIdColumnOrdinal;
        public int ParticipantIdColumnOrdinal;
        public int ConnectionIdColumnOrdinal;
    }

    private static OrdinalColumnMapping GetOrdinalColumnMapping(SqlDataReader reader)
    {
        return new OrdinalColumnMapping
        {
            ServerIdColumnOrdinal = reader.GetOrdinal("ServerId"),
            ParticipantIdColumnOrdinal = reader.GetOrdinal("ParticipantId"),
            ConnectionIdColumnOrdinal = reader.GetOrdinal("ConnectionId")
        };
    }

    /// <summary>
    /// GetValue returns DBNull.Value for a SQL NULL, which DbNull turns into null.
    /// </summary>
    private static RouteMapModel MapRouteMap(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        return new RouteMapModel
        {
            ServerId = (string?)DbNull(reader.GetValue(mapping.ServerIdColumnOrdinal)),
            ParticipantId = (Guid?)DbNull(reader.GetValue(mapping.ParticipantIdColumnOrdinal)),
            ConnectionId = (Guid?)DbNull(reader.GetValue(mapping.ConnectionIdColumnOrdinal))
        };
    }
}
