using Microsoft.Data.SqlClient;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Utils.Sql;
using System.Data;

namespace Dratavo.Mellerex.ChatService.Implementation.DataAccess.Extensions;

public class ChatArchiveDataProvider : IChatArchiveDataProvider
{
    private readonly string _connectionString;

    public ChatArchiveDataProvider(string connectionString)
    {
        ArgumentException.ThrowIfNullOrEmpty(connectionString, nameof(connectionString));
        _connectionString = connectionString;
    }

    public async Task<RoomArchiveDataExtended?> GetRoomExtendedAsync(Guid externalUserId, Guid roomId, CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessageArchive_GetRoomAndAllParticipants";

        command.Parameters.AddWithValue("@RoomId", roomId);
        command.Parameters.AddWithValue("@externalUserId", externalUserId);

        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        if (!await reader.ReadAsync(cancellationToken))
        {
            return null;
        }

        var roomMapping = GetColumnOrdinals(reader);
        var roomData = GetDataFromReader(reader, roomMapping);
        var data = new RoomArchiveDataExtended
        {
            Room = roomData,
            Participants = new List<RoomParticipantArchiveData>(),
            ParticipantsAll = new List<RoomParticipantArchiveData>(),
            SrPubId = (string?)reader.GetValue("SupportRequestId").ResolveNull(),
            SrQueueName = (string?)reader.GetValue("SupportQueueName").ResolveNull(),
        };

        RoomParticipantOrdinalColumnMapping roomParticipantMapping;
        if (await reader.NextResultAsync(cancellationToken))
        {
            roomParticipantMapping = GetRoomParticipantColumnOrdinals(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                data.Participants.Add(GetDataFromReader(reader, roomParticipantMapping));
            }
        }

        if (await reader.NextResultAsync(cancellationToken))
        {
            roomParticipantMapping = GetRoomParticipantColumnOrdinals(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                data.ParticipantsAll.Add(GetDataFromReader(reader, roomParticipantMapping));
            }
        }
        return data;
    }

    public async Task GetMessagesAsync(Func<ChatMessageDataWithAttachment, Task> action, Guid roomId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(action, nameof(action));

        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessageArchive_GetRoomAndMessages";

        command.Parameters.AddWithValue("@RoomId", roomId);
        command.Parameters.AddWithValue("@GetChatMessages", true);

        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var mapping = GetChatMessageColumnOrdinals(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            var chatMessage = GetDataFromReader(reader, mapping);
            await action.Invoke(chatMessage);
        }
    }

    public async Task<(ChatArchiveRoom? RoomDetails, IEnumerable<ChatMessageDataWithAttachment>? ChatMessages)> GetRoomAndMessagesAsync(
        Guid userId, Guid roomId, bool getRoomDetails, bool getChatMessages, CancellationToken cancellationToken)
    {
        if (!getRoomDetails && !getChatMessages)
        {
            return (null, null);
        }

        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessageArchive_GetRoomAndMessages";

        command.Parameters.AddWithValue("@UserId", userId);
        command.Parameters.AddWithValue("@RoomId", roomId);
        command.Parameters.AddWithValue("@GetRoomDetails", getRoomDetails);
        command.Parameters.AddWithValue("@GetChatMessages", getChatMessages);

        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        ChatArchiveRoom? roomDetails = null;
        List<ChatMessageDataWithAttachment>? chatMessages = null;

        if (getRoomDetails)
        {
            if (!await reader.ReadAsync(cancellationToken))
            {
                return (null, null);
            }

            var roomMapping = GetColumnOrdinals(reader);
            var roomData = GetDataFromReader(reader, roomMapping);

            roomDetails = new ChatArchiveRoom
            {
                RoomId = roomData.Id,
                RoomType = (RoomType)roomData.RoomType,
                RoomName = roomData.Name,
                CreationTime = roomData.CreationTime,
                DeletionTime = roomData.DeletionTime,
                Participants = new List<Guid>(),
                DisplayMessage = null
            };

            if (!await reader.NextResultAsync(cancellationToken))
            {
                return (null, null);
            }

            var roomParticipantMapping = GetRoomParticipantColumnOrdinals(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                var participantData = GetDataFromReader(reader, roomParticipantMapping);
                roomDetails.Participants!.Add(participantData.ParticipantId);
            }
        }

        if (getChatMessages)
        {
            if (getRoomDetails && !await reader.NextResultAsync(cancellationToken))
            {
                return (null, null);
            }

            chatMessages = new List<ChatMessageDataWithAttachment>();
            var messageMapping = GetChatMessageColumnOrdinals(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                var chatMessage = GetDataFromReader(reader, messageMapping);
                chatMessages.Add(chatMessage);
            }
        }

        return (roomDetails, chatMessages);
    }

