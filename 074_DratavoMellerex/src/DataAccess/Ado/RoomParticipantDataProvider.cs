/*
 * Reads and writes room-participant links through stored procedures. Every method except
 * GetByRoomIdAsync opens its own SqlConnection from the stored connection string and disposes it
 * before returning, so calls share no connection or transaction. Reads resolve column positions
 * once into an ordinal mapping object and then map each row with the matching Map overload. Bulk
 * insert and bulk delete first copy the caller's items into a DataTable, before any connection is
 * opened, and send it as a single table-valued parameter. ToDBValue turns null and
 * DateTime.MinValue into DBNull for every outgoing value.
 */
#nullable enable



using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.Mellerex.Share.Utils.Sql;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;


namespace Dratavo.Mellerex.DataAccess.Ado
{
    /// <summary>
    /// Provides ADO.NET Data Access Layer CRUD and extended functionalities.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public sealed class RoomParticipantDataProvider : global::Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions.IRoomParticipantDataProvider
    {
        /// <summary>
        /// Used only by GetByRoomIdAsync; that path goes through the executor and never touches the
        /// connection string.
        /// </summary>
        private readonly GetRoomParticipantsByRoomIdsExecutor _getRoomParticipantsByRoomIdsExecutor;
        /// <summary>
        /// Each call creates a new connection from this string, so no connection state carries over
        /// from one method call to the next.
        /// </summary>
        private readonly string _connectionString;

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of <see cref="RoomParticipantDataProvider"/>.
        /// </summary>
        /// <param name="connectionString">The connection string to be used.</param>
        /// <param name="getRoomParticipantsByRoomIdsExecutor">The executor to use in this provider.</param>
        public RoomParticipantDataProvider(string connectionString, GetRoomParticipantsByRoomIdsExecutor getRoomParticipantsByRoomIdsExecutor)
        {
            _getRoomParticipantsByRoomIdsExecutor = getRoomParticipantsByRoomIdsExecutor;
            _connectionString = connectionString;
        }

        #endregion

        #region RoomParticipant_GetParticipantsExtended Implementation

        /// <summary>
        /// Gets the participants of a room together with their participant type.
        /// </summary>
        /// <param name="roomId">The room id.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A collection containing the extended participant data for the specified room.</returns>
        public async Task<IEnumerable<RoomParticipantDataExt>> GetParticipantsExtAsync(Guid roomId, CancellationToken cancellationToken)
        {
            // The using declarations dispose in reverse order when the method returns: the reader
            // first, then the command, then this connection.
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.RoomParticipant_GetParticipantsExtended";
            // Parameters
            command.Parameters.Add(new SqlParameter("@RoomId", ToDBValue(roomId)));
            // Execute
            var result = new List<RoomParticipantDataExt>();
            // await using disposes the reader asynchronously; this is the only reader in the class
            // opened this way.
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Column positions are resolved once per result set, before the loop, instead of once
            // for each row.
            var mapping = reader.GetOrdinal<OrdinalColumnMappingExt>();
            // An empty result set skips the loop, and the caller gets an empty list, never null.
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(Map(reader, mapping));
            }
            return result;
        }
        /// <summary>
        /// This overload is picked because the mapping is the Ext type; the other Map overload
        /// takes the base mapping and reads only the two ids.
        /// </summary>
        private static RoomParticipantDataExt Map(SqlDataReader reader, OrdinalColumnMappingExt mapping)
        {
            return new RoomParticipantDataExt()
            {
                RoomId = reader.GetNextValue<Guid>(mapping.RoomId),
                ParticipantId = reader.GetNextValue<Guid>(mapping.ParticipantId),
                ParticipantType = reader.GetNextValue<int>(mapping.ParticipantType),
            };
        }
        #endregion

        #region RoomParticipant_Select Implementation

