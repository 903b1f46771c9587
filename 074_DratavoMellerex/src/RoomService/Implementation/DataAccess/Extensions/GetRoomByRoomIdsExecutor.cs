/*
 * Loads room rows for individual room ids through the batching base class. A caller awaits
 * GetRoomByRoomId, and the base class later passes a batch of collected ids to OnBatchExecute.
 * That method drops duplicates and makes one stored procedure call with the ids as a table-valued
 * parameter. OnResponse then gives every pending request the rows whose Id equals its own id.
 * Column ordinals are resolved once per reader and reused for every row.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Services;

namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;

public class GetRoomByRoomIdsExecutor : BatchingExecutor<Guid, IEnumerable<RoomData>>
{
    /// <summary>
    /// The base constructor runs before this check, so it receives the string even when it is
    /// empty. This check then rejects empty and whitespace-only strings with ArgumentNullException,
    /// not only null.
    /// </summary>
    public GetRoomByRoomIdsExecutor(string connectionString, IOptions<ConcurrencyConfiguration> concurrencyConfiguration) : base(connectionString, concurrencyConfiguration)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new ArgumentNullException(nameof(connectionString));
        }
    }

    public async Task<IEnumerable<RoomData>>GetRoomByRoomId(Guid roomId)
    {
        return await base.Execute(roomId);
    }

    /// <summary>
    /// Every pending request is completed from the same batch result. Where is lazy, so filtering
    /// happens when the caller enumerates, not here. A room id with no row gets an empty sequence,
    /// and a null batch result gives null. For example, requests A, A, B share the rows for A and
    /// B, and both A callers see the A rows.
    /// </summary>
    protected override void OnResponse(IEnumerable<(Guid roomId, TaskCompletionSource<IEnumerable<RoomData>> task)> requests, IEnumerable<RoomData> batchResult)
    {
        foreach (var (roomId, task) in requests)
        {
            try
            {
                var roomData = batchResult?.Where(x => x.Id == roomId);
                task.SetResult(roomData);
            }
            catch (Exception ex)
            {
                task.SetException(ex);
            }
        }
    }

    /// <summary>
    /// Reports a request as unique when the set does not already hold its id; filling the set is
    /// left to the caller.
    /// </summary>
    protected override bool IsUniqueData(Guid req, HashSet<Guid> reqUniqueCollection)
    {
        return !reqUniqueCollection.Contains(req);
    }

    protected override async Task<IEnumerable<RoomData>> OnBatchExecute(SqlConnection conn, IEnumerable<Guid> batch,
        CancellationToken cancellation)
    {
        // Distinct keeps the table-valued parameter to one row per id, e.g. a batch A, A, B sends
        // only A and B.
        var unique = batch.Distinct();
        return await GetRoomByRoomIds(conn, unique, cancellation);
    }

#region GetRoomByRoomIds

    private async Task<IEnumerable<RoomData>> GetRoomByRoomIds(
        SqlConnection connection,
        IEnumerable<Guid> roomIds,
        CancellationToken cancellationToken
    )
    {
        await using (SqlCommand cmd = connection.CreateCommand())
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "dbo.Room_GetByIds";
            // The single non-null Guid column must match the table type the procedure declares for
            // @RoomIds. An empty id list still sends a table with zero rows.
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
                // Ordinals are resolved by name once, before the loop; GetOrdinal throws if the
                // result lacks any listed column.
                RoomDataProvider.OrdinalColumnMapping columnMapping = MapOrdinalsToColumns(reader);

                List<RoomData> retrievedData = new List<RoomData>();

                while (await reader.ReadAsync(cancellationToken))
                {
                    retrievedData.Add(GetRoomData(reader, columnMapping));
                }

                // The list is fully built before the reader and command are disposed, so callers
                // never read from a closed reader.
                return retrievedData;
            }
        }
    }

    private static RoomData GetRoomData(
        SqlDataReader reader,
        RoomDataProvider.OrdinalColumnMapping columnMapping
    )
    {
        // Id and IsP2P are cast without a DBNull check, so they are treated as required columns.
        // Other columns keep their default value when NULL.
        RoomData retrievedRoomData = new RoomData()
        {
            Id = (System.Guid)reader.GetValue(columnMapping.Id),
        };

        object fieldValue = reader.GetValue(columnMapping.Name);
        if (fieldValue != DBNull.Value)
        {
            retrievedRoomData.Name = (System.String)fieldValue;
        }

        fieldValue = reader.GetValue(columnMapping.RoomType);
        if (fieldValue != DBNull.Value)
        {
            retrievedRoomData.RoomType = (System.Nullable<System.Int32>)fieldValue;
        }

        retrievedRoomData.IsP2P = (System.Boolean)reader.GetValue(columnMapping.IsP2P);

        fieldValue = reader.GetValue(columnMapping.OwnerId);
        if (fieldValue != DBNull.Value)
        {
            retrievedRoomData.OwnerId = (System.Nullable<System.Guid>)fieldValue;
        }

        fieldValue = reader.GetValue(columnMapping.CreationTime);
        if (fieldValue != DBNull.Value)
        {
            // SpecifyKind only labels the stored value as UTC; it does not shift the clock time.
            retrievedRoomData.CreationTime = DateTime.SpecifyKind((System.DateTime)fieldValue, DateTimeKind.Utc);
        }

        fieldValue = reader.GetValue(columnMapping.RoomProfileId);
        if (fieldValue != DBNull.Value)
        {
            retrievedRoomData.RoomProfileId = (System.Nullable<System.Guid>)fieldValue;
        }

        fieldValue = reader.GetValue(columnMapping.CallProfileId);
        if (fieldValue != DBNull.Value)
        {
            retrievedRoomData.CallProfileId = (System.Nullable<System.Guid>)fieldValue;
        }

        fieldValue = reader.GetValue(columnMapping.ChatProfileId);
        if (fieldValue != DBNull.Value)
        {
            retrievedRoomData.ChatProfileId = (System.Nullable<System.Guid>)fieldValue;
        }

        retrievedRoomData.SupportChannel = (int?)reader.GetValue(columnMapping.SupportChannel);

        return retrievedRoomData;
    }

    private static RoomDataProvider.OrdinalColumnMapping MapOrdinalsToColumns(
        SqlDataReader reader)
    {
        return new RoomDataProvider.OrdinalColumnMapping()
        {
            Id = reader.GetOrdinal("Id"),
            Name = reader.GetOrdinal("Name"),
            RoomType = reader.GetOrdinal("RoomType"),
            IsP2P = reader.GetOrdinal("IsP2P"),
            OwnerId = reader.GetOrdinal("OwnerId"),
            CreationTime = reader.GetOrdinal("CreationTime"),
            ActivityTime = reader.GetOrdinal("ActivityTime"),
            RoomProfileId = reader.GetOrdinal("RoomProfileId"),
            CallProfileId = reader.GetOrdinal("CallProfileId"),
            ChatProfileId = reader.GetOrdinal("ChatProfileId"),
            SupportChannel = reader.GetOrdinal("SupportChannel"),
        };
    }

#endregion
}