    public async Task<IEnumerable<ChatArchiveRoom>> GetAllAsync(Guid userId, int? skip, int? take, CancellationToken cancellationToken)
    {
        var result = new List<ChatArchiveRoom>();

        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessageArchive_GetRoomsByParticipant";

        command.Parameters.AddWithValue("@UserId", userId);
        command.Parameters.AddWithValue("@Skip", skip ?? 0);
        
        if (take.HasValue)
        {
            command.Parameters.AddWithValue("@Take", take.Value);
        }

        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var roomMapping = GetColumnOrdinals(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            var roomData = GetDataFromReader(reader, roomMapping);
            var room = new ChatArchiveRoom
            {
                RoomId = roomData.Id,
                RoomType = (RoomType)roomData.RoomType,
                RoomName = roomData.Name,
                CreationTime = roomData.CreationTime,
                DeletionTime = roomData.DeletionTime
            };
            result.Add(room);
        }

        return result;
    }

    public async Task<(IList<RoomParticipantArchiveData> Participants, ChatMessageDataWithAttachment? LastMessage)> GetRoomParticipantsAndLastMessageAsync(
        Guid roomId, CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessageArchive_GetParticipantsAndLastMessage";

        command.Parameters.AddWithValue("@RoomId", roomId);

        var participants = new List<RoomParticipantArchiveData>();
        ChatMessageDataWithAttachment? chatMessage = null;

        using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var roomParticipantMapping = GetRoomParticipantColumnOrdinals(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            var participantData = GetDataFromReader(reader, roomParticipantMapping);
            participants.Add(participantData);
        }

        if (await reader.NextResultAsync(cancellationToken) && await reader.ReadAsync(cancellationToken))
        {
            var messageMapping = GetChatMessageColumnOrdinals(reader);
            chatMessage = GetDataFromReader(reader, messageMapping);
        }

        return (participants, chatMessage);
    }

    private static ChatMessageDataWithAttachment GetDataFromReader(
        SqlDataReader reader,
        ChatMessageOrdinalColumnMapping mapping)
    {
        var data = new ChatMessageDataWithAttachment();

        data.Id = (Guid)reader.GetValue(mapping.Id);
        data.RoomId = (Guid)reader.GetValue(mapping.RoomId);
        data.SenderId = (Guid)reader.GetValue(mapping.SenderId);
        data.PayloadType = (int)reader.GetValue(mapping.PayloadType);

        var text = reader.GetValue(mapping.Text);

        if (text != DBNull.Value)
        {
            data.Text = (byte[])text;
        }

        data.SendTime = (long)reader.GetValue(mapping.SendTime);

        if (data.PayloadType == 1)
        {
            var fileName = reader.GetValue(mapping.FileName);
            if (fileName != DBNull.Value)
            {
                data.FileName = (string)fileName;
            }

            var fileSize = reader.GetValue(mapping.FileSize);
            if (fileSize != DBNull.Value)
            {
                data.FileSize = (long)fileSize;
            }

            var fileHash = reader.GetValue(mapping.FileHash);
            if (fileHash != DBNull.Value)
            {
                data.FileHash = (string)fileHash;
            }
        }

        return data;
    }
    
