namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;

/// <summary>
/// The <see cref="ChatMessageDataProvider" /> object provides object-based access to the table "dbo.ChatMessage".
/// </summary>
[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public sealed class ChatMessageDataProvider : IChatMessageDataProvider
{
    private readonly string _connectionString;

    public const int TextMaxLength = 4000;

    public async Task<int> InsertAsync(ChatMessageData value, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(value, nameof(value));
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessage_Insert";
        command.Parameters.Add(new SqlParameter("@Id", DBNullToNull(value.Id)));
        command.Parameters.Add(new SqlParameter("@RoomId", DBNullToNull(value.RoomId)));
        command.Parameters.Add(new SqlParameter("@SenderId", DBNullToNull(value.SenderId)));
        command.Parameters.Add(new SqlParameter("@Type", DBNullToNull(value.PayloadType)));
        command.Parameters.Add(new SqlParameter("@SendTime", DBNullToNull(value.SendTime)));

        if (value.Text != null)
        {
            command.Parameters.Add(new SqlParameter("@Text", DBNullToNull(value.Text)));
        }

        return await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Gets the messages of a room together with their statuses.
    /// </summary>
    /// <param name="roomId">The RoomId.</param>
    /// <param name="cancellationToken">The cancellationToken.</param>
    /// <returns>The <see cref="ChatMessageData" /> objects of the room and their statuses.</returns>
    public async Task<ChatMessageWithStatusData> GetByRoomAsync(Guid roomId, CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessage_GetByRoomWithStatus";
        command.Parameters.Add(new SqlParameter("@RoomId", DBNullToNull(roomId)));

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        return await ChatProviderUtils.ReadMessagesAndStatuses(reader, cancellationToken);
    }

    public async Task<ChatMessageWithStatusData> GetLatestMessage(Guid roomId, CancellationToken cancellationToken)
    {
        using (SqlConnection connection = new(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            using (SqlCommand command = connection.CreateCommand())
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.ChatMessage_GetLatest";
                command.Parameters.Add(new SqlParameter("@RoomId", DBNullToNull(roomId)));

                using var reader = await command.ExecuteReaderAsync(cancellationToken);
                
                if(!(await reader.ReadAsync(cancellationToken)))
                {
                    return new ChatMessageWithStatusData(Enumerable.Empty<ChatMessageData>(), Enumerable.Empty<ChatMessageStatusData>());
                }
                
                var mapping = GetColumnMapping(reader);
                var messageData = ParseEntity(reader, mapping);

                var statuses = new List<ChatMessageStatusData>();
                if (await reader.NextResultAsync(cancellationToken))
                {
                    var messageStatusMapping = ChatMessageStatusDataProvider.GetColumnMapping(reader);
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        var status = ChatMessageStatusDataProvider.ParseEntity(reader, messageStatusMapping);
                        statuses.Add(status);
                    }
                }

                return new ChatMessageWithStatusData([messageData], statuses);
            }
        }
    }

    /// <summary>
    ///     Initializes a new instance of the DataProvider object.
    /// </summary>
    public ChatMessageDataProvider(string connectionString)
    {
        _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
    }

    /// <summary>
    /// Gets a list of <see cref="ChatMessageData" /> objects matching the search criteria.
    /// </summary>
    /// <param name="id">The Id.</param>
    /// <param name="cancellationToken">The cancellationToken.</param>
    /// <returns>An enumerable list of <see cref="ChatMessageData" /> objects.</returns>
    public async Task<IEnumerable<ChatMessageData>> GetByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.GEN_ChatMessage_Get";
        command.Parameters.Add(new SqlParameter("@Id", DBNullToNull(id)));

        var result = new List<ChatMessageData>();

        using (var reader = await command.ExecuteReaderAsync(cancellationToken))
        {
            var mapping = GetColumnMapping(reader);

            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(ParseEntity(reader, mapping));
            }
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

    internal static ChatMessageData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        ChatMessageData result = new();
        result.Id = (Guid) reader.GetValue(mapping.Id);
        result.RoomId = (Guid) reader.GetValue(mapping.RoomId);
        result.SenderId = (Guid?) DBNullToNull(reader.GetValue(mapping.SenderId));
        result.PayloadType = (Int32) reader.GetValue(mapping.Type);
        object readerValue = reader.GetValue(mapping.Text);
        if (readerValue != DBNull.Value)
        {
            result.Text = (byte[]) readerValue;
        }

        result.SendTime = (Int64) reader.GetValue(mapping.SendTime);
        return result;
    }

    private static object DBNullToNull(object value)
    {
        if (value is DateTime && (DateTime) value == DateTime.MinValue)
        {
            return DBNull.Value;
        }

        return value switch
        {
            null => DBNull.Value,
            _ when value == DBNull.Value => null,
            _ => value
        };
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

    internal static ChatMessageDataProvider.OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
    {
        ChatMessageDataProvider.OrdinalColumnMapping mapping = new OrdinalColumnMapping();
        mapping.Id = reader.GetOrdinal("Id");
        mapping.RoomId = reader.GetOrdinal("RoomId");
        mapping.SenderId = reader.GetOrdinal("SenderId");
        mapping.Type = reader.GetOrdinal("Type");
        mapping.Text = reader.GetOrdinal("Text");
        mapping.SendTime = reader.GetOrdinal("SendTime");
        return mapping;
    }
}
