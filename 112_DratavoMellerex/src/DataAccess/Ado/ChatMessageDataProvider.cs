using Microsoft.Data.SqlClient;
using Dratavo.Mellerex.ChatService.Entities;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using System.CodeDom.Compiler;
using System.Data;
using Dratavo.Mellerex.ChatService.Implementation.DataAccess.Models;
using System.Data.Common;

namespace Dratavo.Mellerex.DataAccess.Ado;

#region entity

/// <summary>
/// Ado data access layer for the <see cref="ChatMessage"/> entity and <see cref="ChatMessageData"/>.
/// </summary>
[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public sealed class ChatMessageDataProvider
(string connectionString) : IChatMessageDataProvider
{
    private readonly string _connectionString =
        connectionString ?? throw new ArgumentNullException(nameof(connectionString));

    public const int TextMaxLength = 4000;

    public async Task<int> InsertAsync(ChatMessageData value, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(value);

        using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessage_Insert";
        command.Parameters.Add(new SqlParameter("@Id", GetValueOrDbNull(value.Id)));
        command.Parameters.Add(new SqlParameter("@RoomId", GetValueOrDbNull(value.RoomId)));
        command.Parameters.Add(new SqlParameter("@SenderId", GetValueOrDbNull(value.SenderId)));
        command.Parameters.Add(new SqlParameter("@Type", GetValueOrDbNull(value.PayloadType)));
        command.Parameters.Add(new SqlParameter("@Text", GetValueOrDbNull(value.Text)));
        command.Parameters.Add(new SqlParameter("@SendTime", GetValueOrDbNull(value.SendTime)));

        return await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<ChatMessageWithStatusData> GetByRoomAsync(Guid roomId, CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessage_GetByRoomWithStatus";
        command.Parameters.Add(new SqlParameter("@RoomId", GetValueOrDbNull(roomId)));

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var combinedMessages = await ChatProviderUtils.ReadMessagesAndStatuses(reader, cancellationToken);

        return combinedMessages;
    }

    public async Task<ChatMessageWithStatusData> GetLatestMessage(Guid roomId, CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessage_GetLatest";
        command.Parameters.Add(new SqlParameter("@RoomId", GetValueOrDbNull(roomId)));

        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        if (await reader.ReadAsync(cancellationToken))
        {
            OrdinalColumnMapping mapping = GetColumnMapping(reader);
            ChatMessageData message = ParseEntity(reader, mapping);
            List<ChatMessageStatusData> messageStatuses = [];

            if (await reader.NextResultAsync(cancellationToken))
            {
                var messageStatusMapping = ChatMessageStatusDataProvider.GetColumnMapping(reader);
                while (await reader.ReadAsync(cancellationToken))
                {
                    messageStatuses.Add(ChatMessageStatusDataProvider.ParseEntity(reader, messageStatusMapping));
                }
            }

            return new(new[] { message }, messageStatuses);
        }

        return new ChatMessageWithStatusData(Enumerable.Empty<ChatMessageData>(),
            Enumerable.Empty<ChatMessageStatusData>());
    }

    public async Task<IEnumerable<ChatMessageData>> GetByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.GEN_ChatMessage_Get";
        command.Parameters.Add(new SqlParameter("@Id", GetValueOrDbNull(id)));

        var result = new List<ChatMessageData>();

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        OrdinalColumnMapping mapping = GetColumnMapping(reader);

        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(ParseEntity(reader, mapping));
        }

        return result;
    }

    public async Task MoveToArchiveAsync(Guid roomId, CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessage_MoveToArchive";

        command.Parameters.AddWithValue("@RoomId", roomId);

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    #region parsing

    internal static ChatMessageData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        var entity = new ChatMessageData();

        entity.Id = (Guid)reader.GetValue(mapping.Id);
        entity.RoomId = (Guid)reader.GetValue(mapping.RoomId);
        entity.SenderId = (Guid)reader.GetValue(mapping.SenderId);
        entity.PayloadType = (int)reader.GetValue(mapping.Type);

        object value;

        value = reader.GetValue(mapping.Text);
        if (value != System.DBNull.Value)
        {
            entity.Text = (byte[])value;
        }

        entity.SendTime = (long)reader.GetValue(mapping.SendTime);

        return entity;
    }

    #region Misc

    static object GetValueOrDbNull(object value)
    {
        if (value is DateTime time && time == DateTime.MinValue)
        {
            return DBNull.Value;
        }

        if (value == null)
        {
            return DBNull.Value;
        }

        if ((value == DBNull.Value))
        {
            return null;
        }

        return value;
    }

    internal class OrdinalColumnMapping
    {
        public int Id;
        public int RoomId;
        public int SenderId;
        public int Type;
        public int Text;
        public int SendTime;
    }

    internal static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
    {
        return new OrdinalColumnMapping
        {
            Id = reader.GetOrdinal("Id"),
            RoomId = reader.GetOrdinal("RoomId"),
            SenderId = reader.GetOrdinal("SenderId"),
            Type = reader.GetOrdinal("Type"),
            Text = reader.GetOrdinal("Text"),
            SendTime = reader.GetOrdinal("SendTime")
        };
    }

    #endregion

    #endregion
}

public record ChatMessageWithStatusData(IEnumerable<ChatMessageData> Messages,
    IEnumerable<ChatMessageStatusData> Statuses);

#endregion
