/*
 * Reads and writes file transfer records in SQL Server through stored procedures, one per
 * operation, turning each result row into a FileTransferData. Every public method opens its own
 * connection and command, so the class keeps no state beyond the connection string and needs no
 * call order. Single-row operations return the first row the procedure yields, or null when it
 * yields none; list operations return every row, or an empty list. Columns are found by name
 * before mapping, so each procedure must return the nine names listed in
 * CreateOrdinalColumnMapping.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.FileTransfer;

public class FileTransferDataProvider : IFileTransferDataProvider
{
    private readonly string _connectionString;

    public FileTransferDataProvider(string connectionString)
    {
        // A null connection string is rejected at construction rather than on the first database
        // call.
        _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
    }

    public async Task<FileTransferData> GetAsync(Guid sessionId, CancellationToken cancellationToken = default)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        using var command = new SqlCommand("FileTransfer_Get", connection)
        {
            CommandType = CommandType.StoredProcedure
        };

        command.Parameters.AddWithValue("@SessionId", sessionId);

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        // Only the first row is mapped and any further rows are ignored; no row gives null, so
        // callers must check the result before using it.
        return await reader.ReadAsync(cancellationToken)
            ? Map(reader)
            : null;
    }

    public async Task<FileTransferData> AddAsync(FileTransferData data, string serverId,
        CancellationToken cancellationToken = default)
    {
        // Only data is checked here; serverId is passed through as given.
        ArgumentNullException.ThrowIfNull(data);

        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        using var command = new SqlCommand("FileTransfer_Insert", connection)
        {
            CommandType = CommandType.StoredProcedure
        };

        command.Parameters.AddWithValue("@SessionId", data.SessionId);
        command.Parameters.AddWithValue("@DsSessionId", data.DsSessionId);
        command.Parameters.AddWithValue("@UserId", data.UserId);

        // RoomId and UploadRequest are added only when present, so a null RoomId or a null or
        // empty UploadRequest leaves the parameter out of the call instead of sending a NULL
        // value.
        if (data.RoomId.HasValue)
        {
            command.Parameters.AddWithValue("@RoomId", data.RoomId.Value);
        }

        command.Parameters.AddWithValue("@ServerId", serverId);

        if (!string.IsNullOrEmpty(data.UploadRequest))
        {
            command.Parameters.AddWithValue("@UploadRequest", data.UploadRequest);
        }

        // The row the procedure returns is mapped into a new object, so the caller gets the record
        // as read back rather than the instance it passed in.
        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        return await reader.ReadAsync(cancellationToken)
            ? Map(reader)
            : null;
    }

    /// <summary>
    /// The counts are sent as given, for example 3 and 10 for three of ten blocks done; nothing
    /// here checks one against the other.
    /// </summary>
    public async Task<FileTransferData> UpdateAsync(Guid sessionId, int blocksTransferred, int totalBlocks,
        CancellationToken cancellationToken = default)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        using var command = new SqlCommand("FileTransfer_Update", connection)
        {
            CommandType = CommandType.StoredProcedure
        };

        command.Parameters.AddWithValue("@SessionId", sessionId);
        command.Parameters.AddWithValue("@BlocksTransferred", blocksTransferred);
        command.Parameters.AddWithValue("@TotalBlocks", totalBlocks);

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        return await reader.ReadAsync(cancellationToken)
            ? Map(reader)
            : null;
    }

    public async Task<FileTransferData> DeleteAsync(Guid sessionId, Guid? userId,
        CancellationToken cancellationToken = default)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        using var command = new SqlCommand("FileTransfer_Delete", connection)
        {
            CommandType = CommandType.StoredProcedure
        };

        command.Parameters.AddWithValue("@SessionId", sessionId);

        // Without userId the @UserId parameter is not sent at all; with it, the procedure receives
        // both keys.
        if (userId.HasValue)
        {
            command.Parameters.AddWithValue("@UserId", userId.Value);
        }

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        return await reader.ReadAsync(cancellationToken)
            ? Map(reader)
            : null;
    }

    /// <summary>
    /// Collects every row the procedure yields for this user and server; no rows give an empty
    /// list, never null.
    /// </summary>
    public async Task<IList<FileTransferData>> DeleteByPidAsync(Guid userId, string serverId,
        CancellationToken cancellationToken = default)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        using var command = new SqlCommand("FileTransfer_DeleteByPid", connection)
        {
            CommandType = CommandType.StoredProcedure
        };

        command.Parameters.AddWithValue("@UserId", userId);
        command.Parameters.AddWithValue("@ServerId", serverId);
        var result = new List<FileTransferData>();

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        // Ordinals are resolved once before the loop and reused for each row, unlike the
        // single-row Map overload, which resolves them on every call.
        var mapping = CreateOrdinalColumnMapping(reader);

        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(Map(reader, mapping));
        }

        return result;
    }

    public async Task<List<FileTransferData>> GetByDeviceAsync(Guid userId, Guid? roomId,
        CancellationToken cancellationToken = default)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        using var command = new SqlCommand("FileTransfer_GetByDevice", connection)
        {
            CommandType = CommandType.StoredProcedure
        };

        command.Parameters.AddWithValue("@UserId", userId);

        // As in AddAsync, a missing room leaves @RoomId out of the call.
        if (roomId.HasValue)
        {
            command.Parameters.AddWithValue("@RoomId", roomId.Value);
        }

        var result = new List<FileTransferData>();

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var mapping = CreateOrdinalColumnMapping(reader);

        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(Map(reader, mapping));
        }

        return result;
    }

    /// <summary>
    /// Single-row path: resolves ordinals from the reader's schema, then maps the current row.
    /// </summary>
    private static FileTransferData Map(SqlDataReader reader)
    {
        var mapping = CreateOrdinalColumnMapping(reader);

        return Map(reader, mapping);
    }

    /// <summary>
    /// The reader must already sit on a row after ReadAsync returned true. All columns except
    /// RoomId, UploadRequest and UpdateTime use typed getters, which throw on a database NULL;
    /// those three go through SqlProviderUtils.ResolveNull before the cast.
    /// </summary>
    private static FileTransferData Map(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        return new FileTransferData
        {
            SessionId = reader.GetGuid(mapping.SessionId),
            DsSessionId = reader.GetGuid(mapping.DsSessionId),
            UserId = reader.GetGuid(mapping.UserId),
            RoomId = (Guid?)SqlProviderUtils.ResolveNull(reader.GetValue(mapping.RooomId)),
            UploadRequest = (string)SqlProviderUtils.ResolveNull(reader.GetValue(mapping.UploadRequest)),
            CreationTime = reader.GetDateTime(mapping.CreationTime),
            UpdateTime =
                (DateTime?)SqlProviderUtils.ResolveNull(reader.GetValue(mapping.UpdateTime)),
            BlocksTransferred = reader.GetInt32(mapping.BlocksTransferred),
            TotalBlocks = reader.GetInt32(mapping.TotalBlocks)
        };
    }

    /// <summary>
    /// GetOrdinal throws IndexOutOfRangeException for an absent column name, so in the list methods
    /// a procedure lacking any of these columns fails even when it returns no rows.
    /// </summary>
    private static OrdinalColumnMapping CreateOrdinalColumnMapping(SqlDataReader reader)
    {
        return new OrdinalColumnMapping
        {
            SessionId = reader.GetOrdinal("SessionId"),
            DsSessionId = reader.GetOrdinal("DsSessionId"),
            UserId = reader.GetOrdinal("UserId"),
            RooomId = reader.GetOrdinal("RoomId"),
            UploadRequest = reader.GetOrdinal("UploadRequest"),
            CreationTime = reader.GetOrdinal("CreationTime"),
            UpdateTime = reader.GetOrdinal("UpdateTime"),
            BlocksTransferred = reader.GetOrdinal("BlocksTransferred"),
            TotalBlocks = reader.GetOrdinal("TotalBlocks")
        };
    }

    /// <summary>
    /// Holds the column positions found by name so the row mapping can read by index.
    /// </summary>
    internal class OrdinalColumnMapping
    {
        public int SessionId;
        public int DsSessionId;
        public int UserId;
        public int RooomId;
        public int UploadRequest;
        public int CreationTime;
        public int UpdateTime;
        public int BlocksTransferred;
        public int TotalBlocks;
    }
}
