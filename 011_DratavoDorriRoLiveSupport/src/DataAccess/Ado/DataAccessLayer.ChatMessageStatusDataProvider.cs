namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;

/// <summary>
/// The <see cref="ChatMessageStatusDataProvider" /> object provides object-based access to the table "dbo.ChatMessageStatus".
/// </summary>
[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public sealed class ChatMessageStatusDataProvider : IChatMessageStatusDataProvider
{
    private readonly string _connectionString;

    public async Task<ChatMessageWithStatusData> BatchAckMessages(IEnumerable<MessageAckDto> statusUpdates, CancellationToken cancellationToken)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);

        using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessage_BatchAckMessages";

        var table = CreateBulkUpdateRecords(statusUpdates);

        command.Parameters.Add(new SqlParameter("@Records", table)
        {
            SqlDbType = SqlDbType.Structured,
        });

        using var reader = await command.ExecuteReaderAsync(cancellationToken);
        return await ChatProviderUtils.ReadMessagesAndStatuses(reader, cancellationToken);
    }

    /// <summary>
    /// Gets a list of <see cref="ChatMessageStatusData" />  by RoomId and ParticipantId.
    /// </summary>
    /// <param name="participantId">The ParticipantId.</param>
    /// <param name="roomId">The RoomId.</param>
    /// <param name="cancellationToken">The cancellationToken.</param>
    /// <returns> An enumerable list of object.</returns>
    public async Task<IEnumerable<ChatMessageStatusData>> GetByRoomAndParticipantIdAsync(Guid participantId, Guid roomId, CancellationToken cancellationToken)
    {
        await using SqlConnection connection = new(_connectionString);
        await connection.OpenAsync(cancellationToken);

        await using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.ChatMessageStatus_GetByRoomAndParticipantId";
        command.Parameters.Add(new SqlParameter("@ParticipantId", DBNullToNull(participantId)));
        command.Parameters.Add(new SqlParameter("@RoomId", DBNullToNull(roomId)));

        var result = new List<ChatMessageStatusData>();

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var mapping = GetColumnMapping(reader);

        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(ParseEntity(reader, mapping));
        }
        return result;
    }

    private static DataTable CreateBulkUpdateRecords(IEnumerable<MessageAckDto> statusUpdates)
    {
        var dataTable = new DataTable();
        dataTable.Columns.Add(new DataColumn("MessageId", typeof(Guid))
        {
            AllowDBNull = false,
        });
        dataTable.Columns.Add(new DataColumn("ParticipantId", typeof(Guid))
        {
            AllowDBNull = false,
        });
        dataTable.Columns.Add(new DataColumn("Status", typeof(int))
        {
            AllowDBNull = false,
        });
        dataTable.Columns.Add(new DataColumn("StatusTime", typeof(long))
        {
            AllowDBNull = false,
        });

        foreach (var statusUpdate in statusUpdates)
        {
            var row = dataTable.NewRow();
            row["MessageId"] = DBNullToNull(statusUpdate.MessageId);
            row["ParticipantId"] = DBNullToNull(statusUpdate.ParticipantId);
            row["Status"] = DBNullToNull(statusUpdate.Status);
            row["StatusTime"] = DBNullToNull(statusUpdate.StatusTime);

            dataTable.Rows.Add(row);
        }

        return dataTable;
    }

    /// <summary>
    ///     Initializes a new instance of the DataProvider object.
    /// </summary>
    public ChatMessageStatusDataProvider(string connectionString)
    {
        _connectionString = connectionString ?? throw new ArgumentNullException("connectionString");
    }

    internal static ChatMessageStatusData ParseEntity(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        ChatMessageStatusData result = new ChatMessageStatusData();
        result.MessageId = (Guid) reader.GetValue(mapping.MessageId);
        result.ParticipantId = (Guid) reader.GetValue(mapping.ParticipantId);
        result.Status = (Int32) reader.GetValue(mapping.Status);
        object readerValue = reader.GetValue(mapping.ReceivedTime);
        if (readerValue != DBNull.Value)
        {
            result.ReceivedTime = (Int64?) readerValue;
        }

        readerValue = reader.GetValue(mapping.ReadTime);
        if (readerValue != DBNull.Value)
        {
            result.ReadTime = (Int64?) readerValue;
        }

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
        public int MessageId;
        public int ParticipantId;
        public int Status;
        public int ReceivedTime;
        public int ReadTime;
    }

    internal static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
    {
        OrdinalColumnMapping mapping = new OrdinalColumnMapping();
        mapping.MessageId = reader.GetOrdinal("MessageId");
        mapping.ParticipantId = reader.GetOrdinal("ParticipantId");
        mapping.Status = reader.GetOrdinal("Status");
        mapping.ReceivedTime = reader.GetOrdinal("ReceivedTime");
        mapping.ReadTime = reader.GetOrdinal("ReadTime");
        return mapping;
    }
}
