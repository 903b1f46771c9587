using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data
{
    /// <summary>
    /// Handles DB operations for SupportQueue.
    /// </summary>
    public class SupportQueueDataProvider : ISupportQueueDataProvider
    {
        /// <summary>
        /// Database connection string.
        /// </summary>
        private readonly string _connectionString;

        public SupportQueueDataProvider(string connectionString)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        public Task<List<SupportQueueData>> GetAllAsync(CancellationToken cancellationToken = default)
            => ExecuteAsync("SupportQueue_GetAll", _ => { }, ReadAllAsync, cancellationToken);

        public Task<List<SupportQueueData>> GetAsync(IEnumerable<int> ids, CancellationToken cancellationToken = default)
            => ExecuteAsync("SupportQueue_GetByIds",
                parameters => parameters.Add(new SqlParameter("@Ids", ids.CreateIdsTable("Id")) { SqlDbType = SqlDbType.Structured }),
                ReadAllAsync, cancellationToken);

        public Task<SupportQueueData> GetAsync(int id, CancellationToken cancellationToken = default)
            => ExecuteAsync("SupportQueue_GetById", parameters => parameters.AddWithValue("@Id", id),
                (command, token) => ReadOneAsync(command, false, token), cancellationToken);

        /// <summary>
        /// Also reads the MobiControl connection and device filter of the queue's profile.
        /// </summary>
        public Task<SupportQueueData> GetExtendedAsync(int id, CancellationToken cancellationToken = default)
            => ExecuteAsync("SupportQueue_GetExtendedById", parameters => parameters.AddWithValue("@Id", id),
                (command, token) => ReadOneAsync(command, true, token), cancellationToken);

        /// <summary>
        /// Inserts the queue when its Id is 0, else updates it; returns the stored row.
        /// </summary>
        public Task<SupportQueueData> AddOrUpdateAsync(SupportQueueData data, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(data);

            return ExecuteAsync("SupportQueue_AddOrUpdate", parameters =>
            {
                parameters.AddWithValue("@Id", data.Id);
                parameters.AddWithValue("@Status", data.Status);
                parameters.AddWithValue("@DisplayName", data.DisplayName);
                parameters.AddWithValue("@SrIdPrefix", data.SrIdPrefix);
                parameters.AddWithValue("@SrTimeout", data.SrTimeout);
                parameters.AddWithValue("@SupportChannel", data.SupportChannel);
                parameters.AddWithValue("@NotificationState", data.NotificationState);
                parameters.AddWithValue("@NotificationEmailList", (object)data.NotificationEmailList ?? DBNull.Value);
                parameters.AddWithValue("@NotificationEmailConfigId", (object)data.NotificationEmailConfigId ?? DBNull.Value);
                parameters.AddWithValue("@ProfileMcConnectionId", (object)data.ProfileMcConnectionId ?? DBNull.Value);
                parameters.AddWithValue("@ProfileFilter", (object)data.ProfileFilter ?? DBNull.Value);
            }, (command, token) => ReadOneAsync(command, true, token), cancellationToken);
        }

        public Task<SupportQueueData> EnableOrDisableAsync(int id, bool enabled, CancellationToken cancellationToken = default)
            => ExecuteAsync("SupportQueue_EnableOrDisable", parameters =>
            {
                parameters.AddWithValue("@Id", id);
                parameters.AddWithValue("@Enabled", enabled);
            }, (command, token) => ReadOneAsync(command, false, token), cancellationToken);

        public Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default)
            => ExecuteAsync("SupportQueue_Delete", parameters => parameters.AddWithValue("@Id", id),
                async (command, token) => await command.ExecuteNonQueryAsync(token) > 0, cancellationToken);

        /// <summary>
        /// Sets the queue's support channel and returns the ids of the rooms of its active support
        /// requests.
        /// </summary>
        public Task<List<Guid>> UpdateSupportChannel(int id, int supportChannel, CancellationToken cancellationToken = default)
            => ExecuteAsync("SupportQueue_UpdateSupportChannel", parameters =>
            {
                parameters.AddWithValue("@Id", id);
                parameters.AddWithValue("@SupportChannel", supportChannel);
            }, async (command, token) =>
            {
                var roomIds = new List<Guid>();
                using var reader = await command.ExecuteReaderAsync(token);
                while (await reader.ReadAsync(token))
                {
                    roomIds.Add(reader.GetGuid(0));
                }

                return roomIds;
            }, cancellationToken);

        /// <summary>
        /// Runs the stored procedure on a connection of its own.
        /// </summary>
        private async Task<T> ExecuteAsync<T>(string procedure, Action<SqlParameterCollection> addParameters,
            Func<SqlCommand, CancellationToken, Task<T>> execute, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = new SqlCommand(procedure, connection)
            {
                CommandType = CommandType.StoredProcedure
            };
            addParameters(command.Parameters);

            return await execute(command, cancellationToken);
        }

        private static async Task<List<SupportQueueData>> ReadAllAsync(SqlCommand command, CancellationToken cancellationToken)
        {
            var result = new List<SupportQueueData>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = reader.GetOrdinal<OrdinalColumnMapping>();
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(ToSupportQueue(reader, mapping, false));
            }

            return result;
        }

        private static async Task<SupportQueueData> ReadOneAsync(SqlCommand command, bool extended, CancellationToken cancellationToken)
        {
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            return await reader.ReadAsync(cancellationToken) ? ToSupportQueue(reader, reader.GetOrdinal<OrdinalColumnMapping>(), extended) : null;
        }

        private static SupportQueueData ToSupportQueue(SqlDataReader reader, OrdinalColumnMapping mapping, bool extended)
        {
            var queue = new SupportQueueData
            {
                Id = (int)reader.GetValue(mapping.Id),
                Status = (SupportRequestQueueStatus)Convert.ToInt32(reader.GetValue(mapping.Status)),
                DisplayName = (string)reader.GetValue(mapping.DisplayName),
                SrIdPrefix = (string)reader.GetValue(mapping.SrIdPrefix),
                SrTimeout = (int)reader.GetValue(mapping.SrTimeout),
                SupportChannel = (SupportChannel)Convert.ToInt32(reader.GetValue(mapping.SupportChannel)),
                NotificationState = (SupportQueueNotificationState)Convert.ToByte(reader.GetValue(mapping.NotificationState)),
                NotificationEmailList = reader.GetValue(mapping.NotificationEmailList).ResolveNull() as string,
                NotificationEmailConfigId = reader.GetValue(mapping.NotificationEmailConfigId).ResolveNull() as int?
            };

            if (extended)
            {
                queue.ProfileMcConnectionId = reader.GetValue(reader.GetOrdinal("ProfileMcConnectionId")).ResolveNull() as int?;
                queue.ProfileFilter = reader.GetValue(reader.GetOrdinal("ProfileFilter")).ResolveNull() as string;
            }

            return queue;
        }

        /// <summary>
        /// Column ordinals, looked up by field name.
        /// </summary>
        internal class OrdinalColumnMapping
        {
            public int Id;
            public int Status;
            public int DisplayName;
            public int SrIdPrefix;
            public int SrTimeout;
            public int SupportChannel;
            public int NotificationState;
            public int NotificationEmailList;
            public int NotificationEmailConfigId;
        }
    }
}
