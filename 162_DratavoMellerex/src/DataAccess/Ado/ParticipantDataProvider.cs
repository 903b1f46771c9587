namespace Dratavo.Mellerex.DataAccess.Ado;

using Microsoft.Data.SqlClient;
using Dratavo.Mellerex.ParticipantService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Utils.Sql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
public sealed class ParticipantDataProvider : IParticipantDataProvider
{
	private readonly string connectionString;
	public ParticipantDataProvider(string connectionString)
	{
		if (connectionString == null)
		{
			throw new System.ArgumentNullException(nameof(connectionString));
		}

		this.connectionString = connectionString;
	}

	public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParticipantData>> GetAllAsync(System.Threading.CancellationToken cancellationToken)
	{
		using (var connection = new Microsoft.Data.SqlClient.SqlConnection(this.connectionString))
		{
			await connection.OpenAsync(cancellationToken);
			using (var command = connection.CreateCommand())
			{
				command.CommandType = System.Data.CommandType.StoredProcedure;
				command.CommandText = "[dbo].[GEN_Participant_GetAll]";

				var result = new System.Collections.Generic.List<ParticipantData>();
				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					OrdinalColumnMapping mapping = ParticipantDataProvider.CreateMapping(reader);
					while (await reader.ReadAsync(cancellationToken))
					{
						result.Add(this.CreateEntity(reader, mapping));
					}
				}

				return result;
			}
		}
	}

	public async System.Threading.Tasks.Task<ParticipantData> GetAsync(System.Guid id, System.Threading.CancellationToken cancellationToken)
	{
		using (var connection = new Microsoft.Data.SqlClient.SqlConnection(this.connectionString))
		{
			await connection.OpenAsync(cancellationToken);
			using (var command = connection.CreateCommand())
			{
				command.CommandType = System.Data.CommandType.StoredProcedure;
				command.CommandText = "[dbo].[GEN_Participant_Get]";
				command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter(parameterName: "@id", value: ParticipantDataProvider.PreProcessParameter(id)));
				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					OrdinalColumnMapping mapping = ParticipantDataProvider.CreateMapping(reader);
					if (await reader.ReadAsync(cancellationToken))
					{
						return this.CreateEntity(reader, mapping);
					}
					else
					{
						return null;
					}
				}
			}
		}
	}

	public async System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParticipantData>> GetByExternalIdAsync(string? externalId, System.Threading.CancellationToken cancellationToken)
	{
		using (var connection = new Microsoft.Data.SqlClient.SqlConnection(this.connectionString))
		{
			await connection.OpenAsync(cancellationToken);
			using (var command = connection.CreateCommand())
			{
				command.CommandType = System.Data.CommandType.StoredProcedure;
				command.CommandText = "[dbo].[GEN_Participant_GetByIndex_ExternalId]";
				command.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter(parameterName: "@externalId", value: ParticipantDataProvider.PreProcessParameter(externalId)));
				var result = new System.Collections.Generic.List<ParticipantData>();
				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					OrdinalColumnMapping mapping = ParticipantDataProvider.CreateMapping(reader);
					while (await reader.ReadAsync(cancellationToken))
					{
						result.Add(this.CreateEntity(reader, mapping));
					}
				}

				return result;
			}
		}
	}

	internal class OrdinalColumnMapping
	{
		public int Id;
		public int Type;
		public int ExternalId;
		public int DisplayName;
	}

	private ParticipantData CreateEntity(Microsoft.Data.SqlClient.SqlDataReader reader, OrdinalColumnMapping mapping)
	{
		ParticipantData result = new ParticipantData();
		result.Id = (System.Guid)reader.GetValue(mapping.Id);
		object value = reader.GetValue(mapping.Type);
		if (value != System.DBNull.Value)
		{
			result.Type = (int?)value;
		}

		result.ExternalId = (string)reader.GetValue(mapping.ExternalId);
		value = reader.GetValue(mapping.DisplayName);
		if (value != System.DBNull.Value)
		{
			result.DisplayName = (string?)value;
		}

		return result;
	}

	private static object PreProcessParameter(object value)
	{
		if (value is System.DateTime && (System.DateTime)value == System.DateTime.MinValue)
			return System.DBNull.Value;
		if (value == null)
			return System.DBNull.Value;
		if (value == System.DBNull.Value)
			return null;
		return value;
	}

	private static OrdinalColumnMapping CreateMapping(Microsoft.Data.SqlClient.SqlDataReader reader)
	{
		return new OrdinalColumnMapping()
		{
			Id = reader.GetOrdinal("Id"),
			Type = reader.GetOrdinal("Type"),
			ExternalId = reader.GetOrdinal("ExternalId"),
			DisplayName = reader.GetOrdinal("DisplayName")
		};
	}

	public const int ExternalIdMaxLength = 100;

	public const int DisplayNameMaxLength = 250;

	public async Task<ParticipantData?> GetOrCreateParticipantByExternalIdAsync(string externalId, string displayName, int participantType, CancellationToken cancellationToken)
	{
		using (var connection = new SqlConnection(connectionString))
		{
			await connection.OpenAsync(cancellationToken);

			using (var command = connection.CreateCommand())
			{
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "dbo.Participant_GetOrCreate";
				command.Parameters.Add(new SqlParameter("@ExternalId", PreProcessParameter(externalId)));
				command.Parameters.Add(new SqlParameter("@Type", PreProcessParameter(participantType)));
				if (displayName is not null)
					command.Parameters.Add(new SqlParameter("@DisplayName", PreProcessParameter(displayName)));

				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					if (await reader.ReadAsync(cancellationToken))
					{
						var mapping = CreateMapping(reader);
						return CreateEntity(reader, mapping);
					}
					else return null;
				}
			}
		}
	}

	public async Task UpdateParticipantName(Guid id, string? displayName, CancellationToken cancellationToken)
	{
		using (var connection = new SqlConnection(connectionString))
		{
			await connection.OpenAsync(cancellationToken);

			using (var command = connection.CreateCommand())
			{
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "dbo.Participant_UpdateName";
				command.Parameters.Add(new SqlParameter("@Id", PreProcessParameter(id)));
				command.Parameters.Add(new SqlParameter("DisplayName", PreProcessParameter(displayName)));

				await command.ExecuteNonQueryAsync(cancellationToken);
			}
		}
	}

	public async Task<IEnumerable<ParticipantData>> SearchParticipantByDisplayName(string displayName, CancellationToken cancellationToken)
	{
		using (var connection = new SqlConnection(connectionString))
		{
			await connection.OpenAsync(cancellationToken);

			using (var command = connection.CreateCommand())
			{
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "dbo.Participant_SearchByDisplayName";
				command.Parameters.Add(new SqlParameter("@DisplayName", PreProcessParameter(displayName)));

				var result = new List<ParticipantData>();
				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					OrdinalColumnMapping mapping = ParticipantDataProvider.CreateMapping(reader);
					while (await reader.ReadAsync(cancellationToken))
						result.Add(this.CreateEntity(reader, mapping));
				}
				return result;
			}
		}
	}

	public async Task<IEnumerable<ParticipantData>> GetParticipantByType(int participantType, CancellationToken cancellationToken)
	{
		using (var connection = new SqlConnection(connectionString))
		{
			await connection.OpenAsync(cancellationToken);

			using (var command = connection.CreateCommand())
			{
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "dbo.Participant_GetByType";
				command.Parameters.Add(new SqlParameter("@Type", PreProcessParameter(participantType)));

				var result = new List<ParticipantData>();
				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					OrdinalColumnMapping mapping = ParticipantDataProvider.CreateMapping(reader);
					while (await reader.ReadAsync(cancellationToken))
						result.Add(this.CreateEntity(reader, mapping));
				}
				return result;
			}
		}
	}


	public async Task<IEnumerable<ParticipantData>> GetByExternalIdAsync(IEnumerable<string> externalIds, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(externalIds);
		var dataTable = SqlProviderUtils.CreateIdsTable(externalIds, nameof(ParticipantData.ExternalId));

		using (var connection = new SqlConnection(connectionString))
		{
			await connection.OpenAsync(cancellationToken);

			using (var command = connection.CreateCommand())
			{
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "[dbo].[Participant_GetByExternalIds]";
				command.Parameters.Add(new SqlParameter("@Filter", dataTable) { SqlDbType = SqlDbType.Structured });

				var result = new List<ParticipantData>();
				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					OrdinalColumnMapping mapping = ParticipantDataProvider.CreateMapping(reader);
					while (await reader.ReadAsync(cancellationToken))
						result.Add(this.CreateEntity(reader, mapping));
				}
				return result;
			}
		}
	}


	public async Task<IEnumerable<ParticipantData>> GetAllExtendedAsync()
	{
		CancellationToken cancellationToken = CancellationToken.None;
		using var connection = new SqlConnection(connectionString);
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
					result.Add(CreateDeviceEntity(reader, deviceMapping));
				}

				if (await reader.NextResultAsync(cancellationToken))
				{
					var techMapping = reader.GetOrdinal<TechnicianOrdinalColumnMapping>();
					while (await reader.ReadAsync(cancellationToken))
					{
						result.Add(CreateTechnicianEntity(reader, techMapping));
					}
				}

				return result;
			}
		}
	}

	public async Task<IEnumerable<ParticipantData>> GetByIdsExtendedAsync(IEnumerable<Guid> ids)
	{
		CancellationToken cancellationToken = CancellationToken.None;
		using var connection = new SqlConnection(connectionString);
		await connection.OpenAsync(cancellationToken);

		var idsTable = SqlProviderUtils.CreateIdsTable(ids, "Id");

		using (var command = connection.CreateCommand())
		{
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "dbo.Participant_GetByIdsExtended";
			command.Parameters.Add(new SqlParameter("@Filter", idsTable) { SqlDbType = SqlDbType.Structured });

			var result = new List<ParticipantData>();
			using (var reader = await command.ExecuteReaderAsync(cancellationToken))
			{
				var deviceMapping = reader.GetOrdinal<DeviceOrdinalColumnMapping>();
				while (await reader.ReadAsync(cancellationToken))
					result.Add(CreateDeviceEntity(reader, deviceMapping));

				if (await reader.NextResultAsync())
				{
					var techMapping = reader.GetOrdinal<TechnicianOrdinalColumnMapping>();
					while (await reader.ReadAsync(cancellationToken))
						result.Add(CreateTechnicianEntity(reader, techMapping));
				}

				return result;
			}
		}
	}

	private DeviceParticipantData CreateDeviceEntity(SqlDataReader reader, DeviceOrdinalColumnMapping ordinalMap)
	{
		var entity = this.CreateEntity(reader, ordinalMap);
		var participant = new DeviceParticipantData
		{
			Id = entity.Id,
			DisplayName = entity.DisplayName,
			ExternalId = entity.ExternalId,
			Type = entity.Type,
			OsVersion = reader.GetNextValue<string>(ordinalMap.OsVersion),
			McConnectionId = reader.GetNextValue<int?>(ordinalMap.McConnectionId),
			FamilyId = reader.GetNextValue<int?>(ordinalMap.FamilyId),
			IsAgentOnline = reader.GetNextValue<bool>(ordinalMap.IsAgentOnline),
			GroupPath = reader.GetNextValue<string?>(ordinalMap.GroupPath),
		};

		return participant;
	}

	private TechnicianParticipantData CreateTechnicianEntity(SqlDataReader reader, TechnicianOrdinalColumnMapping ordinalMap)
	{
		var entity = this.CreateEntity(reader, ordinalMap);
		var participant = new TechnicianParticipantData
		{
			Id = entity.Id,
			DisplayName = entity.DisplayName,
			ExternalId = entity.ExternalId,
			Type = entity.Type,
			FirstName = reader.GetNextValue<string>(ordinalMap.FirstName),
			LastName = reader.GetNextValue<string>(ordinalMap.LastName),
			Email = reader.GetNextValue<string>(ordinalMap.Email)
		};

		return participant;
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

	public async Task<int> AnonymizeAsync(IEnumerable<Guid> entities, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(entities);
		var dataTable = SqlProviderUtils.CreateIdsTable(entities, "Id");
		using (var connection = new SqlConnection(connectionString))
		{
			await connection.OpenAsync(cancellationToken);
			using var command = connection.CreateCommand();
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "[dbo].[Participant_Anonymize]";
			command.Parameters.Add(new SqlParameter("@ParticipantIds", dataTable) { SqlDbType = SqlDbType.Structured });

			return await command.ExecuteNonQueryAsync(cancellationToken);
		}
	}

	public async Task<IEnumerable<ParticipantData>> SynchronizeDeviceNames(CancellationToken cancellationToken)
	{
		using (var connection = new SqlConnection(connectionString))
		{
			await connection.OpenAsync(cancellationToken);

			using (var command = connection.CreateCommand())
			{
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "[dbo].[Participant_SyncDeviceNames]";

				var result = new List<ParticipantData>();
				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					OrdinalColumnMapping mapping = ParticipantDataProvider.CreateMapping(reader);
					while (await reader.ReadAsync(cancellationToken))
						result.Add(this.CreateEntity(reader, mapping));
				}
				return result;
			}
		}
	}

	public async Task<(IEnumerable<ParticipantData> entities, int totalCount)> SearchParticipants(
		string searchString,
		ParticipantType? participantType,
		int? take, int? skip,
		CancellationToken cancellationToken, Guid? excludeUserId = default)
	{
		using (var connection = new SqlConnection(connectionString))
		{
			await connection.OpenAsync(cancellationToken);

			using (var command = connection.CreateCommand())
			{
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "[dbo].[Participant_Search]";

				command.Parameters.AddWithValue("@SearchString", searchString);

				if (participantType.HasValue)
					command.Parameters.AddWithValue("@Type", (int)participantType.Value);

				if (take.HasValue)
					command.Parameters.AddWithValue("@Take", take.Value);

				if (skip.HasValue)
					command.Parameters.AddWithValue("@Skip", skip.Value);

				if (excludeUserId.HasValue)
					command.Parameters.AddWithValue("@ExcludeUserId", excludeUserId.Value);

				var result = new List<ParticipantData>();
				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					var deviceMapping = reader.GetOrdinal<DeviceOrdinalColumnMapping>();
					while (await reader.ReadAsync(cancellationToken))
						result.Add(CreateDeviceEntity(reader, deviceMapping));

					if (await reader.NextResultAsync(cancellationToken))
					{
						var techMapping = reader.GetOrdinal<TechnicianOrdinalColumnMapping>();
						while (await reader.ReadAsync(cancellationToken))
							result.Add(CreateTechnicianEntity(reader, techMapping));
					}

					var totalCount = 0;
					if (await reader.NextResultAsync(cancellationToken))
					{
						int countMapping = reader.GetOrdinal("TotalCount");
						if (await reader.ReadAsync(cancellationToken))
							totalCount = reader.GetNextValue<int>(countMapping);
					}
					return (result, totalCount);
				}
			}
		}
	}

	public async Task<int> SearchParticipantsCount(string searchString, ParticipantType? participantType, CancellationToken cancellationToken)
	{
		using (var connection = new SqlConnection(connectionString))
		{
			await connection.OpenAsync(cancellationToken);

			using (var command = connection.CreateCommand())
			{
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "[dbo].[Participant_SearchCount]";

				command.Parameters.AddWithValue("@SearchString", searchString);

				if (participantType.HasValue)
					command.Parameters.AddWithValue("@Type", (int)participantType.Value);

				using (var reader = await command.ExecuteReaderAsync(cancellationToken))
				{
					await reader.ReadAsync(cancellationToken);
					return reader.GetInt32(i: 0);
				}
			}
		}
	}
}
