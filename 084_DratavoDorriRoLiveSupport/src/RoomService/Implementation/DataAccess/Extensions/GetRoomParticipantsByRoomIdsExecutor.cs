/*
 * Looks up room participants by room id, with single-id requests grouped into batches through the
 * inherited BatchingExecutor. GetRoomParticipantsByRoomId passes one room id to the inherited
 * Execute and waits. OnBatchExecute sends each distinct id in the batch once, as a table-valued
 * parameter, to one stored procedure. It maps every returned row to RoomParticipantData.
 * OnResponse then gives each waiting request the rows whose RoomId equals its own id.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using System.Data;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;

public class GetRoomParticipantsByRoomIdsExecutor : BatchingExecutor<Guid, IEnumerable<RoomParticipantData>>
{
    public GetRoomParticipantsByRoomIdsExecutor(string connectionString, IOptions<ConcurrencyConfiguration> concurrencyConfiguration)
           : base(connectionString, concurrencyConfiguration)
    {
        // Null, empty and whitespace-only strings are rejected after the base constructor has
        // already received the value.
        if (string.IsNullOrWhiteSpace(connectionString))
            throw new ArgumentNullException(nameof(connectionString));
    }

    public async Task<IEnumerable<RoomParticipantData>> GetRoomParticipantsByRoomId(Guid roomId)
    {
        return await Execute(roomId);
    }

    protected override void OnResponse(IEnumerable<(Guid, TaskCompletionSource<IEnumerable<RoomParticipantData>>)> requests, IEnumerable<RoomParticipantData> batchResult)
    {
        foreach (var (roomId, tcs) in requests)
        {
            try
            {
                // A room can match many participant rows or none. For example, room A with
                // participants P1 and P2 receives both rows. The deferred Where runs when the
                // caller enumerates, outside this try block.
                tcs.SetResult(batchResult?.Where(x => x.RoomId == roomId));
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        }
    }

    protected override bool IsUniqueData(Guid req, HashSet<Guid> reqUniqueCollection)
    {
        return !reqUniqueCollection.Contains(req);
    }

    protected override async Task<IEnumerable<RoomParticipantData>> OnBatchExecute(SqlConnection conn, IEnumerable<Guid> batch, CancellationToken cancellation)
    {
        // Callers that ask for the same room share one table row.
        var roomIds = batch.Distinct();

        await using var command = conn.CreateCommand();
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.RoomParticipant_GetByRoomIds";

            // The one non-null Guid column is named Id, even though it holds room ids. It must
            // match the table type behind @RoomIds.
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(Guid)) { AllowDBNull = false });

            foreach (var item in roomIds)
            {
                var tableRow = dataTable.NewRow();
                tableRow["Id"] = item;
                dataTable.Rows.Add(tableRow);
            }

            command.Parameters.Add(new SqlParameter("@RoomIds", dataTable) { SqlDbType = SqlDbType.Structured });

            await using var reader = await command.ExecuteReaderAsync(cancellation);
            var columnMappings = GetOrdinals(reader);


            var roomParticipants = new List<RoomParticipantData>();
            while (await reader.ReadAsync(cancellation))
            {
                roomParticipants.Add(GetRoomParticipantData(reader, columnMappings));
            }

            return roomParticipants;
        }
    }

    /// <summary>
    /// The result set must include both RoomId and ParticipantId, or GetOrdinal throws.
    /// </summary>
    private static RoomParticipantDataProvider.OrdinalColumnMapping GetOrdinals(SqlDataReader reader)
    {
        return new RoomParticipantDataProvider.OrdinalColumnMapping
        {
            RoomId = reader.GetOrdinal("RoomId"),
            ParticipantId = reader.GetOrdinal("ParticipantId")
        };
    }

    /// <summary>
    /// Both columns are cast directly to Guid, so a NULL value in either one throws
    /// InvalidCastException.
    /// </summary>
    private static RoomParticipantData GetRoomParticipantData(SqlDataReader reader, RoomParticipantDataProvider.OrdinalColumnMapping columnMappings)
    {
        return new RoomParticipantData
        {
            RoomId = (Guid)reader.GetValue(columnMappings.RoomId),
            ParticipantId = (Guid)reader.GetValue(columnMappings.ParticipantId)
        };
    }
}
