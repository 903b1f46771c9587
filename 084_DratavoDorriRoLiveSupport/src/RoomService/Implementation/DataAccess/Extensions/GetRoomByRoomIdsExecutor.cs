/*
 * Looks up rooms by id, with single-id requests grouped into batches that run through the
 * inherited BatchingExecutor. GetRoomByRoomId passes one id to the inherited Execute and waits.
 * OnBatchExecute receives a batch of ids and sends each distinct id once, as a table-valued
 * parameter, to one stored procedure call. It then maps every returned row to RoomData. OnResponse
 * splits that combined list back out, giving each waiting request only the rows whose Id equals
 * its own id.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using System.Data;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;

public class GetRoomByRoomIdsExecutor : BatchingExecutor<Guid, IEnumerable<RoomData>>
{
    public GetRoomByRoomIdsExecutor(string connectionString, IOptions<ConcurrencyConfiguration> concurrencyConfiguration)
        : base(connectionString, concurrencyConfiguration)
    {
        // Null, empty and whitespace-only strings are all rejected, but this check runs only after
        // the base constructor has already been given the value.
        if (string.IsNullOrWhiteSpace(connectionString))
            throw new ArgumentNullException(nameof(connectionString));
    }

    /// <summary>
    /// The returned task finishes when OnResponse sets a result or an exception for this id's
    /// request.
    /// </summary>
    public async Task<IEnumerable<RoomData>> GetRoomByRoomId(Guid roomId)
    {
        return await Execute(roomId);
    }

    protected override void OnResponse(IEnumerable<(Guid, TaskCompletionSource<IEnumerable<RoomData>>)> requests, IEnumerable<RoomData> batchResult)
    {
        // Every request gets its own view of the shared batch result. For example, a batch for ids
        // A and B that returns rows for both gives request A only row A. An id with no row gets an
        // empty sequence, and a null batchResult gives null.
        foreach (var (roomId, tcs) in requests)
        {
            try
            {
                // Where is deferred, so the filter runs when the caller enumerates the result,
                // outside this try block.
                tcs.SetResult(batchResult?.Where(x => x.Id == roomId));
            }
            catch (Exception ex)
            {
                // A failure is put on that one request's task, so the loop still goes on to
                // complete the remaining requests.
                tcs.SetException(ex);
            }
        }
    }

    /// <summary>
    /// Returns true only when the id is not already in the set; this method never adds to the set.
    /// </summary>
    protected override bool IsUniqueData(Guid req, HashSet<Guid> reqUniqueCollection)
    {
        return !reqUniqueCollection.Contains(req);
    }

    protected override async Task<IEnumerable<RoomData>> OnBatchExecute(SqlConnection conn, IEnumerable<Guid> batch, CancellationToken cancellation)
    {
        // Repeated ids from several callers asking for the same room become one table row each.
        var roomIds = batch.Distinct();

        await using var command = conn.CreateCommand();
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.Room_GetByIds";

            // The table's single non-null Guid column named Id must match the shape of the table
            // type that the procedure's @RoomIds parameter expects.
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
            // Column ordinals are looked up once per result set and reused for every row.
            var columnMappings = GetOrdinals(reader);

            var rooms = new List<RoomData>();

            while (await reader.ReadAsync(cancellation))
            {
                rooms.Add(GetRoomData(reader, columnMappings));
            }

            return rooms;
        }
    }

    /// <summary>
    /// Nullable columns keep their default when the value is DBNull. Id and SupportChannel are cast
    /// directly, so a NULL in either of them throws InvalidCastException.
    /// </summary>
    private static RoomData GetRoomData(SqlDataReader reader, RoomDataProvider.OrdinalColumnMapping columnMappings)
    {
        var room = new RoomData
        {
            Id = (Guid)reader.GetValue(columnMappings.Id)
        };

        var value = reader.GetValue(columnMappings.Name);
        if (value != DBNull.Value)
            room.Name = (string)value;

        value = reader.GetValue(columnMappings.RoomType);
        if (value != DBNull.Value)
            room.RoomType = (int?)value;

        value = reader.GetValue(columnMappings.OwnerId);
        if (value != DBNull.Value)
            room.OwnerId = (Guid?)value;

        value = reader.GetValue(columnMappings.CreationTime);
        // Only the Kind is set to Utc; the clock value itself is not shifted.
        if (value != DBNull.Value)
            room.CreationTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);

        value = reader.GetValue(columnMappings.RoomProfileId);
        if (value != DBNull.Value)
            room.RoomProfileId = (Guid?)value;

        value = reader.GetValue(columnMappings.CallProfileId);
        if (value != DBNull.Value)
            room.CallProfileId = (Guid?)value;

        value = reader.GetValue(columnMappings.ChatProfileId);
        if (value != DBNull.Value)
            room.ChatProfileId = (Guid?)value;

        room.SupportChannel = (int)reader.GetValue(columnMappings.SupportChannel);

        return room;
    }

    /// <summary>
    /// GetOrdinal throws if a name is missing, so the result set must contain all ten columns,
    /// ActivityTime included, even though GetRoomData does not read it.
    /// </summary>
    private static RoomDataProvider.OrdinalColumnMapping GetOrdinals(SqlDataReader reader)
    {
        return new RoomDataProvider.OrdinalColumnMapping
        {
            Id = reader.GetOrdinal("Id"),
            Name = reader.GetOrdinal("Name"),
            RoomType = reader.GetOrdinal("RoomType"),
            OwnerId = reader.GetOrdinal("OwnerId"),
            CreationTime = reader.GetOrdinal("CreationTime"),
            ActivityTime = reader.GetOrdinal("ActivityTime"),
            RoomProfileId = reader.GetOrdinal("RoomProfileId"),
            CallProfileId = reader.GetOrdinal("CallProfileId"),
            ChatProfileId = reader.GetOrdinal("ChatProfileId"),
            SupportChannel = reader.GetOrdinal("SupportChannel")
        };
    }
}
