using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// An AdoNet data provider for the 'Call' table.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public sealed class CallDataProvider : CallService.Implementation.DataAccess.Abstractions.ICallDataProvider 
    {
        /// <summary>
        /// The connection string.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Deletes a row from the 'Call' table.
        /// </summary>
        /// <param name="id">The unique identifier for the 'Call' row.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// Returns value greater than zero if a row is successfully deleted, otherwise 0 or less than 0.
        /// </returns>
        public async Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken)
        {
            int result = 1;

            using (var conn = new SqlConnection(this._connectionString))
            {
                await conn.OpenAsync(cancellationToken);
                using (var command = conn.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_Call_Delete";
                    command.Parameters.Add(new SqlParameter("@Id", SanitizeParameter(id)));

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Get all rows from the 'Call' table.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>Returns a collection of 'CallData' instances, each corresponding to a row in the 'Call' table.</returns>
        public async Task<IEnumerable<CallData>> GetAllAsync(CancellationToken cancellationToken)
        {
            using (var conn = new SqlConnection(this._connectionString))
            {
                await conn.OpenAsync(cancellationToken);
                using (var command = conn.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_Call_GetAll";

                    var retValue = new List<CallData>();
                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var ordinals = GetOrdinal(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            retValue.Add(CreateCallDataFromDataReader(reader, ordinals));
                        }
                    }

                    return retValue;
                }
            }
        }

        /// <summary>
        /// Gets a 'Call' row corresponding to the specified unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier for the 'Call' row.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>Returns a collection of 'CallData' instances, each corresponding to a row in the 'Call' table.</returns>
        public async Task<IEnumerable<CallData>> GetByIdAsync(Guid id, CancellationToken cancellationToken)
        {
            using (var conn = new SqlConnection(this._connectionString))
            {
                await conn.OpenAsync(cancellationToken);
                using (var command = conn.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_Call_Get";

                    command.Parameters.Add(new SqlParameter("@Id", SanitizeParameter(id)));

                    var retValue = new List<CallData>();
                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var ordinals = GetOrdinal(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            retValue.Add(CreateCallDataFromDataReader(reader, ordinals));
                        }
                    }

                    return retValue;
                }
            }
        }

        /// <summary>
        /// Inserts a row into the 'Call' table.
        /// </summary>
        /// <param name="value">The database row corresponding to the 'Call' table.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// Returns value greater than zero if a row is successfully inserted, otherwise 0 or less than 0.
        /// </returns>
        /// <exception cref="ArgumentNullException">If value is null.</exception>
        public async Task<int> InsertAsync(CallData value, CancellationToken cancellationToken)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            int result = 1;

            using (var conn = new SqlConnection(this._connectionString))
            {
                await conn.OpenAsync(cancellationToken);
                using (var command = conn.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.Call_Insert";
                    command.Parameters.Add(new SqlParameter("@Id", SanitizeParameter(value.Id)));
                    command.Parameters.Add(new SqlParameter("@RoomId", SanitizeParameter(value.RoomId)));
                    command.Parameters.Add(new SqlParameter("@StartTime", SanitizeParameter(value.StartTime)));
                    command.Parameters.Add(new SqlParameter("@EndTime", SanitizeParameter(value.EndTime)));
                    command.Parameters.Add(new SqlParameter("@Status", SanitizeParameter(value.Status)));

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all 'Call' rows corresponding to the specified roomId.
        /// </summary>
        /// <param name="roomId">The roomId of the 'Call' instances.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// Returns a collection of 'CallData' instances corresponding to the 'roomId'
        /// foreign key value.
        /// </returns>
        public async Task<IEnumerable<CallData>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync(cancellationToken);

            await using var command = conn.CreateCommand();
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.CommandText = "dbo.Call_GetByRoomId";
            command.Parameters.Add(new SqlParameter("@RoomId", SanitizeParameter(roomId)));

            var result = new List<CallData>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var ordinals = GetOrdinal(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(CreateCallDataFromDataReader(reader, ordinals));
            }

            return result;
        }

        /// <summary>
        /// Updates a 'Call' row corresponding to the unique identifier.
        /// </summary>
        /// <param name="value">The 'Call' instance to update</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>Returns a boolean value indicating success or failure to update the specified row.</returns>
        /// <exception cref="ArgumentNullException">If value is null.</exception>
        public async Task<bool> UpdateAsync(CallData value, CancellationToken cancellationToken)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync(cancellationToken);

            using var command = conn.CreateCommand();
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.CommandText = "dbo.Call_Update";
            command.Parameters.Add(new SqlParameter("@Id", SanitizeParameter(value.Id)));
            command.Parameters.Add(new SqlParameter("@EndTime", SanitizeParameter(value.EndTime)));
            command.Parameters.Add(new SqlParameter("@Status", SanitizeParameter(value.Status)));
            command.Parameters.Add(new SqlParameter("@EstablishedTime", SanitizeParameter(value.EstablishedTime)) {SqlDbType = SqlDbType.DateTime});

            var affectedRows = await command.ExecuteScalarAsync(cancellationToken);
            return Convert.ToInt32(affectedRows) > 0;
        }

        /// <summary>
        /// Initializes a new instance of the 'CallDataProvider' class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public CallDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }
        /// <summary>
        /// Sets status of calls by roomId
        /// </summary>
        /// <param name="roomId">The roomId of the call instances</param>
        /// <param name="status">The status to set.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        public async Task<int> SetStatusByRoomIdAsync(Guid roomId, int status, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(_connectionString);
            
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.Call_SetStatusByRoomId";
            command.Parameters.Add(new SqlParameter("@RoomId",  SanitizeParameter(roomId)));
            command.Parameters.Add(new SqlParameter("@Status",  SanitizeParameter(status)));

            return await command.ExecuteNonQueryAsync(cancellationToken);
        }
        
        /// <summary>
        /// Moves the call to the archive.
        /// </summary>
        /// <param name="id">The unique identifier of the call.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        public async Task MoveToArchiveAsync(Guid id, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Call_MoveToArchive";
                    command.Parameters.AddWithValue("@CallId", id);

                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Gets calls by connectionId
        /// </summary>
        /// <param name="connectionId">The connectionId of the call instances</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        public async Task<IEnumerable<CallData>> GetCallsByConnectionId(Guid connectionId, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.Call_GetByConnectionId";
            command.Parameters.Add(new SqlParameter("@ConnectionId", SanitizeParameter(connectionId)));

            var result = new List<CallData>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var ordinals = GetOrdinal(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(CreateCallDataFromDataReader(reader, ordinals));
            }

            return result;
        }

        /// <summary>
        /// Fills the 'CallData' object from the values in the 'SqlDataReader' object / row.
        /// </summary>
        /// <param name="reader">The 'SqlDataReader' instance containing the 'Call' table row values.</param>
        /// <param name="ordinals">Stores mapping of column name to their ordinal values.</param>
        /// <returns>Returns the updated 'CallData' instance.</returns>
        private CallData CreateCallDataFromDataReader(SqlDataReader reader, OrdinalColumnMapping ordinals)
        {
            CallData retValue = new CallData();

            retValue.Id = (System.Guid)reader.GetValue(ordinals.Id);
            retValue.RoomId = (System.Guid)reader.GetValue(ordinals.RoomId);
            
            var datetimeValue = reader.GetValue(ordinals.StartTime);
            if (datetimeValue != DBNull.Value)
            {
                retValue.StartTime = (System.DateTime?)DateTime.SpecifyKind((DateTime)datetimeValue, DateTimeKind.Utc);
            }

            datetimeValue = reader.GetValue(ordinals.EndTime);
            if (datetimeValue != DBNull.Value)
            {
                retValue.EndTime = (System.DateTime?)DateTime.SpecifyKind((DateTime)datetimeValue, DateTimeKind.Utc);
            }
            
            var Value = reader.GetValue(ordinals.Status);
            if (Value != DBNull.Value)
            {
                retValue.Status = (System.Int32?) Value;

            }

            datetimeValue = reader.GetValue(ordinals.EstablishedTime);
            if (datetimeValue != DBNull.Value)
            {
                retValue.EstablishedTime = (System.DateTime?)DateTime.SpecifyKind((DateTime)datetimeValue, DateTimeKind.Utc);
            }

            return retValue;
        }

        /// <summary>
        /// A method to handle 'DateTime.MinValue' values. It replaces these values with DBNull value.
        /// </summary>
        /// <param name="value">The column value to sanitize.</param>
        /// <returns>
        /// Return the original value if it is not 'DateTime.MinValue' else DBNull.Value.
        /// If the value is 'null' then this method will also return DBNull.Value.
        /// </returns>
        private static object SanitizeParameter(object value)
        {
            if ((value is System.DateTime) == true && (DateTime)value == System.DateTime.MinValue)
            {
                return System.DBNull.Value;
            }

            if (value == null)
            {
                return System.DBNull.Value;
            }

            if (value is DBNull)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Returns <see cref="OrdinalColumnMapping"/>instance that contains ordinal values for 'Call' table columns.
        /// </summary>
        /// <param name="reader">The 'SqlDataReader' instance containing the 'Call' table row values.</param>
        private static OrdinalColumnMapping GetOrdinal(SqlDataReader reader)
        {
            var ordinals = new OrdinalColumnMapping();

            ordinals.Id = reader.GetOrdinal("Id");
            ordinals.RoomId = reader.GetOrdinal("RoomId");
            ordinals.StartTime = reader.GetOrdinal("StartTime");
            ordinals.EndTime = reader.GetOrdinal("EndTime");
            ordinals.Status = reader.GetOrdinal("Status");
            ordinals.EstablishedTime = reader.GetOrdinal("EstablishedTime");

            return ordinals;
        }

        /// <summary>
        /// This instance stores the ordinal information for 'Call' table columns.
        /// </summary>
        internal class OrdinalColumnMapping
        {
            public Int32 Id;
            public Int32 RoomId;
            public Int32 StartTime;
            public Int32 EndTime;
            public Int32 Status;
            public Int32 EstablishedTime;
        }
    }
}
