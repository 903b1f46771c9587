/*
 * Fetches participant rows for individual room ids through the batching base class, so lookups
 * collected into one batch share a single stored procedure call. OnBatchExecute drops duplicate
 * ids and sends them as a table-valued parameter. Every returned row is read into a participant
 * record. OnResponse then gives each pending request the rows whose RoomId matches its id. Unlike
 * the room lookup, one room id can match several rows, one per participant.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Services;

namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;

public class GetRoomParticipantsByRoomIdsExecutor : BatchingExecutor<Guid, IEnumerable<RoomParticipantData>>
{
    /// <summary>
    /// Whitespace-only strings are rejected too, after the base constructor has already been called
    /// with them.
    /// </summary>
    public GetRoomParticipantsByRoomIdsExecutor(string connectionString, IOptions<ConcurrencyConfiguration> concurrencyConfiguration) : base(connectionString, concurrencyConfiguration)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new ArgumentNullException(nameof(connectionString));
        }
    }

    public async Task<IEnumerable<RoomParticipantData>>GetRoomParticipantsByRoomId(Guid roomId)
    {
        return await base.Execute(roomId);
    }

    protected override void OnResponse(IEnumerable<(Guid roomId, TaskCompletionSource<IEnumerable<RoomParticipantData>> task)> requests, IEnumerable<RoomParticipantData> batchResult)
    {
        foreach (var (roomId, task) in requests)
        {
            try
            {
                // The filter is deferred until the caller enumerates. A room with no participants
                // gets an empty sequence, and a null batch result gives null.
                var roomData = batchResult?.Where(x => x.RoomId == roomId);
                task.SetResult(roomData);
            }
            catch (Exception ex)
            {
                task.SetException(ex);
            }
        }
    }

    protected override bool IsUniqueData(Guid req, HashSet<Guid> reqUniqueCollection)
    {
        return !reqUniqueCollection.Contains(req);
    }

    protected override async Task<IEnumerable<RoomParticipantData>> OnBatchExecute(SqlConnection conn, IEnumerable<Guid> batch,
        CancellationToken cancellation)
    {
        // Removing duplicates keeps one table row per room id; every request for that id still
        // receives the matching rows.
        var unique = batch.Distinct();
        return await GetRoomParticipantsByRoomIds(conn, unique, cancellation);
    }

#region GetRoomParticipantsByRoomIds
    private async Task<IEnumerable<RoomParticipantData>> GetRoomParticipantsByRoomIds(
        SqlConnection connection,
        IEnumerable<Guid> roomIds,
        CancellationToken cancellationToken
    )
    {
        await using (SqlCommand cmd = connection.CreateCommand())
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "dbo.RoomParticipant_GetByRoomIds";
            // A single non-null Guid column named Id, matching the table type expected for
            // @RoomIds; an empty id list sends zero rows.
            DataTable table = new DataTable();
            table.Columns.Add(new DataColumn("Id", typeof(Guid))
            {
                AllowDBNull = false,
            });
            foreach (var id in roomIds)
            {
                var row = table.NewRow();
                row["Id"] = id;
                table.Rows.Add(row);
            }
            cmd.Parameters.Add(new SqlParameter("@RoomIds", table)
            {
                SqlDbType = SqlDbType.Structured
            });

            // Retrieve the table.
            await using (SqlDataReader reader = await cmd.ExecuteReaderAsync(cancellationToken))
            {
                // Looked up once by name before reading; a missing RoomId or ParticipantId column
                // makes GetOrdinal throw.
                RoomParticipantDataProvider.OrdinalColumnMapping columnMapping = MapOrdinalsToColumns(reader);

                List<RoomParticipantData> retrievedData = new List<RoomParticipantData>();

                while (await reader.ReadAsync(cancellationToken))
                {
                    retrievedData.Add(GetRoomPartipantData(reader, columnMapping));
                }

                return retrievedData;
            }
        }
    }

    private static RoomParticipantDataProvider.OrdinalColumnMapping MapOrdinalsToColumns(
        SqlDataReader reader)
    {
        return new RoomParticipantDataProvider.OrdinalColumnMapping()
        {
            RoomId = reader.GetOrdinal("RoomId"),
            ParticipantId = reader.GetOrdinal("ParticipantId"),
        };
    }

    private static RoomParticipantData GetRoomPartipantData(
        SqlDataReader reader,
        RoomParticipantDataProvider.OrdinalColumnMapping columnMapping
    )
    {
        // Both columns are cast straight to Guid, so a NULL in either makes the cast throw
        // InvalidCastException.
        RoomParticipantData retrievedRoomData = new RoomParticipantData()
        {
            RoomId = (System.Guid)reader.GetValue(columnMapping.RoomId),
            ParticipantId = (System.Guid)reader.GetValue(columnMapping.ParticipantId)
        };

        return retrievedRoomData;
    }
    #endregion
}
