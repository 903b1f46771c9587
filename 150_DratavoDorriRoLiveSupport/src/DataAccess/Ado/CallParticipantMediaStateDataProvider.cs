#nullable enable
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

[GeneratedCode("NG Code Generator", "1.0")]
public sealed class CallParticipantMediaStateDataProvider : ICallParticipantMediaStateDataProvider
{
    private readonly string _connectionString;
    [ExcludeFromCodeCoverage(Justification = "Database access method requires integration tests with SQL Server")]
    public async Task<IEnumerable<CallParticipantMediaStateData>> GetMediaStates(Guid callId, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "dbo.CallParticipantMediaStateData_GetByCallId";
        command.Parameters.Add(new SqlParameter("@CallId", ToDbNull(callId)));
        var result = new List<CallParticipantMediaStateData>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var mapping = CreateOrdinalMapping(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(ReadItem(reader, mapping));
        }
        return result;
    }

    public async Task UpsertAsync(CallParticipantMediaStateData data, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(data);
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = @"[dbo].[CallParticipantMediaState_Upsert]";
        command.Parameters.Add(new SqlParameter("@CallId", ToDbNull(data.CallId)));
        command.Parameters.Add(new SqlParameter("@ConnectionId", ToDbNull(data.ConnectionId)));
        command.Parameters.Add(new SqlParameter("@MediaState", ToDbNull(data.MediaState)));
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    public CallParticipantMediaStateDataProvider(string connectionString)
    {
        if (connectionString == null)
        {
            throw new ArgumentNullException(nameof(connectionString));
        }

        _connectionString = connectionString;
    }

    private CallParticipantMediaStateData ReadItem(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        var result = new CallParticipantMediaStateData();
        result.CallId = (Guid)reader.GetValue(mapping.CallId);
        result.ConnectionId = (Guid)reader.GetValue(mapping.ConnectionId);
        var value = reader.GetValue(mapping.MediaState);
        if (value != DBNull.Value)
        {
            result.MediaState = (String)value;
        }

        return result;
    }

    private static object ToDbNull(object? value)
    {
        if (value is DateTime && ((DateTime)value) == DateTime.MinValue)
        {
            return DBNull.Value;
        }

        if (value == null)
        {
            return DBNull.Value;
        }

        if (value == DBNull.Value)
        {
            return null!;
        }

        return value;
    }

    internal class OrdinalColumnMapping
    {
        public int CallId;
        public int ConnectionId;
        public int MediaState;
    }

    private static OrdinalColumnMapping CreateOrdinalMapping(SqlDataReader reader)
    {
        var result = new OrdinalColumnMapping();
        result.CallId = reader.GetOrdinal("CallId");
        result.ConnectionId = reader.GetOrdinal("ConnectionId");
        result.MediaState = reader.GetOrdinal("MediaState");
        return result;
    }
}
