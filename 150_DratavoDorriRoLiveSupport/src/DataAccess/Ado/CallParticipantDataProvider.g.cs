using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// An AdoNet data provider for the 'CallParticipant' table.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public sealed class CallParticipantDataProvider : CallService.Implementation.DataAccess.Abstractions.ICallParticipantDataProvider
    {
        /// <summary>
        /// The connection string.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Retrieves multiple CallParticipants with extended properties for a given CallId
        /// </summary>
        /// <param name="callId">The call ID to retrieve participants for</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>An IEnumerable of CallParticipantDataExt objects containing the requested participants</returns>
        [ExcludeFromCodeCoverage(Justification = "Database access method requires integration tests with SQL Server")]
        public async Task<IEnumerable<global::Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions.CallParticipantDataExt>> GetCallParticipantsAsync(Guid callId, CancellationToken cancellationToken)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync(cancellationToken);

            await using var command = conn.CreateCommand();
            command.CommandType = System.Data.CommandType.StoredProcedure;
            command.CommandText = "dbo.CallParticipant_GetByCallId";
            command.Parameters.Add(new SqlParameter("@CallId", SanitizeParameter(callId)));

            var retValue = new List<global::Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions.CallParticipantDataExt>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var ordinals = SqlDataReaderExtensions.GetOrdinal<ExtendedOrdinalColumnMapping>(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                retValue.Add(CreateCallParticipantExtFromDataReader(reader, ordinals));
            }

            return retValue;
        }

        /// <summary>
        /// Deletes CallParticipant records using a table-valued parameter.
        /// </summary>
        [ExcludeFromCodeCoverage(Justification = "Database access method requires integration tests with SQL Server")]
        public async Task<int> DeleteAsync(Guid callId, IEnumerable<Guid> userIds, CancellationToken cancellationToken)
        {
            await using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            await using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.CallParticipants_Delete";

            var dtParameter = new DataTable();
            dtParameter.Columns.Add(new DataColumn("Id", typeof(Guid)) { AllowDBNull = false });

            foreach (var userId in userIds)
            {
                var dr = dtParameter.NewRow();

                dr["Id"] = userId;

                dtParameter.Rows.Add(dr);
            }

            command.Parameters.Add(new SqlParameter("@CallId", SanitizeParameter(callId)));
            command.Parameters.Add(new SqlParameter("@UserIds", dtParameter) { SqlDbType = SqlDbType.Structured });

            return await command.ExecuteNonQueryAsync(cancellationToken);
        }

        private static global::Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions.CallParticipantDataExt CreateCallParticipantExtFromDataReader(SqlDataReader reader, ExtendedOrdinalColumnMapping ordinals)
        {
            return new global::Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions.CallParticipantDataExt
            {
                CallId = reader.GetNextValue<Guid>(ordinals.CallId),
                ParticipantId = reader.GetNextValue<Guid>(ordinals.ParticipantId),
                Status = reader.GetNextValue<int?>(ordinals.Status),
                JoinTime = reader.GetNextValue<DateTime>(ordinals.JoinTime),
                ConnectionId = reader.GetNextValue<Guid>(ordinals.ConnectionId),
                Server = reader.GetNextValue<string>(ordinals.ServerId)
            };
        }

        /// <summary>
        /// Updates a 'CallParticipant' row corresponding to the unique identifier.
        /// </summary>
        /// <param name="value">The 'CallParticipant' instance to update</param>
        /// <param name="ignoreColumns">The column values to ignore.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>Returns the number of affected rows.</returns>
        /// <exception cref="ArgumentNullException">If value is null.</exception>
        public async Task<int> UpdateAsync(CallParticipantData value, CallParticipantDataColumns ignoreColumns, CancellationToken cancellationToken)
        {
            int result = 1;

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using (var conn = new SqlConnection(this._connectionString))
            {
                await conn.OpenAsync(cancellationToken);
                using (var command = conn.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_CallParticipant_Update";
                    command.Parameters.Add(new SqlParameter("@CallId", SanitizeParameter(value.CallId)));
                    command.Parameters.Add(new SqlParameter("@ConnectionId", SanitizeParameter(value.ConnectionId)));
                    command.Parameters.Add(new SqlParameter("@Status", SanitizeParameter(value.Status)));
                    command.Parameters.Add(new SqlParameter("@StatusHasValue", (ignoreColumns & CallParticipantDataColumns.Status) == CallParticipantDataColumns.Status ? 0 : 1));

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts a row into the 'CallParticipant' table.
        /// </summary>
        /// <param name="value">The database row corresponding to the 'CallParticipant' table.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>
        /// Returns value greater than zero if a row is successfully inserted, otherwise 0 or less than 0.
        /// </returns>
        /// <exception cref="ArgumentNullException">If value is null.</exception>
        public async Task<int> InsertAsync(CallParticipantData value, CancellationToken cancellationToken)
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
                    command.CommandText = "dbo.GEN_CallParticipant_Insert";
                    command.Parameters.Add(new SqlParameter("@CallId", SanitizeParameter(value.CallId)));
                    command.Parameters.Add(new SqlParameter("@ConnectionId", SanitizeParameter(value.ConnectionId)));
                    command.Parameters.Add(new SqlParameter("@Status", SanitizeParameter(value.Status)));

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the 'CallParticipantData' object from the values in the 'SqlDataReader' object / row.
        /// </summary>
        /// <param name="reader">The 'SqlDataReader' instance containing the 'CallParticipant' table row values.</param>
        /// <param name="ordinals">Stores mapping of column name to their ordinal values.</param>
        /// <returns>Returns the updated 'CallParticipantData' instance.</returns>
        private CallParticipantData CreateCallParticipantDataFromDataReader(SqlDataReader reader, OrdinalColumnMapping ordinals)
        {
            CallParticipantData retValue = new CallParticipantData();

            retValue.CallId = (System.Guid)reader.GetValue(ordinals.CallId);
            retValue.ConnectionId = (System.Guid)reader.GetValue(ordinals.ConnectionId);

            var Value = reader.GetValue(ordinals.Status);
            if (Value != DBNull.Value)
            {
                retValue.Status = (System.Int32?)Value;
            }

            retValue.JoinTime = DateTime.SpecifyKind((DateTime)reader.GetValue(ordinals.JoinTime), DateTimeKind.Utc);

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
        /// Returns <see cref="OrdinalColumnMapping"/>instance that contains ordinal values for 'CallParticipant' table columns.
        /// </summary>
        /// <param name="reader">The 'SqlDataReader' instance containing the 'CallParticipant' table row values.</param>
        private static OrdinalColumnMapping GetOrdinal(SqlDataReader reader)
        {
            var ordinals = new OrdinalColumnMapping();

            ordinals.CallId = reader.GetOrdinal("CallId");
            ordinals.ConnectionId = reader.GetOrdinal("ConnectionId");
            ordinals.Status = reader.GetOrdinal("Status");
            ordinals.JoinTime = reader.GetOrdinal("JoinTime");

            return ordinals;
        }

        /// <summary>
        /// This instance stores the ordinal information for 'CallParticipant' table columns.
        /// </summary>
        internal class OrdinalColumnMapping
        {
            public Int32 CallId;
            public Int32 ConnectionId;
            public Int32 Status;
            public Int32 JoinTime;
        }

        /// <summary>
        /// Extended ordinal column mapping that includes the participant and server columns
        /// </summary>
        internal class ExtendedOrdinalColumnMapping : OrdinalColumnMapping
        {
            public Int32 ParticipantId;
            public int ServerId;
        }

        /// <summary>
        /// Initializes a new instance of the 'CallParticipantDataProvider' class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public CallParticipantDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            _connectionString = connectionString;
        }
    }
}
