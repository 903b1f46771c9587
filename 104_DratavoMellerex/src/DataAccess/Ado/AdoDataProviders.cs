using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.Share.Utils.Sql;

namespace Dratavo.Mellerex.DataAccess.Ado;

[System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public sealed class CallDataProvider : ICallDataProvider
{
    private readonly string _connectionString;
    public async Task<int> InsertAsync(
        CallData value,
        CancellationToken cancellationToken)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));

        using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.Call_Insert"; 
                
                // Add parameters
                command.Parameters.Add(new SqlParameter("@Id", ToDbNull(value.Id)));
                command.Parameters.Add(new SqlParameter("@RoomId", ToDbNull(value.RoomId)));
                command.Parameters.Add(new SqlParameter("@StartTime", ToDbNull(value.StartTime)));
                command.Parameters.Add(new SqlParameter("@EndTime", ToDbNull(value.EndTime)));
                command.Parameters.Add(new SqlParameter("@Status", ToDbNull(value.Status)));
                

                int result = await command.ExecuteNonQueryAsync(cancellationToken);
                return result;
            }
        }
    }

    public async Task<int> SetStatusByRoomIdAsync(Guid roomId, int status, CancellationToken cancellationToken)
    {
        await using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            await using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.Call_SetStatusByRoomId"; 
                
                // Add parameters
                command.Parameters.Add(new SqlParameter("@RoomId", ToDbNull(roomId)));
                command.Parameters.Add(new SqlParameter("@Status", ToDbNull(status)));

                return await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }
    }

    public async Task<IEnumerable<CallData>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken)
    {
        await using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            await using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.Call_GetByRoomId"; 
                
                // Add parameters
                command.Parameters.Add(new SqlParameter("@RoomId", ToDbNull(roomId)));

                var result = new List<CallData>();
                await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    var ordinal = GetOrdinalColumnMapping(reader);
                    while(await reader.ReadAsync(cancellationToken))
                    {
                        result.Add(MapReader(reader, ordinal));
                    }
                }
                return result;
            }
        }
    }

    public async Task<IEnumerable<CallData>> GetCallsByConnectionId(Guid connectionId, CancellationToken cancellationToken)
    {
        await using (var connection = new SqlConnection(this._connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            await using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.Call_GetByConnectionId"; 
                
                // Add parameters
                command.Parameters.Add(new SqlParameter("@ConnectionId", ToDbNull(connectionId)));

                var calls = new List<CallData>();
                await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    var ordinal = GetOrdinalColumnMapping(reader);
                    while(await reader.ReadAsync(cancellationToken))
                    {
                        calls.Add(MapReader(reader, ordinal));
                    }
                }
                return calls;
            }
        }
    }

    public CallDataProvider(string connectionString)
    {
        if (connectionString is null)
            throw new ArgumentNullException(nameof(connectionString));
        _connectionString = connectionString;
    }
    
    public async Task<int> UpdateAsync(
        CallData value,
        CallDataColumns ignoreColumns,
        CancellationToken cancellationToken)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));

        using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.GEN_Call_Update"; 
                
                // Add parameters
                command.Parameters.Add(new SqlParameter("@Id", ToDbNull(value.Id)));
                command.Parameters.Add(new SqlParameter("@RoomId", ToDbNull(value.RoomId)));
                command.Parameters.Add(new SqlParameter("@RoomIdHasValue", (ignoreColumns & CallDataColumns.RoomId) == CallDataColumns.RoomId ? 0 : 1));
                
                command.Parameters.Add(new SqlParameter("@StartTime", ToDbNull(value.StartTime)));
                command.Parameters.Add(new SqlParameter("@StartTimeHasValue", (ignoreColumns & CallDataColumns.StartTime) == CallDataColumns.StartTime ? 0 : 1));
                
                command.Parameters.Add(new SqlParameter("@EndTime", ToDbNull(value.EndTime)));
                command.Parameters.Add(new SqlParameter("@EndTimeHasValue", (ignoreColumns & CallDataColumns.EndTime) == CallDataColumns.EndTime ? 0 : 1));
                
                command.Parameters.Add(new SqlParameter("@Status", ToDbNull(value.Status)));
                command.Parameters.Add(new SqlParameter("@StatusHasValue", (ignoreColumns & CallDataColumns.Status) == CallDataColumns.Status ? 0 : 1));

                command.Parameters.Add(new SqlParameter("@EstablishedTime", ToDbNull(value.EstablishedTime))
                    { SqlDbType = System.Data.SqlDbType.DateTime });
                command.Parameters.Add(new SqlParameter("@EstablishedTimeHasValue", (ignoreColumns & CallDataColumns.EstablishedTime) == CallDataColumns.EstablishedTime ? 0 : 1));

                int result = await command.ExecuteNonQueryAsync(cancellationToken);
                return result;
            }
        }
    }
    
    public async Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken)
    {
        using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.GEN_Call_Delete"; 
                
                // Add parameters
                command.Parameters.Add(new SqlParameter("@Id", ToDbNull(id)));

                int result = await command.ExecuteNonQueryAsync(cancellationToken);
                return result;
            }
        }
    }

    public async Task<IEnumerable<CallData>> GetAllAsync(CancellationToken cancellationToken)
    {
        using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.GEN_Call_GetAll"; 
                
                

                var result = new List<CallData>();
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    var ordinal = GetOrdinalColumnMapping(reader);
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        result.Add(MapReader(reader, ordinal));
                    }
                }

                return result;
            }
        }
    }

    public async Task<IEnumerable<CallData>> GetByIdAsync(
        Guid id,
        CancellationToken cancellationToken)
    {
        using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.GEN_Call_Get"; 
                
                // Add parameters
                command.Parameters.Add(new SqlParameter("@Id", ToDbNull(id)));

                var result = new List<CallData>();
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    var ordinal = GetOrdinalColumnMapping(reader);
                    while(await reader.ReadAsync(cancellationToken))
                    {
                        result.Add(MapReader(reader, ordinal));
                    }
                }
                return result;
            }
        }
    }

    public async Task MoveToArchiveAsync(Guid id, CancellationToken cancellationToken)
    {
        using (var connection = new SqlConnection(this._connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.Call_MoveToArchive";

                command.Parameters.AddWithValue("@CallId", id);

                await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }
    }

    internal class OrdinalColumnMapping
    {
        public int Id;
        public int RoomId;
        public int StartTime;
        public int EndTime;
        public int Status;
        public int EstablishedTime;
    }

    private CallData MapReader(SqlDataReader reader, OrdinalColumnMapping ordinal)
    {
        var result = new CallData();
        result.Id = (Guid)reader.GetValue(ordinal.Id);
        result.RoomId = (Guid)reader.GetValue(ordinal.RoomId);
        
        var temp = reader.GetValue(ordinal.StartTime);
        if (temp != DBNull.Value)
            result.StartTime = DateTime.SpecifyKind((DateTime) temp, DateTimeKind.Utc);
      
        temp = reader.GetValue(ordinal.EndTime);
        if (temp != DBNull.Value)
            result.EndTime = DateTime.SpecifyKind((DateTime) temp, DateTimeKind.Utc);
        
        temp = reader.GetValue(ordinal.Status);
        if (temp != DBNull.Value)
            result.Status = (Int32?)temp;
        
        temp = reader.GetValue(ordinal.EstablishedTime);
        if (temp != DBNull.Value)
            result.EstablishedTime = DateTime.SpecifyKind((DateTime) temp, DateTimeKind.Utc);

        return result;
    }
    
    private static object? ToDbNull(object? value)
    {
        if (value is DateTime && (DateTime)value == DateTime.MinValue)
            return DBNull.Value;

        if (value == null)
            return DBNull.Value;

        if (value == DBNull.Value)
            return null;

        return value;
    }

    private static OrdinalColumnMapping GetOrdinalColumnMapping(SqlDataReader reader)
    {
        return new OrdinalColumnMapping
        {
            Id = reader.GetOrdinal("Id"),
            RoomId = reader.GetOrdinal("RoomId"),
            StartTime = reader.GetOrdinal("StartTime"),
            EndTime = reader.GetOrdinal("EndTime"),
            Status = reader.GetOrdinal("Status"),
            EstablishedTime = reader.GetOrdinal("EstablishedTime")
        };
    }
 }

