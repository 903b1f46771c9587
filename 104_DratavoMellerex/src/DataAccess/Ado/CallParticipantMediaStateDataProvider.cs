/*
 * Reads and writes participant media state rows through two stored procedures. Each method opens
 * its own SqlConnection from the stored connection string and disposes it before returning, so no
 * connection is shared between calls. Reads resolve column ordinals once per result set and then
 * build a CallParticipantMediaStateData per row. Writes pass values through ToDbNull, which sends
 * null values to the database as DBNull.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;

namespace Dratavo.Mellerex.DataAccess.Ado
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public sealed class CallParticipantMediaStateDataProvider : ICallParticipantMediaStateDataProvider
    {
        /// <summary>
        /// Column ordinals looked up once per result set, so each row is read by index instead of
        /// by name.
        /// </summary>
        internal class OrdinalColumnMapping
        {
            public int CallId;
            public int ConnectionId;
            public int MediaState;
        }

        readonly string connectionString;

        /// <summary>
        /// Returns every row the procedure yields for the call, in the order it yields them. The
        /// result is an empty list when there are none.
        /// </summary>
        public async Task<IEnumerable<CallParticipantMediaStateData>> GetMediaStates(Guid callId, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.CallParticipantMediaStateData_GetByCallId";
                    // A Guid is neither null nor DateTime, so ToDbNull passes it through
                    // unchanged.
                    command.Parameters.Add(new SqlParameter("@CallId", ToDbNull(callId)));

                    var result = new List<CallParticipantMediaStateData>();
                    await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        // GetOrdinal throws IndexOutOfRangeException if the result set lacks
                        // CallId, ConnectionId or MediaState. This check runs before any row is
                        // read.
                        var mapping = CreateOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                            result.Add(ToCallParticipantMediaStateData(reader, mapping));
                    }

                    return result;
                }
            }
        }

        public async Task UpsertAsync(CallParticipantMediaStateData data, CancellationToken cancellationToken)
        {
            // A null argument fails here, before any connection is opened.
            ArgumentNullException.ThrowIfNull(data, nameof(data));

            await using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[CallParticipantMediaState_Upsert]";
                    command.Parameters.Add(new SqlParameter("@CallId", ToDbNull(data.CallId)));
                    command.Parameters.Add(new SqlParameter("@ConnectionId", ToDbNull(data.ConnectionId)));
                    // A null MediaState string reaches the procedure as DBNull.
                    command.Parameters.Add(new SqlParameter("@MediaState", ToDbNull(data.MediaState)));

                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        private CallParticipantMediaStateData ToCallParticipantMediaStateData(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            var entity = new CallParticipantMediaStateData();
            // Both key columns are cast directly, so a NULL in either throws InvalidCastException.
            entity.CallId = (Guid)reader.GetValue(mapping.CallId);
            entity.ConnectionId = (Guid)reader.GetValue(mapping.ConnectionId);

            object tmp = reader.GetValue(mapping.MediaState);
            // A NULL MediaState leaves the property null instead of failing the cast.
            if (tmp != DBNull.Value)
                entity.MediaState = (string)tmp;

            return entity;
        }

        /// <summary>
        /// Maps values for parameters: DateTime.MinValue and null both become DBNull, DBNull
        /// becomes null, and anything else is returned as is. For example, a Guid comes back
        /// unchanged, while a default DateTime is sent as NULL.
        /// </summary>
        private static object ToDbNull(object value)
        {
            if (value is DateTime && (DateTime)value == DateTime.MinValue)
                return DBNull.Value;
            if (value == null)
                return DBNull.Value;
            if (value == DBNull.Value)
                return null;
            return value;
        }

        private static OrdinalColumnMapping CreateOrdinalColumnMapping(SqlDataReader reader)
        {
            var mapping = new OrdinalColumnMapping();

            mapping.CallId = reader.GetOrdinal("CallId");
            mapping.ConnectionId = reader.GetOrdinal("ConnectionId");
            mapping.MediaState = reader.GetOrdinal("MediaState");

            return mapping;
        }

        public CallParticipantMediaStateDataProvider(string connectionString)
        {
            // Only null is rejected. The string is not checked until the first OpenAsync.
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");
                    
            this.connectionString = connectionString;
        }

    }
}
