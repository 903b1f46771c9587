/*
 * Reads and writes a chat message archive in SQL Server through stored procedures. Every public
 * method, once past its argument checks, opens its own connection, runs one procedure and walks
 * the returned result sets in a fixed order. For each result set it looks up column positions by
 * name once, stores them in a small ordinal mapping class, and reuses them for every row through
 * the matching private Convert overload. When an expected row or result set is missing, the query
 * methods return null, empty lists or a null tuple. InsertAsync writes one message row and returns
 * the affected-row count.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;
using System.Text;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;

public class ChatArchiveDataProvider : IChatArchiveDataProvider
{
    /// <summary>
    /// Connection string handed to a new SqlConnection on every call, so no connection is kept
    /// between calls.
    /// </summary>
    private readonly string _connectionString;

    public ChatArchiveDataProvider(string connectionString)
    {
        // Rejects a null or empty string here, so a bad configuration fails at construction rather
        // than on the first query.
        ArgumentException.ThrowIfNullOrEmpty(connectionString, nameof(connectionString));
        _connectionString = connectionString;
    }

    /// <summary>
    /// Expects up to three result sets: one room row that also carries SupportRequestId and
    /// SupportQueueName, then the participants, then all participants. It returns null only when
    /// the first set has no row. If a later set is absent, its list stays empty.
    /// </summary>
    public async Task<RoomArchiveDataExtended?> GetRoomExtendedAsync(Guid externalUserId, Guid roomId, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "dbo.ChatMessageArchive_GetRoomAndAllParticipants";
        command.Parameters.AddWithValue("@RoomId", roomId);
        command.Parameters.AddWithValue("@externalUserId", externalUserId);

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        // Only the first room row is read; any further rows in that set are ignored.
        if (!await reader.ReadAsync(cancellationToken))
        {
            return null;
        }

        var mappingRoom = CreateRoomOrdinalColumnMapping(reader);

        // The as casts give null instead of throwing when the resolved value is not a string.
        var extendedData = new RoomArchiveDataExtended
        {
            Room = Convert(reader, mappingRoom),
            Participants = new List<RoomParticipantArchiveData>(),
            ParticipantsAll = new List<RoomParticipantArchiveData>(),
            SrPubId = reader.GetValue("SupportRequestId").ResolveNull() as string,
            SrQueueName = reader.GetValue("SupportQueueName").ResolveNull() as string
        };

        // Second result set: Participants
        if (await reader.NextResultAsync(cancellationToken))
        {
            // A new mapping is built for each result set because ordinals belong to the set the
            // reader is currently on.
            var mappingRp = CreateRoomParticipantOrdinalColumnMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                var participant = Convert(reader, mappingRp);
                extendedData.Participants.Add(participant);
            }
        }
        // Third result set: ParticipantsAll
        if (await reader.NextResultAsync(cancellationToken))
        {
            // Same participant column layout as the second set. When the second set is missing,
            // NextResultAsync is false here too, and ParticipantsAll stays empty.
            var mappingRp = CreateRoomParticipantOrdinalColumnMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                var participant = Convert(reader, mappingRp);
                extendedData.ParticipantsAll.Add(participant);
            }
        }

        return extendedData;
    }

    public async Task GetMessagesAsync(Func<ChatMessageDataWithAttachment, Task> action, Guid roomId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(action, nameof(action));

        await using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "dbo.ChatMessageArchive_GetRoomAndMessages";
        command.Parameters.AddWithValue("@RoomId", roomId);
        command.Parameters.AddWithValue("@GetChatMessages", true);

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var mapping = CreateChatMessageOrdinalColumnMapping(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            var row = Convert(reader, mapping);
            // An exception from the callback stops the loop, and the await using declarations
            // still dispose the reader and connection.
            await action.Invoke(row);
        }
    }

    /// <summary>
    /// Buffers every row into a list. Because each row goes through the message Convert, attachment
    /// details are filled in only for rows whose Type is 1.
    /// </summary>
    public async Task<IEnumerable<ChatMessageDataWithAttachment>> GetAttachmentsAsync(Guid roomId, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "dbo.ChatMessageArchive_GetAttachments";
        command.Parameters.AddWithValue("@RoomId", roomId);

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var mapping = CreateChatMessageOrdinalColumnMapping(reader);
        var result = new List<ChatMessageDataWithAttachment>();

        while (await reader.ReadAsync(cancellationToken))
        {
            var row = Convert(reader, mapping);
            result.Add(row);
        }

        return result;
    }

    /// <summary>
    /// With both flags false, returns (null, null) without touching the database. Otherwise the
    /// result sets are read in order: the room row, then participant ids, then messages, skipping
    /// any part whose flag is off. If an expected set or room row is missing, the method returns
    /// (null, null) and discards anything already read.
    /// </summary>
    public async Task<(ChatArchiveRoom? RoomDetails, IEnumerable<ChatMessageDataWithAttachment>? ChatMessages)> GetRoomAndMessagesAsync(Guid userId, Guid roomId, bool getRoomDetails, bool getChatMessages, CancellationToken cancellationToken)
    {
        if (!getRoomDetails && !getChatMessages)
        {
            return (null, null);
        }

        await using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "dbo.ChatMessageArchive_GetRoomAndMessages";
        command.Parameters.AddWithValue("@UserId", userId);
        command.Parameters.AddWithValue("@RoomId", roomId);
        command.Parameters.AddWithValue("@GetRoomDetails", getRoomDetails);
        command.Parameters.AddWithValue("@GetChatMessages", getChatMessages);

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        ChatArchiveRoom? roomDetails = null;
        List<ChatMessageDataWithAttachment>? chatMessages = null;

        if (getRoomDetails)
        {
            // A missing room row gives (null, null) even when messages were also requested.
            if (!await reader.ReadAsync(cancellationToken))
            {
                return (null, null);
            }

            var roomMapping = CreateRoomOrdinalColumnMapping(reader);
            var roomData = Convert(reader, roomMapping);

            // The int room type is cast to the shared RoomType enum. Participants starts empty and
            // then collects only participant ids, and DisplayMessage is always null here.
            roomDetails = new ChatArchiveRoom
            {
                RoomId = roomData.Id,
                RoomType = (Share.Model.Room.RoomType)roomData.RoomType,
                RoomName = roomData.Name,
                CreationTime = roomData.CreationTime,
                DeletionTime = roomData.DeletionTime,
                Participants = new List<Guid>(),
                DisplayMessage = null
            };

            // If the participant set is missing, the room already built is dropped and (null,
            // null) is returned.
            if (!await reader.NextResultAsync(cancellationToken))
            {
                return (null, null);
            }

            var roomParticipantMapping = CreateRoomParticipantOrdinalColumnMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                var participant = Convert(reader, roomParticipantMapping);
                roomDetails.Participants.Add(participant.ParticipantId);
            }
        }

        if (getChatMessages)
        {
            // After room details, the reader must move past the participant set to reach messages.
            // When only messages are requested, they are the first set, so there is no
            // NextResultAsync call.
            if (getRoomDetails && !await reader.NextResultAsync(cancellationToken))
            {
                return (null, null);
            }

            chatMessages = new List<ChatMessageDataWithAttachment>();

            var messageMapping = CreateChatMessageOrdinalColumnMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                var message = Convert(reader, messageMapping);
                chatMessages.Add(message);
            }
        }

        return (roomDetails, chatMessages);
    }

    public async Task<IEnumerable<ChatArchiveRoom>> GetAllAsync(Guid userId, int? skip, int? take, CancellationToken cancellationToken)
    {
        var result = new List<ChatArchiveRoom>();

        await using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "dbo.ChatMessageArchive_GetRoomsByParticipant";
        command.Parameters.AddWithValue("@UserId", userId);
        command.Parameters.AddWithValue("@Skip", skip ?? 0);

        if (take.HasValue)
        {
            command.Parameters.AddWithValue("@Take", take.Value);
        }

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var roomMapping = CreateRoomOrdinalColumnMapping(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            var dataRoom = Convert(reader, roomMapping);

            // Only these five properties are copied. OwnerId is not carried over, and Participants
            // and DisplayMessage keep ChatArchiveRoom's defaults.
            var room = new ChatArchiveRoom
            {
                RoomId = dataRoom.Id,
                RoomType = (Share.Model.Room.RoomType)dataRoom.RoomType,
                RoomName = dataRoom.Name,
                CreationTime = dataRoom.CreationTime,
                DeletionTime = dataRoom.DeletionTime
            };

            result.Add(room);
        }

        return result;
    }

    /// <summary>
    /// The first result set is the participant list. The first row of the second set, if there is
    /// one, becomes the message; the list is empty and the message is null when their sets have no
    /// rows.
    /// </summary>
    public async Task<(IList<RoomParticipantArchiveData> Participants, ChatMessageDataWithAttachment? Message)> GetRoomParticipantsAndLastMessageAsync(Guid roomId, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;

        command.CommandText = "dbo.ChatMessageArchive_GetParticipantsAndLastMessage";
        command.Parameters.AddWithValue("@RoomId", roomId);

        var participants = new List<RoomParticipantArchiveData>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        var roomParticipantMapping = CreateRoomParticipantOrdinalColumnMapping(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            var participant = Convert(reader, roomParticipantMapping);

            participants.Add(participant);
        }

        ChatMessageDataWithAttachment? chatMessage = null;
        // Thanks to the short-circuit, ReadAsync runs only when a second set exists, and only its
        // first row is used.
        if (await reader.NextResultAsync(cancellationToken) && await reader.ReadAsync(cancellationToken))
        {
            // The mapping is built only after a row has been read, so an empty message set never
            // resolves columns.
            var messageMapping = CreateChatMessageOrdinalColumnMapping(reader);
            chatMessage = Convert(reader, messageMapping);
        }

        return (participants, chatMessage);
    }

    public async Task<int> InsertAsync(ChatMessageData value, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(value, nameof(value));
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessageArchive_Insert";
        command.Parameters.Add(new SqlParameter("@Id", value.Id));
        command.Parameters.Add(new SqlParameter("@RoomId", value.RoomId));
        // The type is given explicitly because a DBNull value alone does not tell SqlClient which
        // column type to use.
        command.Parameters.Add(new SqlParameter("@SenderId", SqlDbType.UniqueIdentifier) { Value = (object?)value.SenderId ?? DBNull.Value });
        command.Parameters.Add(new SqlParameter("@Type", value.PayloadType));
        command.Parameters.Add(new SqlParameter("@SendTime", value.SendTime));
        command.Parameters.Add(new SqlParameter("@Text", value.Text.ReplaceDbNulls()));

        return await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Id, RoomId, Type and SendTime are cast directly, so a database null in any of them throws
    /// InvalidCastException. SenderId may be null, and Text is left unset when it is null. Type 1
    /// is the only payload type that gets an attachment built from the file columns.
    /// </summary>
    private static ChatMessageDataWithAttachment Convert(SqlDataReader reader, ChatMessageOrdinalColumnMapping mapping)
    {
        var value = new ChatMessageDataWithAttachment
        {
            Id = (Guid)reader.GetValue(mapping.Id),
            RoomId = (Guid)reader.GetValue(mapping.RoomId),
            PayloadType = (int)reader.GetValue(mapping.PayloadType),
            SenderId = reader.GetValue(mapping.SenderId).ResolveNull() as Guid?,
            SendTime = (long)reader.GetValue(mapping.SendTime)
        };

        var textValue = reader.GetValue(mapping.Text);
        if (textValue != DBNull.Value)
        {
            value.Text = (byte[])textValue;
        }

        if (value.PayloadType == 1)
        {
            var attachment = new ChatAttachment();

            var dbValue = reader.GetValue(mapping.FileName);
            if (dbValue != DBNull.Value)
            {
                // FileName is stored as bytes and decoded as UTF-8; for example, the bytes 61 2E
                // 74 78 74 become "a.txt".
                attachment.Name = Encoding.UTF8.GetString((byte[])dbValue);
            }

            dbValue = reader.GetValue(mapping.FileSize);
            if (dbValue != DBNull.Value)
            {
                // Each attachment field is set only when its column is not a database null, so a
                // partly filled row still yields an attachment with the remaining fields at their
                // defaults.
                attachment.Size = (long)dbValue;
            }

            dbValue = reader.GetValue(mapping.FileHash);
            if (dbValue != DBNull.Value)
            {
                attachment.Hash = (string)dbValue;
            }

            value.Attachment = attachment;
        }
        
        return value;
    }

    /// <summary>
    /// Only Id is required. Every other column is optional and leaves its property at the default
    /// when null.
    /// </summary>
    private static RoomArchiveData Convert(SqlDataReader reader, RoomOrdinalColumnMapping mapping)
    {
        var value = new RoomArchiveData
        {
            Id = (Guid)reader.GetValue(mapping.Id)
        };

        var dbValue = reader.GetValue(mapping.Name);
        if (dbValue != DBNull.Value)
        {
            value.Name = (string)dbValue;
        }

        dbValue = reader.GetValue(mapping.RoomType);
        if (dbValue != DBNull.Value)
        {
            value.RoomType = (int)dbValue;
        }

        dbValue = reader.GetValue(mapping.OwnerId);
        if (dbValue != DBNull.Value)
        {
            value.OwnerId = (Guid?)dbValue;
        }

        dbValue = reader.GetValue(mapping.CreationTime);
        if (dbValue != DBNull.Value)
        {
            // SpecifyKind marks the stored time as UTC without shifting it: a stored 10:00 stays
            // 10:00 but is now tagged Utc.
            value.CreationTime = DateTime.SpecifyKind((DateTime)dbValue, DateTimeKind.Utc);
        }

        dbValue = reader.GetValue(mapping.DeletionTime);
        if (dbValue != DBNull.Value)
        {
            value.DeletionTime = DateTime.SpecifyKind((DateTime)dbValue, DateTimeKind.Utc);
        }

        return value;
    }

    /// <summary>
    /// All three columns are required; a database null in any of them makes its cast throw.
    /// </summary>
    private static RoomParticipantArchiveData Convert(SqlDataReader reader, RoomParticipantOrdinalColumnMapping mapping)
    {
        var value = new RoomParticipantArchiveData
        {
            ParticipantId = (Guid)reader.GetValue(mapping.ParticipantId),
            ExternalId = (string)reader.GetValue(mapping.ExternalId),
            DisplayName = (string)reader.GetValue(mapping.DisplayName),
        };

        return value;
    }

    /// <summary>
    /// Column names come from nameof on the ChatMessageData properties, so renaming a property
    /// changes which column is looked up. PayloadType is read from the "Type" column. GetOrdinal
    /// throws when a column is absent, so every result set read as messages must include the three
    /// file columns, even when it has no attachments.
    /// </summary>
    private static ChatMessageOrdinalColumnMapping CreateChatMessageOrdinalColumnMapping(SqlDataReader reader) => new()
    {
        Id = reader.GetOrdinal(nameof(ChatMessageData.Id)),
        RoomId = reader.GetOrdinal(nameof(ChatMessageData.RoomId)),
        SenderId = reader.GetOrdinal(nameof(ChatMessageData.SenderId)),
        PayloadType = reader.GetOrdinal("Type"),
        Text = reader.GetOrdinal(nameof(ChatMessageData.Text)),
        SendTime = reader.GetOrdinal(nameof(ChatMessageData.SendTime)),
        FileName = reader.GetOrdinal("FileName"),
        FileSize = reader.GetOrdinal("FileSize"),
        FileHash = reader.GetOrdinal("FileHash")
    };

    /// <summary>
    /// Room columns are looked up by literal name; every result set read as a room must have all
    /// six of them.
    /// </summary>
    private static RoomOrdinalColumnMapping CreateRoomOrdinalColumnMapping(SqlDataReader reader) => new()
    {
        Id = reader.GetOrdinal("Id"),
        Name = reader.GetOrdinal("Name"),
        RoomType = reader.GetOrdinal("RoomType"),
        OwnerId = reader.GetOrdinal("OwnerId"),
        CreationTime = reader.GetOrdinal("CreationTime"),
        DeletionTime = reader.GetOrdinal("DeletionTime")
    };

    /// <summary>
    /// Participant columns are looked up by literal name; both participant sets in
    /// GetRoomExtendedAsync use this same layout.
    /// </summary>
    private static RoomParticipantOrdinalColumnMapping CreateRoomParticipantOrdinalColumnMapping(SqlDataReader reader) => new()
    {
        ParticipantId = reader.GetOrdinal("ParticipantId"),
        ExternalId = reader.GetOrdinal("ExternalId"),
        DisplayName = reader.GetOrdinal("DisplayName")
    };

    /// <summary>
    /// Holds the column ordinals of one message result set. It is valid only while the reader stays
    /// on that set.
    /// </summary>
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

    /// <summary>
    /// Holds the column ordinals of one room result set, filled once before that set's rows are
    /// converted.
    /// </summary>
    private class RoomOrdinalColumnMapping
    {
        public int Id;
        public int Name;
        public int RoomType;
        public int OwnerId;
        public int CreationTime;
        public int DeletionTime;
    }

    /// <summary>
    /// Holds the column ordinals of one participant result set, rebuilt whenever the reader moves
    /// to another participant set.
    /// </summary>
    private class RoomParticipantOrdinalColumnMapping
    {
        public int ParticipantId;
        public int ExternalId;
        public int DisplayName;
    }
}
