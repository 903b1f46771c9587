/*
 * Reads and writes rows of a routing map that links a server id, a participant id and a connection
 * id, using SQL Server stored procedures. Each database method opens its own connection and runs
 * one procedure. The connection, command and any reader are disposed when the method returns.
 * Queries look up column positions once per result set with CreateMapping, then turn each row into
 * a RouteMapModel with MapReaderToRouteMapModel. ConvertDBNull translates between C# null and
 * DBNull in both directions. Lookups by participant id are not run here but handed to the injected
 * executor.
 */
using Microsoft.Data.SqlClient;

using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

using System.Data;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Route
{
    public class RouteDataProvider : IRouteDataProvider
    {
        private readonly string connectionString;
        /// <summary>
        /// Used only by GetDeviceByPidAsync and GetUserByPidAsync; the other methods go to the
        /// database directly through connectionString.
        /// </summary>
        private readonly GetRouteByParticipantIdExecutor getRouteByParticipantIdExecutor;

        public RouteDataProvider(string connectionString, GetRouteByParticipantIdExecutor getRouteByParticipantIdExecutor)
        {
            // Empty and whitespace-only strings are rejected as well as null, though all three
            // raise ArgumentNullException.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            this.connectionString = connectionString;
            this.getRouteByParticipantIdExecutor = getRouteByParticipantIdExecutor;
        }

        public async Task DeleteAsync(Guid connectionId, string serverId, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.SignalingRoutingMap_Delete";

            // A Guid is never null, so ConvertDBNull passes connectionId through unchanged; only a
            // null serverId turns into DBNull.
            command.Parameters.Add(new SqlParameter("@ConnectionId", ConvertDBNull(connectionId)));
            command.Parameters.Add(new SqlParameter("@ServerId", ConvertDBNull(serverId)));
            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        public async Task<IEnumerable<RouteMapModel>> GetDataAsync(RouteMapModel routeMapData, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.SignalingRoutingMap_Get";

            // AddWithValue infers the SQL type from each value, and any unset model property
            // reaches the procedure as SQL NULL rather than being left out.
            command.Parameters.AddWithValue("@ServerId", ConvertDBNull(routeMapData.ServerId));
            command.Parameters.AddWithValue("@ParticipantId", ConvertDBNull(routeMapData.ParticipantId));
            command.Parameters.AddWithValue("@ConnectionId", ConvertDBNull(routeMapData.ConnectionId));

            var routeMapModels = new List<RouteMapModel>();

            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Ordinals are resolved from the reader's schema before the first row is read.
            // GetOrdinal throws if the result set lacks any of the three column names, even when
            // it has no rows.
            var mapping = CreateMapping(reader);

            while (await reader.ReadAsync(cancellationToken))
            {
                routeMapModels.Add(MapReaderToRouteMapModel(reader, mapping));
            }

            // A query with no matching rows returns an empty list, never null.
            return routeMapModels;
        }

        public async Task<List<RouteMapModel>> GetByCidAsync(Guid cid, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.SignalingRoutingMap_GetByCid";

            // The Guid goes in directly, without ConvertDBNull; since it cannot be null, the
            // result is the same as in the other methods.
            command.Parameters.AddWithValue("@ConnectionId", cid);

            var routeMapModels = new List<RouteMapModel>();

            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = CreateMapping(reader);

            while (await reader.ReadAsync(cancellationToken))
            {
                routeMapModels.Add(MapReaderToRouteMapModel(reader, mapping));
            }

            return routeMapModels;
        }

        public async Task<RouteMapModel?> GetDeviceByPidAsync(Guid pid, CancellationToken cancellationToken)
        {
            var routeMapModels = await getRouteByParticipantIdExecutor.GetRouteMapByParticipantIdAsync(pid);

            // Returns null when the executor yields no rows, and only the first row in the
            // executor's order when it yields several.
            return routeMapModels.FirstOrDefault();
        }

        public async Task<List<RouteMapModel>> GetUserByPidAsync(Guid pid, CancellationToken cancellationToken)
        {
            var routeMapModels = await getRouteByParticipantIdExecutor.GetRouteMapByParticipantIdAsync(pid);

            // Materializes the executor's sequence into a new List to match this method's return
            // type.
            return routeMapModels.ToList();
        }

        public async Task UpsertAsync(RouteMapModel routeMapData, bool isDevice, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.SignalingRoutingMap_Upsert";

            command.Parameters.Add(new SqlParameter("@ServerId", ConvertDBNull(routeMapData.ServerId)));
            command.Parameters.Add(new SqlParameter("@ParticipantId", ConvertDBNull(routeMapData.ParticipantId)));
            command.Parameters.Add(new SqlParameter("@ConnectionId", ConvertDBNull(routeMapData.ConnectionId)));
            // The flag is sent as is and never converted to DBNull, so the procedure always
            // receives a value for it.
            command.Parameters.Add(new SqlParameter("@IsDevice", isDevice));

            await command.ExecuteNonQueryAsync(cancellationToken);
        }

        /// <summary>
        /// Deletes all route mappings of the given server.
        /// </summary>
        /// <param name="serverId">The server ID to filter deletions by</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Number of rows deleted as reported by the stored procedure</returns>
        public async Task<int> BatchDeleteByServerIdAsync(string serverId, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.SignalingRoutingMap_BatchDeleteByServerId";

            command.Parameters.Add(new SqlParameter(
                "@ServerId",
                ConvertDBNull(serverId)));

            // This is the rows-affected count that SQL Server reports. If the procedure uses SET
            // NOCOUNT ON, ExecuteNonQuery returns -1 instead.
            var totalDeleted = await command.ExecuteNonQueryAsync(cancellationToken);
            return totalDeleted;
        }

        /// <summary>
        /// Works in both directions: for parameters, null becomes DBNull.Value; for reader values,
        /// DBNull.Value becomes null. For example, null gives DBNull.Value, DBNull.Value gives
        /// null, DateTime.MinValue gives DBNull.Value, and a Guid or string comes back unchanged.
        /// </summary>
        private static object? ConvertDBNull(object? data)
        {
            // A default DateTime counts as unset and is stored as SQL NULL. No caller shown here
            // passes a DateTime, so this branch matters only for future model fields.
            if (data is DateTime created1 && created1 == DateTime.MinValue)
            {
                return DBNull.Value;
            }

            if (data is null)
            {
                return DBNull.Value;
            }
            else if (data == DBNull.Value)
            {
                return null;
            }
            else
            {
                return data;
            }
        }

        private static OrdinalColumnMapping CreateMapping(SqlDataReader reader)
        {
            var mapping = new OrdinalColumnMapping
            {
                ServerIdColumnPos = reader.GetOrdinal("ServerId"),
                ParticipantIdColumnPos = reader.GetOrdinal("ParticipantId"),
                ConnectionIdColumnPos = reader.GetOrdinal("ConnectionId")
            };

            return mapping;
        }

        private static RouteMapModel MapReaderToRouteMapModel(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            // DBNull columns become null first, so the nullable casts succeed. A non-null value of
            // a different type, such as a non-uniqueidentifier ParticipantId, would throw
            // InvalidCastException here.
            return new RouteMapModel
            {
                ServerId = (string?)ConvertDBNull(reader.GetValue(mapping.ServerIdColumnPos)),
                ParticipantId = (Guid?)ConvertDBNull(reader.GetValue(mapping.ParticipantIdColumnPos)),
                ConnectionId = (Guid?)ConvertDBNull(reader.GetValue(mapping.ConnectionIdColumnPos))
            };
        }

        /// <summary>
        /// Holds the three column ordinals so the names are resolved once per result set instead of
        /// once per row.
        /// </summary>
        private class OrdinalColumnMapping
        {
            public int ServerIdColumnPos;
            public int ParticipantIdColumnPos;
            public int ConnectionIdColumnPos;
        }
    }
}