        /// <summary>
        /// A null result from the executor gives null here instead of an empty list. Otherwise only
        /// the ParticipantId of each returned item is kept, in the order the executor returns them.
        /// </summary>
        public async Task<List<Guid>?> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken)
        {
            return (await _getRoomParticipantsByRoomIdsExecutor.GetRoomParticipantsByRoomId(roomId))?.Select(x => x.ParticipantId).ToList();
        }
        #endregion

        #region RoomParticipant_BulkInsert Implementation

        /// <summary>
        /// Inserts a collection of <see cref="RoomParticipantData"/> inside the data store.
        /// </summary>
        /// <param name="entities">The entities to be inserted.</param>
        public async Task<int> InsertAsync(global::System.Collections.Generic.IEnumerable<RoomParticipantData> entities, CancellationToken cancellationToken)
        {
            // The null check comes before the table is built or a connection is opened. An empty
            // collection is not rejected: it becomes an empty table, and the procedure still runs.
            if (entities == null)
            {
                throw new global::System.ArgumentNullException(nameof(entities));
            }
            var result = 0;
            // This step enumerates entities once and copies each item into a row, before any
            // connection is opened, so a failure here costs no database round trip.
            var dataTable = ToDataTable_RoomParticipantData_Records(entities);
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.RoomParticipant_BulkInsert";
            // Parameter
            command.Parameters.Add(new SqlParameter("Records", dataTable) { SqlDbType = SqlDbType.Structured });
            // Execute
            result = await command.ExecuteNonQueryAsync(cancellationToken);
            return result;
        }
        #endregion

        #region RoomParticipant_GetByParticipant Implementation

        /// <summary>
        /// Selects a list of rooms by participant id.
        /// </summary>
        /// <param name="participantId">The participant id.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A collection containing the matched <see cref="RoomParticipantData"/> in the data store.</returns>
        public async Task<IEnumerable<RoomParticipantData>> GetByParticipantIdAsync(Guid participantId, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.RoomParticipant_GetByParticipant";
            // Parameters
            command.Parameters.Add(new SqlParameter("@ParticipantId", ToDBValue(participantId)));
            // Execute
            var result = new List<RoomParticipantData>();
            // Unlike the extended read, this reader is disposed synchronously by a plain using
            // declaration.
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // GetOrdinal throws IndexOutOfRangeException if the procedure returns no column with
            // that name, so a renamed column fails here before any row is read.
            var mapping = GetOrdinalMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(Map(reader, mapping));
            }
            return result;
        }
        #endregion

        #region ToDataTable Conversions

        /// <summary>
        /// Builds a one-column table named Id with one row per Guid, in input order; duplicate
        /// Guids become duplicate rows.
        /// </summary>
        private DataTable ToDataTable_Guid_Records(IEnumerable<Guid> records)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(Guid)) { AllowDBNull = false });
            foreach (var record in records)
            {
                var dataRow = dataTable.NewRow();
                dataRow["Id"] = ToDBValue(record);

                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }

        #endregion

        #region Result to Entity Mappings

        /// <summary>
        /// The direct casts expect both columns to be non-null Guids; a DBNull in either column
        /// makes the cast throw InvalidCastException.
        /// </summary>
        private static RoomParticipantData Map(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            return new RoomParticipantData
            {
                RoomId = (System.Guid)reader.GetValue(mapping.RoomId),
                ParticipantId = (System.Guid)reader.GetValue(mapping.ParticipantId)
            };
        }

        #endregion

        #region RoomParticipant_BulkDelete Implementation

        /// <summary>
        /// Deletes the specified collection of <see cref="RoomParticipantDataPk"/> within the data store.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The number of affected records.</returns>
        public async Task<int> DeleteAsync(global::System.Collections.Generic.IEnumerable<RoomParticipantDataPk> entities, CancellationToken cancellationToken)
        {
            // Each key pair becomes one row of the @Filter table, so the procedure receives every
            // pair in a single call.
            var result = 0;
            if (entities == null)
            {
                throw new global::System.ArgumentNullException(nameof(entities));
            }
            // Duplicate key pairs are not merged; each becomes its own row in the filter table.
            var dataTable = ToDataTable_RoomParticipantData_Filter(entities);
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.GEN_RoomParticipant_BulkDelete";
            // Parameter
            command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });
            // Execute
            result = await command.ExecuteNonQueryAsync(cancellationToken);
            return result;
        }
        #endregion

        #region ToDataTable Conversions

        /// <summary>
        /// Both columns disallow DBNull, but they are filled from non-null Guids, so ToDBValue
        /// never produces DBNull here.
        /// </summary>
        private DataTable ToDataTable_RoomParticipantData_Filter(IEnumerable<RoomParticipantDataPk> entities)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("RoomId", typeof(Guid)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("ParticipantId", typeof(Guid)) { AllowDBNull = false });
            foreach (var entity in entities)
            {
                var dataRow = dataTable.NewRow();
                dataRow["RoomId"] = ToDBValue(entity.RoomId);
                dataRow["ParticipantId"] = ToDBValue(entity.ParticipantId);
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }

        #endregion

        #region ToDataTable Conversions

        /// <summary>
        /// Has the same two columns as the delete filter, but is built from full rows; InsertAsync
        /// sends it as the Records parameter.
        /// </summary>
        private DataTable ToDataTable_RoomParticipantData_Records(IEnumerable<RoomParticipantData> entities)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("RoomId", typeof(Guid)) { AllowDBNull = false });
            dataTable.Columns.Add(new DataColumn("ParticipantId", typeof(Guid)) { AllowDBNull = false });
            foreach (var entity in entities)
            {
                var dataRow = dataTable.NewRow();
                dataRow["RoomId"] = ToDBValue(entity.RoomId);
                dataRow["ParticipantId"] = ToDBValue(entity.ParticipantId);
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Worked through the branches: DateTime.MinValue returns DBNull.Value; a null reference,
        /// including a nullable with no value once boxed, returns DBNull.Value; DBNull.Value itself
        /// returns null; any other value, such as a Guid, is returned unchanged.
        /// </summary>
        private static object? ToDBValue(object? value)
        {
            // The MinValue check runs first, so a default DateTime is sent as a database NULL
            // instead of the year-1 date.
            if (value is DateTime dateTime && dateTime == DateTime.MinValue)
            {
                return DBNull.Value;
            }
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value == DBNull.Value)
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Looks up both ordinals by name on the open reader, so the procedure can return its
        /// columns in any order.
        /// </summary>
        private static OrdinalColumnMapping GetOrdinalMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                RoomId = reader.GetOrdinal("RoomId"),
                ParticipantId = reader.GetOrdinal("ParticipantId")
            };
        }

        #endregion

        /// <summary>
        /// Extends the base mapping with a third ordinal, so the extended Map can read all three
        /// columns from one object.
        /// </summary>
        internal class OrdinalColumnMappingExt : OrdinalColumnMapping
        {
            public int ParticipantType;
        }
        internal class OrdinalColumnMapping
        {
            public int RoomId;
            public int ParticipantId;
        }
    }
}
