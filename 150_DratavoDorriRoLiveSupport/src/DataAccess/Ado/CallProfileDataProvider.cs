#nullable enable
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;
using System.Collections.Concurrent;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public sealed class CallProfileDataProvider : ICallProfileDataProvider
{
    public const int NameMaxLength = 10;
    private readonly string _connectionString;
    [ExcludeFromCodeCoverage(Justification = "Database access method requires integration tests with SQL Server")]
    public async Task<CallProfileData?> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = @"dbo.GEN_Room_Get";
        command.Parameters.Add(new SqlParameter("@Id", ToDbNull(roomId)));
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        if (!await reader.ReadAsync(cancellationToken))
        {
            return null;
        }

        var profileIdData = reader.GetValue("CallProfileId");
        if (profileIdData == DBNull.Value)
        {
            return null;
        }

        return (await GetByIdAsync((Guid)profileIdData, cancellationToken)).First();
    }

    public CallProfileDataProvider(string connectionString)
    {
        if (connectionString == null)
        {
            throw new ArgumentNullException(nameof(connectionString));
        }

        _connectionString = connectionString;
    }

    public async Task<int> UpdateAsync(CallProfileData value, CallProfileDataColumns ignoreColumns, CancellationToken cancellationToken)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        var result = 1;
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = @"dbo.GEN_CallProfile_Update";
        command.Parameters.Add(new SqlParameter("@Id", ToDbNull(value.Id)));
        command.Parameters.Add(new SqlParameter("@Name", ToDbNull(value.Name)));
        command.Parameters.Add(new SqlParameter("@NameHasValue", ((ignoreColumns & CallProfileDataColumns.Name) != CallProfileDataColumns.Name) ? 1 : 0));
        command.Parameters.Add(new SqlParameter("@SilentInvite", ToDbNull(value.SilentInvite)));
        command.Parameters.Add(new SqlParameter("@SilentInviteHasValue", ((ignoreColumns & CallProfileDataColumns.SilentInvite) != CallProfileDataColumns.SilentInvite) ? 1 : 0));
        command.Parameters.Add(new SqlParameter("@InitOnRoomCreation", ToDbNull(value.InitOnRoomCreation)));
        command.Parameters.Add(new SqlParameter("@InitOnRoomCreationHasValue", ((ignoreColumns & CallProfileDataColumns.InitOnRoomCreation) != CallProfileDataColumns.InitOnRoomCreation) ? 1 : 0));
        command.Parameters.Add(new SqlParameter("@CallType", ToDbNull(value.CallType)));
        command.Parameters.Add(new SqlParameter("@CallTypeHasValue", ((ignoreColumns & CallProfileDataColumns.CallType) != CallProfileDataColumns.CallType) ? 1 : 0));
        result = await command.ExecuteNonQueryAsync(cancellationToken);
        return result;
    }

    public async Task<int> InsertAsync(CallProfileData value, CancellationToken cancellationToken)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        var result = 1;
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = @"dbo.GEN_CallProfile_Insert";
        command.Parameters.Add(new SqlParameter("@Id", ToDbNull(value.Id)));
        command.Parameters.Add(new SqlParameter("@Name", ToDbNull(value.Name)));
        command.Parameters.Add(new SqlParameter("@SilentInvite", ToDbNull(value.SilentInvite)));
        command.Parameters.Add(new SqlParameter("@InitOnRoomCreation", ToDbNull(value.InitOnRoomCreation)));
        command.Parameters.Add(new SqlParameter("@CallType", ToDbNull(value.CallType)));
        result = await command.ExecuteNonQueryAsync(cancellationToken);
        return result;
    }

    public async Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken)
    {
        var result = 1;
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = @"dbo.GEN_CallProfile_Delete";
        command.Parameters.Add(new SqlParameter("@Id", ToDbNull(id)));
        result = await command.ExecuteNonQueryAsync(cancellationToken);
        return result;
    }

    public async Task<IEnumerable<CallProfileData>> GetAllAsync(CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = @"dbo.GEN_CallProfile_GetAll";
        var result = new List<CallProfileData>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var mapping = CreateOrdinalMapping(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(ReadItem(reader, mapping));
        }

        return result;
    }

    public async Task<IEnumerable<CallProfileData>> GetByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = @"dbo.GEN_CallProfile_Get";
        command.Parameters.Add(new SqlParameter("@Id", ToDbNull(id)));
        var result = new List<CallProfileData>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken);
        var mapping = CreateOrdinalMapping(reader);
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(ReadItem(reader, mapping));
        }

        return result;
    }

    public async Task<int> UpdateAsync(IEnumerable<CallProfileData> entities, CancellationToken cancellationToken)
    {
        if (entities == null)
        {
            throw new ArgumentNullException(nameof(entities));
        }

        var result = 1;
        var dataTable = ToCallProfileData(entities);
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = @"dbo.GEN_CallProfile_BulkModify";
        command.Parameters.Add(new SqlParameter("@Records", dataTable) { SqlDbType = SqlDbType.Structured });
        result = await command.ExecuteNonQueryAsync(cancellationToken);
        return result;
    }

    private CallProfileData ReadItem(SqlDataReader reader, OrdinalColumnMapping mapping)
    {
        var result = new CallProfileData();
        result.Id = (System.Guid)reader.GetValue(mapping.Id);
        var value = reader.GetValue(mapping.Name);
        if (value != DBNull.Value)
        {
            result.Name = (System.String)value;
        }

        value = reader.GetValue(mapping.SilentInvite);
        if (value != DBNull.Value)
        {
            result.SilentInvite = (System.Nullable<bool>)value;
        }

        value = reader.GetValue(mapping.InitOnRoomCreation);
        if (value != DBNull.Value)
        {
            result.InitOnRoomCreation = (System.Nullable<bool>)value;
        }

        value = reader.GetValue(mapping.CallType);
        if (value != DBNull.Value)
        {
            result.CallType = (System.Nullable<int>)value;
        }

        return result;
    }

    private DataTable ToCallProfileData(IEnumerable<CallProfileData> entities)
    {
        var table = new DataTable();
        table.Columns.Add(new DataColumn("Id", typeof(System.Guid)) { AllowDBNull = false });
        table.Columns.Add(new DataColumn("Name", typeof(System.String)) { AllowDBNull = true, MaxLength = NameMaxLength });
        table.Columns.Add(new DataColumn("SilentInvite", typeof(System.Boolean)) { AllowDBNull = true });
        table.Columns.Add(new DataColumn("InitOnRoomCreation", typeof(System.Boolean)) { AllowDBNull = true });
        table.Columns.Add(new DataColumn("CallType", typeof(System.Int32)) { AllowDBNull = true });
        foreach (var entity in entities)
        {
            var row = table.NewRow();
            row["Id"] = ToDbNull(entity.Id);
            row["Name"] = ToDbNull(entity.Name);
            row["SilentInvite"] = ToDbNull(entity.SilentInvite);
            row["InitOnRoomCreation"] = ToDbNull(entity.InitOnRoomCreation);
            row["CallType"] = ToDbNull(entity.CallType);
            table.Rows.Add(row);
        }

        return table;
    }

    private static object ToDbNull(object? value)
    {
        if (value is DateTime && ((DateTime)value) == DateTime.MinValue)
        {
            return System.DBNull.Value;
        }

        if (value == null)
        {
            return System.DBNull.Value;
        }

        if (value == System.DBNull.Value)
        {
            return null!;
        }

        return value;
    }

    internal class OrdinalColumnMapping
    {
        public int Id;
        public int Name;
        public int SilentInvite;
        public int InitOnRoomCreation;
        public int CallType;
    }

    private static OrdinalColumnMapping CreateOrdinalMapping(SqlDataReader reader)
    {
        var result = new OrdinalColumnMapping();
        result.Id = reader.GetOrdinal("Id");
        result.Name = reader.GetOrdinal("Name");
        result.SilentInvite = reader.GetOrdinal("SilentInvite");
        result.InitOnRoomCreation = reader.GetOrdinal("InitOnRoomCreation");
        result.CallType = reader.GetOrdinal("CallType");
        return result;
    }
}
