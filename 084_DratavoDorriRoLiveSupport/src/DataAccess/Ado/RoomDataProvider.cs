#pragma warning disable

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;


namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// Represents an ADO.NET implementation of the RoomDataProvider.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public sealed class RoomDataProvider : Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions.IRoomDataProvider
    {
        private readonly Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions.GetRoomByRoomIdsExecutor _getRoomByRoomIdsExecutor;

        public RoomDataProvider(string connectionString, Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions.GetRoomByRoomIdsExecutor getRoomByRoomIdsExecutor)
        {
            _connectionString = connectionString;

            _getRoomByRoomIdsExecutor = getRoomByRoomIdsExecutor;
        }

        public async Task<IEnumerable<RoomData>> GetRoomByRoomId(Guid roomId, CancellationToken cancellationToken)
        {
            return await _getRoomByRoomIdsExecutor.GetRoomByRoomId(roomId);
        }

        public async Task<IEnumerable<Guid>> SearchUserRooms(Guid userId, string searchText, int roomType, int take = 10)
        {
            var cancellationToken = CancellationToken.None;
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_Search";

                    command.Parameters.Add(new SqlParameter("@UserId", WrapNullValue(userId)));
                    command.Parameters.Add(new SqlParameter("@SearchText", WrapNullValue(searchText)));
                    command.Parameters.Add(new SqlParameter("@RoomType", WrapNullValue(roomType)));
                    command.Parameters.Add(new SqlParameter("@Take", WrapNullValue(take)));

                    var result = new List<Guid>();
                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        int idOrdinal = reader.GetOrdinal("RoomId");

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add((Guid)reader.GetValue(idOrdinal));
                        }
                        return result;
                    }
                }
            }
        }

        public async Task<int> DeleteWithRowCountAsync(Guid id, bool moveToArchive, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_Delete";

                    command.Parameters.Add(new SqlParameter("@Id", WrapNullValue(id)));
                    command.Parameters.Add(new SqlParameter("@MoveToArchive", WrapNullValue(moveToArchive)));
                    return await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        public async Task<int> DeleteInactiveRoomAsync(Guid id, int timeout, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_DeleteInactive";

                    command.Parameters.Add(new SqlParameter("@Id", WrapNullValue(id)));
                    command.Parameters.Add(new SqlParameter("@timeout", WrapNullValue(timeout)));
                    return Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken));
                }
            }
        }

        public async Task<IDictionary<Guid, IList<Guid>>> DeleteAllRoomsAsync(bool deleteAdhoc, bool deleteSupport, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_DeleteAll";

                    command.Parameters.Add(new SqlParameter("@DeleteAdhoc", WrapNullValue(deleteAdhoc)));
                    command.Parameters.Add(new SqlParameter("@DeleteSupport", WrapNullValue(deleteSupport)));

                    var supportRoomIds = new Dictionary<Guid, IList<Guid>>();

                    await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = new OrdinalColumnMapping {
                            // returned columns
                            Id = reader.GetOrdinal("Id")
                        };

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            supportRoomIds.Add(reader.GetGuid(0), new List<Guid>());
                        }

                        if (await reader.NextResultAsync(cancellationToken))
                        {
                            while (await reader.ReadAsync(cancellationToken))
                            {
                                supportRoomIds[reader.GetGuid(0)].Add(reader.GetGuid(1));
                            }
                        }

                        return supportRoomIds;
                    }
                }
            }
        }

        public async Task<IEnumerable<Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions.RoomDataExt>> GetByParticipantId(Guid participantId, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_GetByParticipant";

                    command.Parameters.Add(new SqlParameter("@ParticipantId", WrapNullValue(participantId)));


                    var result = new List<Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions.RoomDataExt>();
                    await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = CreatGetByParticipantIdOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(MapToGetByParticipantIdRoomDataExt(reader, mapping));
                        }
                        return result;
                    }
                }
            }
        }

        private static ExtendedOrdinalColumnMapping CreatGetByParticipantIdOrdinalColumnMapping(SqlDataReader reader)
        {
            return new ExtendedOrdinalColumnMapping {
                // returned columns
                Id = reader.GetOrdinal("Id"),
                Name = reader.GetOrdinal("Name"),
                RoomType = reader.GetOrdinal("RoomType"),
                OwnerId = reader.GetOrdinal("OwnerId"),
                CreationTime = reader.GetOrdinal("CreationTime"),
                ActivityTime = reader.GetOrdinal("ActivityTime"),
                RoomProfileId = reader.GetOrdinal("RoomProfileId"),
                CallProfileId = reader.GetOrdinal("CallProfileId"),
                ChatProfileId = reader.GetOrdinal("ChatProfileId"),
                SupportChannel = reader.GetOrdinal("SupportChannel"),
                ParticipantId = reader.GetOrdinal("ParticipantId")
            };
        }

        private static Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions.RoomDataExt MapToGetByParticipantIdRoomDataExt(SqlDataReader reader, ExtendedOrdinalColumnMapping mapping)
        {
            var result = new Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions.RoomDataExt();
            result.Id = (Guid)reader.GetValue(mapping.Id);
            System.Object valueId = reader.GetValue(mapping.Name);
            if (valueId != System.DBNull.Value) {
                result.Name = (System.String)valueId;
            }
            valueId = reader.GetValue(mapping.RoomType);
            if (valueId != System.DBNull.Value) {
                result.RoomType = (System.Nullable<System.Int32>)valueId;
            }
            valueId = reader.GetValue(mapping.OwnerId);
            if (valueId != System.DBNull.Value) {
                result.OwnerId = (System.Nullable<System.Guid>)valueId;
            }
            valueId = reader.GetValue(mapping.CreationTime);
            if (valueId != System.DBNull.Value) {
                result.CreationTime = new DateTime?(System.DateTime.SpecifyKind((System.DateTime)valueId, System.DateTimeKind.Utc));
            }
            valueId = reader.GetValue(mapping.RoomProfileId);
            if (valueId != System.DBNull.Value) {
                result.RoomProfileId = (System.Nullable<System.Guid>)valueId;
            }
            valueId = reader.GetValue(mapping.CallProfileId);
            if (valueId != System.DBNull.Value) {
                result.CallProfileId = (System.Nullable<System.Guid>)valueId;
            }
            valueId = reader.GetValue(mapping.ChatProfileId);
            if (valueId != System.DBNull.Value) {
                result.ChatProfileId = (System.Nullable<System.Guid>)valueId;
            }
            result.SupportChannel = new System.Nullable<System.Int32>((System.Int32)reader.GetValue(mapping.SupportChannel));
            valueId = reader.GetValue(mapping.ParticipantId);
            if (valueId != System.DBNull.Value) {
                result.ParticipantId = (System.Nullable<System.Guid>)valueId;
            }
            return result;
        }

        public async Task<RoomData> GetP2PRoomAsync(Guid sender, Guid receiver, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_GetP2P";

                    command.Parameters.Add(new SqlParameter("@Participant1", WrapNullValue(sender)));
                    command.Parameters.Add(new SqlParameter("@Participant2", WrapNullValue(receiver)));

                    await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = CreateOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            return MapToRoomData(reader, mapping);
                        }
                        return default(RoomData);
                    }
                }
            }
        }

        public async Task<DateTime?> GetNextInactiveAsync(int timeout, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_GetNextInactive";

                    command.Parameters.AddWithValue("@Timeout", timeout);

                    await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = CreateOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            return System.DateTime.SpecifyKind((System.DateTime)reader.GetValue(mapping.ActivityTime), DateTimeKind.Utc);
                        }

                        return null;
                    }
                }
            }
        }

        public async Task<IEnumerable<RoomData>> GetAllInactiveAsync(int timeout, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_GetAllInactive";

                    command.Parameters.AddWithValue("@Timeout", timeout);

                    var result = new List<RoomData>();
                    await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = CreateOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(MapToRoomData(reader, mapping));
                        }
                        return result;
                    }
                }
            }
        }

        public async Task<int> UpdateRoomActivity(Guid roomId, DateTime activityTime, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_UpdateActivity";

                    command.Parameters.Add(new SqlParameter("@Id", WrapNullValue(roomId)));
                    command.Parameters.Add(new SqlParameter("@ActivityTime", WrapNullValue(activityTime)));
                    return await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        public async Task UpdateRoomsActivity(IEnumerable<System.Guid> roomIds, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_BulkUpdateActivity";
                    command.Parameters.Add(new SqlParameter("@RoomIds", Share.Utils.Sql.SqlProviderUtils.CreateIdsTable(roomIds, "Id"))
                    { SqlDbType = System.Data.SqlDbType.Structured });
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        public async Task<Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions.ParticipantRemovalCheckStatus> OnRemovingParticipants(System.Guid roomId, IList<Guid> participantsToRemove, System.Threading.CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_OnRemovingParticipants";

                    command.Parameters.Add(new SqlParameter("@Id", WrapNullValue(roomId)));
                    command.Parameters.AddWithValue("@ParticipantsToRemove", Share.Utils.Sql.SqlProviderUtils.CreateIdsTable(participantsToRemove, "Id"));
                    var result = await command.ExecuteScalarAsync(cancellationToken);
                    return (Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions.ParticipantRemovalCheckStatus)result;
                }
            }
        }

        public async Task<bool> UpdateRoomOwner(Guid roomId, Guid userId, CancellationToken cancellationToken)
        {
            await using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                await using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_UpdateOwner";

                    command.Parameters.Add(new SqlParameter("@Id", WrapNullValue(roomId)));
                    command.Parameters.Add(new SqlParameter("@UserId", WrapNullValue(userId)));
                    var result = Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken), CultureInfo.InvariantCulture);
                    return result > 0;
                }
            }
        }

        public async Task<List<Guid>> UpdateSupportChannel(int supportChannel, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = new SqlCommand("Room_UpdateSupportChannel", connection) { CommandType = CommandType.StoredProcedure })
                {
                    command.Parameters.AddWithValue("@SupportChannel", supportChannel);

                    var updatedSupportRooms = new List<Guid>();
                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            updatedSupportRooms.Add(reader.GetGuid(0));
                        }
                        return updatedSupportRooms;
                    }
                }
            }
        }

        public async Task<RoomData> InsertAsync(RoomData value, CancellationToken cancellationToken)
        {
            System.ArgumentNullException.ThrowIfNull(value, nameof(value));

            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Room_Insert";

                    command.Parameters.Add(new SqlParameter("@Id", WrapNullValue(value.Id)));
                    command.Parameters.Add(new SqlParameter("@Name", WrapNullValue(value.Name)));
                    command.Parameters.Add(new SqlParameter("@RoomType", WrapNullValue(value.RoomType)));
                    command.Parameters.Add(new SqlParameter("@OwnerId", WrapNullValue(value.OwnerId)));
                    command.Parameters.Add(new SqlParameter("@CreationTime", WrapNullValue(value.CreationTime)));
                    command.Parameters.Add(new SqlParameter("@ActivityTime", DateTime.UtcNow));
                    command.Parameters.Add(new SqlParameter("@RoomProfileId", WrapNullValue(value.RoomProfileId)));
                    command.Parameters.Add(new SqlParameter("@CallProfileId", WrapNullValue(value.CallProfileId)));
                    command.Parameters.Add(new SqlParameter("@ChatProfileId", WrapNullValue(value.ChatProfileId)));
                    command.Parameters.Add(new SqlParameter("@SupportChannel", WrapNullValue(value.SupportChannel)));

                    using var reader = await command.ExecuteReaderAsync(cancellationToken);

                    if (await reader.ReadAsync(cancellationToken))
                    {
                        var mapping = CreateOrdinalColumnMapping(reader);
                        return MapToRoomData(reader, mapping);
                    }

                    return null;
                }
            }
        }

        public async Task<IEnumerable<RoomData>> GetByIdAsync(Guid id, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_Room_Get";

                    command.Parameters.Add(new SqlParameter("@Id", WrapNullValue(id)));

                    var result = new List<RoomData>();
                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = CreateOrdinalColumnMapping(reader);
                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(MapToRoomData(reader, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        internal class OrdinalColumnMapping
        {
            // returned columns
            public int Id;
            public int Name;
            public int RoomType;
            public int OwnerId;
            public int CreationTime;
            public int ActivityTime;
            public int RoomProfileId;
            public int CallProfileId;
            public int ChatProfileId;
            public int SupportChannel;
        }

        private RoomData MapToRoomData(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            var result = new RoomData();
            result.Id = (Guid)reader.GetValue(mapping.Id);
            object valueId = reader.GetValue(mapping.Name);
            if (valueId != DBNull.Value) {
                result.Name = (System.String)valueId;
            }

            valueId = reader.GetValue(mapping.RoomType);
            if (valueId != DBNull.Value) {
                result.RoomType = (System.Nullable<System.Int32>)valueId;
            }

            valueId = reader.GetValue(mapping.OwnerId);
            if (valueId != DBNull.Value) {
                result.OwnerId = (System.Nullable<System.Guid>)valueId;
            }

            valueId = reader.GetValue(mapping.CreationTime);
            if (valueId != DBNull.Value) {
                result.CreationTime = new DateTime?(System.DateTime.SpecifyKind((System.DateTime)valueId, DateTimeKind.Utc));
            }

            valueId = reader.GetValue(mapping.RoomProfileId);
            if (valueId != DBNull.Value) {
                result.RoomProfileId = (System.Nullable<System.Guid>)valueId;
            }

            valueId = reader.GetValue(mapping.CallProfileId);
            if (valueId != DBNull.Value) {
                result.CallProfileId = (System.Nullable<System.Guid>)valueId;
            }

            valueId = reader.GetValue(mapping.ChatProfileId);
            if (valueId != DBNull.Value) {
                result.ChatProfileId = (System.Nullable<System.Guid>)valueId;
            }

            result.SupportChannel = new System.Nullable<System.Int32>((System.Int32)reader.GetValue(mapping.SupportChannel));

            return result;
        }

        private static object WrapNullValue(object value)
        {
            if (value is DateTime dateTimeValue && dateTimeValue == DateTime.MinValue) {
                return DBNull.Value;
            }

            if (value == null) {
                return DBNull.Value;
            }

            if (value == DBNull.Value) {
                return default(object);
            }

            return value;
        }

        private static OrdinalColumnMapping CreateOrdinalColumnMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping {
                // returned columns
                Id = reader.GetOrdinal("Id"),
                Name = reader.GetOrdinal("Name"),
                RoomType = reader.GetOrdinal("RoomType"),
                OwnerId = reader.GetOrdinal("OwnerId"),
                CreationTime = reader.GetOrdinal("CreationTime"),
                ActivityTime = reader.GetOrdinal("ActivityTime"),
                RoomProfileId = reader.GetOrdinal("RoomProfileId"),
                CallProfileId = reader.GetOrdinal("CallProfileId"),
                ChatProfileId = reader.GetOrdinal("ChatProfileId"),
                SupportChannel = reader.GetOrdinal("SupportChannel")
            };
        }

        private readonly string _connectionString;

    }
}
