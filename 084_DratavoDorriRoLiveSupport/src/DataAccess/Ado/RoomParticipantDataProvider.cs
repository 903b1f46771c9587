using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public sealed class RoomParticipantDataProvider : IRoomParticipantDataProvider
    {
        #region Fields

        private readonly string connectionString;
        private readonly GetRoomParticipantsByRoomIdsExecutor getRoomParticipantsByRoomIdsExecutor;

        #endregion

        #region Constructor(s)

        public RoomParticipantDataProvider(string connectionString, GetRoomParticipantsByRoomIdsExecutor getRoomParticipantsByRoomIdsExecutor)
        {
            this.connectionString = connectionString;
            this.getRoomParticipantsByRoomIdsExecutor = getRoomParticipantsByRoomIdsExecutor;
        }

        #endregion

        #region Methods

        public async Task<IEnumerable<RoomParticipantDataExt>> GetParticipantsExtAsync(Guid roomId, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(this.connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.RoomParticipant_GetParticipantsExtended";
            command.Parameters.Add(new SqlParameter("@RoomId", ConvertToDbValue(roomId)));

            var result = new List<RoomParticipantDataExt>();

            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = reader.GetOrdinal<OrdinalColumnMappingExt>();

            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(Map(reader, mapping));
            }

            return result;
        }

        public async Task<List<Guid>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken)
        {
            var result = (await getRoomParticipantsByRoomIdsExecutor.GetRoomParticipantsByRoomId(roomId))?.Select(x => x.ParticipantId).ToList();

            return result;
        }

        public async Task<int> InsertAsync(IEnumerable<RoomParticipantData> entities, CancellationToken cancellationToken)
        {
            if (entities == null)
            {
                throw new System.ArgumentNullException(nameof(entities));
            }

            int result = 1;

            DataTable entities_DT = Populate_entities_DataTable(entities);

            using (SqlConnection connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.RoomParticipant_BulkInsert";
                    command.Parameters.Add(new SqlParameter("Records", entities_DT)
                    {
                        SqlDbType = SqlDbType.Structured
                    });

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        public async Task<IEnumerable<RoomParticipantData>> GetByParticipantIdAsync(Guid participantId, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(this.connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.RoomParticipant_GetByParticipant";
            command.Parameters.Add(new SqlParameter("@ParticipantId", ConvertToDbValue(participantId)));

            var result = new List<RoomParticipantData>();

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = GetOrdinal(reader);

            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(Map(reader, mapping));
            }

            return result;
        }

        private DataTable Populate_DataTable_From_ModelCollection_Guid(IEnumerable<Guid> records)
        {
            // Create a new DataTable.
            DataTable dataTable = new DataTable();
            // Declare DataColumn and DataRow variables.
            DataColumn dataCol;

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("Id", typeof(Guid));
            dataCol.AllowDBNull = false;
            dataTable.Columns.Add(dataCol);

            foreach (var entityCol in records)
            {
                // Create new DataRow objects and add to DataTable.
                DataRow dataRow = dataTable.NewRow();

                // Id
                dataRow["Id"] = ConvertToDbValue(entityCol);
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        private static RoomParticipantDataExt Map(SqlDataReader reader, OrdinalColumnMappingExt mapping)
        {
            return new RoomParticipantDataExt
            {
                RoomId = reader.GetNextValue<Guid>(mapping.RoomId),
                ParticipantId = reader.GetNextValue<Guid>(mapping.ParticipantId),
                ParticipantType = reader.GetNextValue<int>(mapping.ParticipantType)
            };
        }

        public async Task<int> DeleteAsync(IEnumerable<RoomParticipantDataPk> entities, CancellationToken cancellationToken)
        {
            int result = 1;

            if (entities == null)
            {
                throw new System.ArgumentNullException(nameof(entities));
            }

            DataTable entities_DT = Populate_entities_DataTable_DeleteRecords(entities);

            using (SqlConnection connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_RoomParticipant_BulkDelete";
                    command.Parameters.Add(new SqlParameter("@Filter", entities_DT)
                    {
                        SqlDbType = SqlDbType.Structured
                    });

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        private RoomParticipantData Map(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            RoomParticipantData result = new RoomParticipantData();

            result.RoomId = (Guid)reader.GetValue(mapping.RoomId);
            result.ParticipantId = (Guid)reader.GetValue(mapping.ParticipantId);

            return result;
        }

        private DataTable Populate_entities_DataTable_DeleteRecords(IEnumerable<RoomParticipantDataPk> entities)
        {
            // Create a new DataTable.
            DataTable dataTable = new DataTable();
            // Declare DataColumn and DataRow variables.
            DataColumn dataCol;

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("RoomId", typeof(Guid));
            dataCol.AllowDBNull = false;
            dataTable.Columns.Add(dataCol);
            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("ParticipantId", typeof(Guid));
            dataCol.AllowDBNull = false;
            dataTable.Columns.Add(dataCol);

            foreach (var entityCol in entities)
            {
                // Create new DataRow objects and add to DataTable.
                DataRow dataRow = dataTable.NewRow();

                // RoomId
                dataRow["RoomId"] = ConvertToDbValue(entityCol.RoomId);
                // ParticipantId
                dataRow["ParticipantId"] = ConvertToDbValue(entityCol.ParticipantId);
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        private DataTable Populate_entities_DataTable(IEnumerable<RoomParticipantData> entities)
        {
            // Create a new DataTable.
            DataTable dataTable = new DataTable();
            // Declare DataColumn and DataRow variables.
            DataColumn dataCol;

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("RoomId", typeof(Guid));
            dataCol.AllowDBNull = false;
            dataTable.Columns.Add(dataCol);
            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("ParticipantId", typeof(Guid));
            dataCol.AllowDBNull = false;
            dataTable.Columns.Add(dataCol);

            foreach (var entityCol in entities)
            {
                // Create new DataRow objects and add to DataTable.
                DataRow dataRow = dataTable.NewRow();

                // RoomId
                dataRow["RoomId"] = ConvertToDbValue(entityCol.RoomId);
                // ParticipantId
                dataRow["ParticipantId"] = ConvertToDbValue(entityCol.ParticipantId);
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }
        #endregion

        private static object ConvertToDbValue(object value)
        {
            if (value is DateTime && (DateTime)value == DateTime.MinValue)
            {
                return System.DBNull.Value;
            }

            if (value == null)
            {
                return System.DBNull.Value;
            }

            if (value == System.DBNull.Value)
            {
                return null;
            }

            return value;
        }

        private static OrdinalColumnMapping GetOrdinal(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                RoomId = reader.GetOrdinal("RoomId"),
                ParticipantId = reader.GetOrdinal("ParticipantId"),
            };
        }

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