[System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public sealed class CallParticipantDataProvider : ICallParticipantDataProvider
{
    private readonly string _connectionString;

    public async Task<IEnumerable<CallParticipantDataExt>> GetCallParticipantsAsync(
        Guid callId,
        CancellationToken cancellationToken)
    {
        await using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            await using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.CallParticipant_GetByCallId";

                // Add parameters
                command.Parameters.Add(new SqlParameter("@CallId", ToDbNull(callId)));
                
                var result = new List<CallParticipantDataExt>();
                await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    var ordinal = reader.GetOrdinal<ExtendedOrdinalColumnMapping>();
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        result.Add(ReadExtended(reader, ordinal));
                    }
                }
                
                return result;
            }
        }
    }
    
    public async Task<int> DeleteAsync(
        Guid callId,
        IEnumerable<Guid> userIds,
        CancellationToken cancellationToken)
    {
        await using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            await using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.CallParticipants_Delete";
                
                var tParticipants = new System.Data.DataTable();
                
                tParticipants.Columns.Add(new System.Data.DataColumn("Id", typeof(Guid)) { AllowDBNull = false });
                
                foreach (var userId in userIds)
                {
                    var row = tParticipants.NewRow();
                    row["Id"] = userId;
                    tParticipants.Rows.Add(row);
                }

                // Add parameters
                command.Parameters.Add(new SqlParameter("@CallId", ToDbNull(callId)));
        
                // For table-valued parameters, you must set the type
                command.Parameters.Add(new SqlParameter("@UserIds", tParticipants) 
                {
                    SqlDbType = System.Data.SqlDbType.Structured
                });

                return await command.ExecuteNonQueryAsync(cancellationToken);
            }
        }
    }

    internal class OrdinalColumnMapping
    {
        public int CallId;
        public int ConnectionId;
        public int Status;
        public int JoinTime;
    }
    
    internal class ExtendedOrdinalColumnMapping : OrdinalColumnMapping
    {
        public int ParticipantId;
        public int ServerId;
    }

    private static CallParticipantDataExt ReadExtended(SqlDataReader reader, ExtendedOrdinalColumnMapping ordinal)
    {
        return new CallParticipantDataExt
        {
            CallId = reader.GetNextValue<Guid>(ordinal.CallId),
            ParticipantId = reader.GetNextValue<Guid>(ordinal.ParticipantId),
            Status = reader.GetNextValue<int?>(ordinal.Status),
            JoinTime = reader.GetNextValue<DateTime>(ordinal.JoinTime),
            ConnectionId = reader.GetNextValue<Guid>(ordinal.ConnectionId),
            Server = reader.GetNextValue<string>(ordinal.ServerId)
        };
    }

    public CallParticipantDataProvider(string connectionString)
    {
        if (connectionString is null)
            throw new ArgumentNullException(nameof(connectionString));
        _connectionString = connectionString;
    }
    
    public async Task<int> UpdateAsync(
        CallParticipantData value,
        CallParticipantDataColumns ignoreColumns,
        CancellationToken cancellationToken)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));

        using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.GEN_CallParticipant_Update"; 
                
                // Add parameters
                command.Parameters.Add(new SqlParameter("@CallId", ToDbNull(value.CallId)));
                command.Parameters.Add(new SqlParameter("@ConnectionId", ToDbNull(value.ConnectionId)));
                command.Parameters.Add(new SqlParameter("@Status", ToDbNull(value.Status)));
                command.Parameters.Add(new SqlParameter("@StatusHasValue", (ignoreColumns & CallParticipantDataColumns.Status) == CallParticipantDataColumns.Status ? 0 : 1));

                int result = await command.ExecuteNonQueryAsync(cancellationToken);
                return result;
            }
        }
    }

    public async Task<int> InsertAsync(
        CallParticipantData value,
        CancellationToken cancellationToken)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));

        using (var connection = new SqlConnection(_connectionString))
        {
            await connection.OpenAsync(cancellationToken);

            using (var command = connection.CreateCommand())
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.CommandText = "dbo.GEN_CallParticipant_Insert"; 
                
                // Add parameters
                command.Parameters.Add(new SqlParameter("@CallId", ToDbNull(value.CallId)));
                command.Parameters.Add(new SqlParameter("@ConnectionId", ToDbNull(value.ConnectionId)));
                command.Parameters.Add(new SqlParameter("@Status", ToDbNull(value.Status)));
                
                int result = await command.ExecuteNonQueryAsync(cancellationToken);
                return result;
            }
        }
    }

    private CallParticipantData MapReader(SqlDataReader reader, OrdinalColumnMapping ordinal)
    {
        var result = new CallParticipantData();
        result.CallId = (Guid)reader.GetValue(ordinal.CallId);
        result.ConnectionId = (Guid)reader.GetValue(ordinal.ConnectionId);

        var temp = reader.GetValue(ordinal.Status);
        if (temp != DBNull.Value)
            result.Status = (Int32?)temp;
        
        result.JoinTime = DateTime.SpecifyKind((DateTime)reader.GetValue(ordinal.JoinTime), DateTimeKind.Utc);

        return result;
    }
    
    private static object? ToDbNull(object? value)
    {
        if (value is DateTime && (DateTime)value == DateTime.MinValue)
            return DBNull.Value;

        if (value == null)
            return DBNull.Value;

        if (value == DBNull.Value)
            return null;

        return value;
    }

    private static OrdinalColumnMapping GetOrdinalColumnMapping(SqlDataReader reader)
    {
        return new OrdinalColumnMapping
        {
            CallId = reader.GetOrdinal("CallId"),
            ConnectionId = reader.GetOrdinal("ConnectionId"),
            Status = reader.GetOrdinal("Status"),
            JoinTime = reader.GetOrdinal("JoinTime")
        };
    }
 }