    private static RoomArchiveData GetDataFromReader(SqlDataReader reader, RoomOrdinalColumnMapping mapping)
    {
        var data = new RoomArchiveData();

        data.Id = (Guid)reader.GetValue(mapping.Id);

        var name = reader.GetValue(mapping.Name);
        if (name != DBNull.Value)
        {
            data.Name = (string)name;
        }

        var roomType = reader.GetValue(mapping.RoomType);
        if (roomType != DBNull.Value)
        {
            data.RoomType = (int)roomType;
        }

        var ownerId = reader.GetValue(mapping.OwnerId);
        if (ownerId != DBNull.Value)
        {
            data.OwnerId = (Guid?)ownerId;
        }

        var creationTime = reader.GetValue(mapping.CreationTime);
        if (creationTime != DBNull.Value)
        {
            data.CreationTime = DateTime.SpecifyKind((DateTime)creationTime, DateTimeKind.Utc);
        }

        var deletionTime = reader.GetValue(mapping.DeletionTime);
        if (deletionTime != DBNull.Value)
        {
            data.DeletionTime = DateTime.SpecifyKind((DateTime)deletionTime, DateTimeKind.Utc);
        }

        return data;
    }

    private static RoomParticipantArchiveData GetDataFromReader(SqlDataReader reader, RoomParticipantOrdinalColumnMapping mapping)
    {
        return new()
        {
            ParticipantId = (Guid)reader.GetValue(mapping.ParticipantId),
            ExternalId = (string)reader.GetValue(mapping.ExternalId),
            DisplayName = (string)reader.GetValue(mapping.DisplayName)
        };
    }

    private static ChatMessageOrdinalColumnMapping GetChatMessageColumnOrdinals(SqlDataReader data)
    {
        return new ChatMessageOrdinalColumnMapping
        {
            Id = data.GetOrdinal("Id"),
            RoomId = data.GetOrdinal("RoomId"),
            SenderId = data.GetOrdinal("SenderId"),
            PayloadType = data.GetOrdinal("Type"),
            Text = data.GetOrdinal("Text"),
            SendTime = data.GetOrdinal("SendTime"),
            FileName = data.GetOrdinal("FileName"),
            FileSize = data.GetOrdinal("FileSize"),
            FileHash = data.GetOrdinal("FileHash"),
        };
    }

    private static RoomOrdinalColumnMapping GetColumnOrdinals(SqlDataReader data)
    {
        return new RoomOrdinalColumnMapping
        {
            Id = data.GetOrdinal("Id"),
            Name = data.GetOrdinal("Name"),
            RoomType = data.GetOrdinal("RoomType"),
            OwnerId = data.GetOrdinal("OwnerId"),
            CreationTime = data.GetOrdinal("CreationTime"),
            DeletionTime = data.GetOrdinal("DeletionTime"),
        };
    }

    private static RoomParticipantOrdinalColumnMapping GetRoomParticipantColumnOrdinals(SqlDataReader data)
    {
        return new RoomParticipantOrdinalColumnMapping
        {
            ParticipantId = data.GetOrdinal("ParticipantId"),
            ExternalId = data.GetOrdinal("ExternalId"),
            DisplayName = data.GetOrdinal("DisplayName")
        };
    }

    private class ChatMessageOrdinalColumnMapping
    {
        public int Id;
        public int RoomId;
        public int SenderId;
        public int PayloadType;
        public int Text;
        public int SendTime;
        public int FileName;
        public int FileSize;
        public int FileHash;
    }

    private class RoomOrdinalColumnMapping
    {
        public int Id;
        public int Name;
        public int RoomType;
        public int OwnerId;
        public int CreationTime;
        public int DeletionTime;
    }

    private class RoomParticipantOrdinalColumnMapping
    {
        public int ParticipantId;
        public int ExternalId;
        public int DisplayName;
    }
}
