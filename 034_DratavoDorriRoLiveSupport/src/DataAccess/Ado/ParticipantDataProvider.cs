using Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Sql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public sealed class ParticipantDataProvider : IParticipantDataProvider
    {
        private readonly string connectionString;

        public const int ExternalIdMaxLength = 100;

        public const int DisplayNameMaxLength = 250;

        public ParticipantDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            this.connectionString = connectionString;
        }

        public async Task<IEnumerable<ParticipantData>> GetAllExtendedAsync()
        {
            var cancellationToken = CancellationToken.None;

            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Participant_GetAllExtended";

                    var result = new List<ParticipantData>();

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var deviceMapping = reader.GetOrdinal<DeviceOrdinalColumnMapping>();

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ReadDeviceExtended(reader, deviceMapping));
                        }

                        if (await reader.NextResultAsync(cancellationToken))
                        {
                            var techMapping = reader.GetOrdinal<TechnicianOrdinalColumnMapping>();                                    

                            while (await reader.ReadAsync(cancellationToken))
                            {
                                result.Add(this.ReadTechnicianExtended(reader, techMapping));
                            }
                        }

                        return result;
                    }
                }
            }
        }

        public async Task<IEnumerable<ParticipantData>> GetByIdsExtendedAsync(IEnumerable<Guid> ids)
        {
            var cancellationToken = CancellationToken.None;

            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);
                var filterTable = ids.CreateIdsTable("Id");

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Participant_GetByIdsExtended";                            
                    command.Parameters.Add(new SqlParameter("@Filter", filterTable) { SqlDbType = SqlDbType.Structured });
                    var result = new List<ParticipantData>();

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var deviceMapping = reader.GetOrdinal<DeviceOrdinalColumnMapping>();

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ReadDeviceExtended(reader, deviceMapping));
                        }

                        if (await reader.NextResultAsync())
                        {
                            var techMapping = reader.GetOrdinal<TechnicianOrdinalColumnMapping>();                                    

                            while (await reader.ReadAsync(cancellationToken))
                            {
                                result.Add(this.ReadTechnicianExtended(reader, techMapping));
                            }
                        }

                        return result;
                    }
                }
            }
        }

        private DeviceParticipantData ReadDeviceExtended(SqlDataReader reader, DeviceOrdinalColumnMapping mapping)
        {
            var customer = this.ReadFromReader(reader, mapping);
            return new DeviceParticipantData
            {
                Id = customer.Id,
                DisplayName = customer.DisplayName,
                ExternalId = customer.ExternalId,
                Type = customer.Type,
                OsVersion = reader.GetNextValue<string>(mapping.OsVersion),
                McConnectionId = reader.GetNextValue<int?>(mapping.McConnectionId),
                FamilyId = reader.GetNextValue<int?>(mapping.FamilyId),
                IsAgentOnline = reader.GetNextValue<bool>(mapping.IsAgentOnline),
                GroupPath = reader.GetNextValue<string>(mapping.GroupPath)
            };
        }

        private TechnicianParticipantData ReadTechnicianExtended(SqlDataReader reader, TechnicianOrdinalColumnMapping mapping)
        {
            var customer = this.ReadFromReader(reader, mapping);
            return new TechnicianParticipantData
            {
                Id = customer.Id,
                DisplayName = customer.DisplayName,
                ExternalId = customer.ExternalId,
                Type = customer.Type,
                FirstName = reader.GetNextValue<string>(mapping.FirstName),
                LastName = reader.GetNextValue<string>(mapping.LastName),
                Email = reader.GetNextValue<string>(mapping.Email)
            };
        }

        public async Task<ParticipantData> GetOrCreateParticipantByExternalIdAsync(string externalId, string displayName, int participantType, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Participant_GetOrCreate";
                    command.Parameters.Add(new SqlParameter("@ExternalId", this.ToDbNullIfInvalid(externalId)));
                    command.Parameters.Add(new SqlParameter("@Type", this.ToDbNullIfInvalid(participantType)));
                    
                    if (displayName != null)
                    {
                        command.Parameters.Add(new SqlParameter("@DisplayName", this.ToDbNullIfInvalid(displayName)));
                    }

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        if (await reader.ReadAsync(cancellationToken))
                        {
                            var mapping = this.GetOrdinalColumnMapping(reader);
                            return this.ReadFromReader(reader, mapping);
                        }

                        return null;
                    }
                }
            }
        }

        public async Task UpdateParticipantName(Guid id, string displayName, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Participant_UpdateName";
                    command.Parameters.Add(new SqlParameter("@Id", this.ToDbNullIfInvalid(id)));
                    command.Parameters.Add(new SqlParameter("DisplayName", this.ToDbNullIfInvalid(displayName)));
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }
        }

        public async Task<IEnumerable<ParticipantData>> SearchParticipantByDisplayName(string displayName, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Participant_SearchByDisplayName";
                    command.Parameters.Add(new SqlParameter("@DisplayName", this.ToDbNullIfInvalid(displayName)));
                    var result = new List<ParticipantData>();

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = this.GetOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ReadFromReader(reader, mapping));
                        }

                        return result;
                    }
                }
            }
        }

        public async Task<IEnumerable<ParticipantData>> GetParticipantByType(int participantType, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.Participant_GetByType";
                    command.Parameters.Add(new SqlParameter("@Type", this.ToDbNullIfInvalid(participantType)));
                    var result = new List<ParticipantData>();

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = this.GetOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ReadFromReader(reader, mapping));
                        }

                        return result;
                    }
                }
            }
        }
        
        public async Task<IEnumerable<ParticipantData>> GetByExternalIdAsync(IEnumerable<string> externalIds, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(externalIds);
            
            var filterTable = externalIds.CreateIdsTable("ExternalId");
            
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[Participant_GetByExternalIds]";                    
                    command.Parameters.Add(new SqlParameter("@Filter", filterTable) { SqlDbType = SqlDbType.Structured });

                    var result = new List<ParticipantData>();

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = this.GetOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ReadFromReader(reader, mapping));
                        }

                        return result;
                    }
                }
            }
        }
               
        public async Task<int> AnonymizeAsync(IEnumerable<Guid> entities, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(entities);

            var filterTable = entities.CreateIdsTable("Id");
            using var connection = new SqlConnection(this.connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "[dbo].[Participant_Anonymize]";
            command.Parameters.Add(new SqlParameter("@ParticipantIds", filterTable) { SqlDbType = SqlDbType.Structured });
            return await command.ExecuteNonQueryAsync(cancellationToken);
        }

        /// <summary>
        /// Synchronizes device names with their corresponding names from the device table.
        /// </summary>
        public async Task<IEnumerable<ParticipantData>> SynchronizeDeviceNames(CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[Participant_SyncDeviceNames]";
                    var result = new List<ParticipantData>();

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = this.GetOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ReadFromReader(reader, mapping));
                        }

                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Searches participants with optional filtering and pagination.
        /// </summary>
        public async Task<(IEnumerable<ParticipantData> items, int totalCount)> SearchParticipants(
            string searchString,
            ParticipantType? participantType,
            int? take,
            int? skip,
            CancellationToken cancellationToken,
            Guid? excludeUserId = null)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[Participant_Search]";
                    command.Parameters.AddWithValue("@SearchString", searchString);

                    if (participantType.HasValue)
                    {
                        command.Parameters.AddWithValue("@Type", (int)participantType.Value);
                    }

                    if (take.HasValue)
                    {
                        command.Parameters.AddWithValue("@Take", take.Value);
                    }

                    if (skip.HasValue)
                    {
                        command.Parameters.AddWithValue("@Skip", skip.Value);
                    }

                    if (excludeUserId.HasValue)
                    {
                        command.Parameters.AddWithValue("@ExcludeUserId", excludeUserId.Value);
                    }

                    var result = new List<ParticipantData>();

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var deviceMapping = reader.GetOrdinal<DeviceOrdinalColumnMapping>();

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ReadDeviceExtended(reader, deviceMapping));
                        }

                        if (await reader.NextResultAsync(cancellationToken))
                        {
                            var techMapping = reader.GetOrdinal<TechnicianOrdinalColumnMapping>();

                            while (await reader.ReadAsync(cancellationToken))
                            {
                                result.Add(this.ReadTechnicianExtended(reader, techMapping));
                            }
                        }

                        var totalCount = 0;

                        if (await reader.NextResultAsync(cancellationToken))
                        {
                            var countMapping = reader.GetOrdinal("TotalCount");

                            if (await reader.ReadAsync(cancellationToken))
                            {
                                totalCount = reader.GetNextValue<int>(countMapping);
                            }
                        }

                        return (result, totalCount);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the total count of participants matching the search criteria.
        /// </summary>
        public async Task<int> SearchParticipantsCount(
            string searchString,
            ParticipantType? participantType,
            CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[Participant_SearchCount]";
                    command.Parameters.AddWithValue("@SearchString", searchString);

                    if (participantType.HasValue)
                    {
                        command.Parameters.AddWithValue("@Type", (int)participantType.Value);
                    }

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        await reader.ReadAsync(cancellationToken);
                        return reader.GetInt32(0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or creates the anonymized user.
        /// </summary>
        /// <returns>The anonymized user participant data, or null if it doesn't exist.</returns>
        public async Task<ParticipantData> GetOrCreateAnonymizedParticipant(CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[Participant_GetOrCreateAnonymizedUser]";

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = this.GetOrdinalColumnMapping(reader);
                        return await reader.ReadAsync(cancellationToken) ? this.ReadFromReader(reader, mapping) : null;
                    }
                }
            }
        }

        public async Task<IEnumerable<ParticipantData>> GetAllAsync(CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Participant_GetAll]";
                    var result = new List<ParticipantData>();

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = this.GetOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ReadFromReader(reader, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        public async Task<ParticipantData> GetAsync(Guid id, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Participant_Get]";
                    command.Parameters.Add(new SqlParameter("@id", this.ToDbNullIfInvalid(id)));

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = this.GetOrdinalColumnMapping(reader);

                        if (await reader.ReadAsync(cancellationToken))
                        {
                            return this.ReadFromReader(reader, mapping);
                        }
                    }
                }
            }

            return null;
        }

        public async Task<IEnumerable<ParticipantData>> GetByExternalIdAsync(string externalId, CancellationToken cancellationToken)
        {
            using (var connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "[dbo].[GEN_Participant_GetByIndex_ExternalId]";
                    command.Parameters.Add(new SqlParameter("@externalId", this.ToDbNullIfInvalid(externalId)));
                    var result = new List<ParticipantData>();

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        var mapping = this.GetOrdinalColumnMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(this.ReadFromReader(reader, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        private ParticipantData ReadFromReader(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            var participant = new ParticipantData();
            participant.Id = (Guid)reader.GetValue(mapping.Id);

            var value = reader.GetValue(mapping.Type);
            if (value != DBNull.Value)
            {
                participant.Type = (int?)value;
            }

            participant.ExternalId = (string)reader.GetValue(mapping.ExternalId);

            value = reader.GetValue(mapping.DisplayName);
            if (value != DBNull.Value)
            {
                participant.DisplayName = (string)value;
            }

            return participant;
        }

        private object ToDbNullIfInvalid(object value)
        {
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

        private OrdinalColumnMapping GetOrdinalColumnMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                Id = reader.GetOrdinal("Id"),
                Type = reader.GetOrdinal("Type"),
                ExternalId = reader.GetOrdinal("ExternalId"),
                DisplayName = reader.GetOrdinal("DisplayName")
            };
        }

        internal class TechnicianOrdinalColumnMapping : OrdinalColumnMapping
        {
            public int FirstName;
            public int LastName;
            public int Email;            
        }
        internal class DeviceOrdinalColumnMapping : OrdinalColumnMapping
        {
            public int FamilyId;
            public int OsVersion;
            public int McConnectionId;
            public int IsAgentOnline;
            public int GroupPath;
        }

        internal class OrdinalColumnMapping
        {
            public int Id;
            public int Type;
            public int ExternalId;
            public int DisplayName;            
        }
    }    
}
