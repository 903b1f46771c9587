/*
 * Looks up routing rows for participant ids through a batching base class. Each caller's id goes
 * through Execute, OnBatchExecute runs one stored-procedure call for a whole batch of ids, and
 * OnResponse splits the shared result back to each waiting caller. The ids travel to SQL Server as
 * a single-column table-valued parameter. Rows come back mapped to RouteMapModel using column
 * ordinals read once per reader.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using System.Data;
using System.Diagnostics;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Route
{
    public class GetRouteByParticipantIdExecutor : BatchingExecutor<Guid, IEnumerable<RouteMapModel>>
    {
        public GetRouteByParticipantIdExecutor(
            string connectionString,
            IOptions<ConcurrencyConfiguration> concurrencyConfiguration)
            : base(connectionString, concurrencyConfiguration)
        {
            // The base constructor has already received the string by the time this check runs; an
            // empty or whitespace-only string is also rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }
        }

        public async Task<IEnumerable<RouteMapModel>> GetRouteMapByParticipantIdAsync(Guid participantId)
        {
            var startTime = Stopwatch.GetTimestamp();
            var result = await Execute(participantId);
            var elapsed = TimeSpan.FromTicks(Stopwatch.GetTimestamp() - startTime);

            return result;
        }

        protected override async Task<IEnumerable<RouteMapModel>?> OnBatchExecute(
            SqlConnection conn,
            IEnumerable<Guid> batch,
            CancellationToken cancellation)
        {
            // Duplicate requests for the same participant in one batch send a single id; for
            // example, requests for A, A and B pass two rows. A database failure is passed on, and
            // the base class hands every waiter in the batch the exception.
            var distinctBatch = batch.Distinct();
            return await ExecuteGetByParticipantIdsAsync(conn, distinctBatch, cancellation);
        }

        protected override void OnResponse(IEnumerable<(Guid, TaskCompletionSource<IEnumerable<RouteMapModel>>)> requests, IEnumerable<RouteMapModel>? batchResult)
        {
            // Each waiter gets a lazy view of the whole batch result: the Where filter runs only
            // when the caller enumerates it, and every enumeration scans all rows again. A
            // participant with no rows gets an empty sequence, and rows with a null ParticipantId
            // match no one; for example, rows for A, A and B give A's waiter two rows and B's
            // waiter one.
            foreach (var (participantId, tcs) in requests)
            {
                try
                {
                    // Filters the shared batch result per caller.
                    IEnumerable<RouteMapModel>? routes = batchResult?.Where(x =>
                        x.ParticipantId.HasValue && x.ParticipantId.GetValueOrDefault() == participantId);

                    tcs.SetResult(routes!);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }
        }

        /// <summary>
        /// Returns true when the id is not yet in the set, so an id already seen counts as a
        /// repeat.
        /// </summary>
        protected override bool IsUniqueData(Guid req, HashSet<Guid> reqUniqueCollection)
        {
            return !reqUniqueCollection.Contains(req);
        }

        private async Task<IEnumerable<RouteMapModel>> ExecuteGetByParticipantIdsAsync(
            SqlConnection connection,
            IEnumerable<Guid> participantIds,
            CancellationToken cancellationToken)
        {
            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.SignalingRoutingMap_GetByParticipantIds";

            // A table-valued parameter must match the table type the stored procedure declares for
            // @ParticipantIds; here that is one non-null Guid column named Id, with one row per
            // distinct id.
            var table = new DataTable();
            table.Columns.Add(new DataColumn("Id", typeof(Guid)) { AllowDBNull = false });

            // Enumerating here is what runs the lazy Distinct from OnBatchExecute.
            foreach (var participantId in participantIds)
            {
                DataRow newRow = table.NewRow();
                newRow["Id"] = participantId;
                table.Rows.Add(newRow);
            }

            command.Parameters.Add(new SqlParameter("@ParticipantIds", table) { SqlDbType = SqlDbType.Structured });

            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Ordinals are looked up once per result set rather than per row; GetOrdinal throws if
            // a named column is absent from the result.
            OrdinalColumnMapping ordinalMapping = GetOrdinalColumnMapping(reader);

            var routeMaps = new List<RouteMapModel>();
            while (await reader.ReadAsync(cancellationToken))
            {
                routeMaps.Add(MapRouteModel(reader, ordinalMapping));
            }

            return routeMaps;
        }

        private static OrdinalColumnMapping GetOrdinalColumnMapping(SqlDataReader reader) => new()
        {
            ServerId = reader.GetOrdinal("ServerId"),
            ParticipantId = reader.GetOrdinal("ParticipantId"),
            ConnectionId = reader.GetOrdinal("ConnectionId"),
        };

        /// <summary>
        /// A DBNull in any of the three columns is read as null.
        /// </summary>
        private static RouteMapModel MapRouteModel(SqlDataReader reader, OrdinalColumnMapping ordinalMapping) => new()
        {
            ServerId = reader.GetValue(ordinalMapping.ServerId) as string,
            ParticipantId = reader.GetValue(ordinalMapping.ParticipantId) as Guid?,
            ConnectionId = reader.GetValue(ordinalMapping.ConnectionId) as Guid?,
        };

        /// <summary>
        /// Holds the column positions found by GetOrdinalColumnMapping, so MapRouteModel reads each
        /// row by index.
        /// </summary>
        private class OrdinalColumnMapping
        {
            public int ServerId { get; set; }
            public int ParticipantId { get; set; }
            public int ConnectionId { get; set; }
        }
    }
}
