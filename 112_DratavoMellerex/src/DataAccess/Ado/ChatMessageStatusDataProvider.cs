using Microsoft.Data.SqlClient;
using Dratavo.Mellerex.ChatService.Entities;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using System.CodeDom.Compiler;
using System.Data;
using Dratavo.Mellerex.ChatService.Implementation.DataAccess.Models;

namespace Dratavo.Mellerex.DataAccess.Ado;

#region entity

/// <summary>
/// Ado data access layer for the <see cref="ChatMessageStatus"/> entity and <see cref="ChatMessageStatusData"/>.
/// </summary>
[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public sealed class ChatMessageStatusDataProvider
(string connectionString) : IChatMessageStatusDataProvider
{
    private readonly string _connectionString =
        connectionString ?? throw new ArgumentNullException(nameof(connectionString));

    public async Task<ChatMessageWithStatusData> BatchAckMessages(IEnumerable<MessageAckDto> statusUpdates,
        CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);

        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();

        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessage_BatchAckMessages";

        var messageStatusTable = GetMessageStatusTableType(statusUpdates);
        command.Parameters.Add(new SqlParameter("@Records", messageStatusTable) { SqlDbType = SqlDbType.Structured });

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var messageAndStatuses = await ChatProviderUtils.ReadMessagesAndStatuses(reader, cancellationToken);
        return messageAndStatuses;
    }

    public async Task<IEnumerable<ChatMessageStatusData>> GetByRoomAndParticipantIdAsync(Guid participantId, Guid roomId, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessageStatus_GetByRoomAndParticipantId";
        command.Parameters.Add(new SqlParameter("@ParticipantId", GetValueOrDbNull(participantId)));
        command.Parameters.Add(new SqlParameter("@RoomId", GetValueOrDbNull(roomId)));

        var result = new List<ChatMessageStatusData>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var mapping = GetColumnMapping(reader);

        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(ParseEntity(reader, mapping));
        }

        return result;
    }

    static DataTable GetMessageStatusTableType(IEnumerable<MessageAckDto> requests)
    {
        DataTable dt = new();
        dt.Columns.Add(new DataColumn("MessageId", typeof(Guid)) { AllowDBNull = false });
        dt.Columns.Add(new DataColumn("ParticipantId", typeof(Guid)) { AllowDBNull = false });
        dt.Columns.Add(new DataColumn("Status", typeof(Int32)) { AllowDBNull = false });
        dt.Columns.Add(new DataColumn("StatusTime", typeof(Int64)) { AllowDBNull = false });

        foreach (var request in requests)
        {
            var dr = dt.NewRow();
            dr["MessageId"] = GetValueOrDbNull(request.MessageId);
            dr["ParticipantId"] = GetValueOrDbNull(request.ParticipantId);
            dr["Status"] = GetValueOrDbNull(request.Status);
            dr["StatusTime"] = GetValueOrDbNull(request.StatusTime);
            dt.Rows.Add(dr);
        }

        return dt;
    }

    #region parsing

    internal static ChatMessageStatusData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        var entity = new ChatMessageStatusData();

        entity.MessageId = (Guid)reader.GetValue(mapping.MessageId);
        entity.ParticipantId = (Guid)reader.GetValue(mapping.ParticipantId);
        entity.Status = (Int32)reader.GetValue(mapping.Status);

        object value;

        value = reader.GetValue(mapping.ReceivedTime);
        if (value != System.DBNull.Value)
        {
            entity.ReceivedTime = (Int64?)value;
        }

        value = reader.GetValue(mapping.ReadTime);
        if (value != System.DBNull.Value)
        {
            entity.ReadTime = (Int64?)value;
        }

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
        public int MessageId;
        public int ParticipantId;
        public int Status;
        public int ReceivedTime;
        public int ReadTime;
    }
    
    internal static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
    {
        return new OrdinalColumnMapping
        {
            MessageId = reader.GetOrdinal("MessageId"),
            ParticipantId = reader.GetOrdinal("ParticipantId"),
            Status = reader.GetOrdinal("Status"),
            ReceivedTime = reader.GetOrdinal("ReceivedTime"),
            ReadTime = reader.GetOrdinal("ReadTime")
        };
    }

    #endregion

    #endregion
}

#endregion
