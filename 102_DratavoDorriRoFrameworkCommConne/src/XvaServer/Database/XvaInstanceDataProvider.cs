using Microsoft.Data.SqlClient;
using System.CodeDom.Compiler;
using System.Data;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;

[GeneratedCode("NG Code Generator", "1.0")]
public sealed class XvaInstanceDataProvider : IXvaInstanceDataProvider
{
	private readonly string _connectionString;

	public XvaInstanceDataProvider(string connectionString)
	{
		if (connectionString == null)
		{
			throw new ArgumentNullException("connectionString");
		}
		_connectionString = connectionString;
	}

	public void Update(XvaInstanceData value, XvaInstanceDataColumns ignoreColumns)
	{
		if (value == null)
		{
			throw new ArgumentNullException("value");
		}
		using SqlConnection sqlConnection = new SqlConnection(_connectionString);
		sqlConnection.Open();
		using SqlCommand sqlCommand = sqlConnection.CreateCommand();
		sqlCommand.CommandType = CommandType.StoredProcedure;
		sqlCommand.CommandText = "xcs_Update";
		sqlCommand.Parameters.Add(new SqlParameter("@Id", ToDbValue(value.Id))
		{
			SqlDbType = SqlDbType.Int
		});
		sqlCommand.Parameters.Add(new SqlParameter("@ComponentId", ToDbValue(value.ComponentId))
		{
			SqlDbType = SqlDbType.UniqueIdentifier
		});
		sqlCommand.Parameters.Add(new SqlParameter("@ComponentIdHasValue", ((ignoreColumns & XvaInstanceDataColumns.ComponentId) != XvaInstanceDataColumns.ComponentId) ? 1 : 0));
		sqlCommand.Parameters.Add(new SqlParameter("@HostName", ToDbValue(value.HostName))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		sqlCommand.Parameters.Add(new SqlParameter("@HostNameHasValue", ((ignoreColumns & XvaInstanceDataColumns.HostName) != XvaInstanceDataColumns.HostName) ? 1 : 0));
		sqlCommand.Parameters.Add(new SqlParameter("@IsRunning", ToDbValue(value.IsRunning))
		{
			SqlDbType = SqlDbType.Bit
		});
		sqlCommand.Parameters.Add(new SqlParameter("@IsRunningHasValue", ((ignoreColumns & XvaInstanceDataColumns.IsRunning) != XvaInstanceDataColumns.IsRunning) ? 1 : 0));
		sqlCommand.Parameters.Add(new SqlParameter("@AppVersion", ToDbValue(value.AppVersion))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		sqlCommand.Parameters.Add(new SqlParameter("@AppVersionHasValue", ((ignoreColumns & XvaInstanceDataColumns.AppVersion) != XvaInstanceDataColumns.AppVersion) ? 1 : 0));
		sqlCommand.Parameters.Add(new SqlParameter("@Fqdn", ToDbValue(value.Fqdn))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		sqlCommand.Parameters.Add(new SqlParameter("@FqdnHasValue", ((ignoreColumns & XvaInstanceDataColumns.Fqdn) != XvaInstanceDataColumns.Fqdn) ? 1 : 0));
		sqlCommand.ExecuteNonQuery();
	}

	public async Task<int> UpdateAsync(XvaInstanceData value, XvaInstanceDataColumns ignoreColumns, CancellationToken cancellationToken)
	{
		int rowsAffected = 1;
		if (value == null)
		{
			throw new ArgumentNullException("value");
		}
		using SqlConnection connection = new SqlConnection(_connectionString);
		await connection.OpenAsync(cancellationToken);
		using SqlCommand command = connection.CreateCommand();
		command.CommandType = CommandType.StoredProcedure;
		command.CommandText = "xcs_Update";
		command.Parameters.Add(new SqlParameter("@Id", ToDbValue(value.Id))
		{
			SqlDbType = SqlDbType.Int
		});
		command.Parameters.Add(new SqlParameter("@ComponentId", ToDbValue(value.ComponentId))
		{
			SqlDbType = SqlDbType.UniqueIdentifier
		});
		command.Parameters.Add(new SqlParameter("@ComponentIdHasValue", ((ignoreColumns & XvaInstanceDataColumns.ComponentId) != XvaInstanceDataColumns.ComponentId) ? 1 : 0));
		command.Parameters.Add(new SqlParameter("@HostName", ToDbValue(value.HostName))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		command.Parameters.Add(new SqlParameter("@HostNameHasValue", ((ignoreColumns & XvaInstanceDataColumns.HostName) != XvaInstanceDataColumns.HostName) ? 1 : 0));
		command.Parameters.Add(new SqlParameter("@IsRunning", ToDbValue(value.IsRunning))
		{
			SqlDbType = SqlDbType.Bit
		});
		command.Parameters.Add(new SqlParameter("@IsRunningHasValue", ((ignoreColumns & XvaInstanceDataColumns.IsRunning) != XvaInstanceDataColumns.IsRunning) ? 1 : 0));
		command.Parameters.Add(new SqlParameter("@AppVersion", ToDbValue(value.AppVersion))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		command.Parameters.Add(new SqlParameter("@AppVersionHasValue", ((ignoreColumns & XvaInstanceDataColumns.AppVersion) != XvaInstanceDataColumns.AppVersion) ? 1 : 0));
		command.Parameters.Add(new SqlParameter("@Fqdn", ToDbValue(value.Fqdn))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		command.Parameters.Add(new SqlParameter("@FqdnHasValue", ((ignoreColumns & XvaInstanceDataColumns.Fqdn) != XvaInstanceDataColumns.Fqdn) ? 1 : 0));
		rowsAffected = await command.ExecuteNonQueryAsync(cancellationToken);
		return rowsAffected;
	}

	public void Insert(XvaInstanceData value)
	{
		if (value == null)
		{
			throw new ArgumentNullException("value");
		}
		using SqlConnection sqlConnection = new SqlConnection(_connectionString);
		sqlConnection.Open();
		using SqlCommand sqlCommand = sqlConnection.CreateCommand();
		sqlCommand.CommandType = CommandType.StoredProcedure;
		sqlCommand.CommandText = "[dbo].xcs_Insert";
		sqlCommand.Parameters.Add(new SqlParameter("@ComponentId", ToDbValue(value.ComponentId))
		{
			SqlDbType = SqlDbType.UniqueIdentifier
		});
		sqlCommand.Parameters.Add(new SqlParameter("@HostName", ToDbValue(value.HostName))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		sqlCommand.Parameters.Add(new SqlParameter("@IsRunning", ToDbValue(value.IsRunning))
		{
			SqlDbType = SqlDbType.Bit
		});
		sqlCommand.Parameters.Add(new SqlParameter("@AppVersion", ToDbValue(value.AppVersion))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		sqlCommand.Parameters.Add(new SqlParameter("@Fqdn", ToDbValue(value.Fqdn))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		SqlCommand sqlCommand2 = sqlCommand;
		SqlParameter sqlParameter = new SqlParameter("@Id", SqlDbType.Int)
		{
			Size = int.MaxValue,
			Direction = ParameterDirection.Output
		};
		sqlCommand2.Parameters.Add(sqlParameter);
		sqlCommand.ExecuteNonQuery();
		value.Id = (int)ToDbValue(sqlParameter.Value);
	}

	public async Task<int> InsertAsync(XvaInstanceData value, CancellationToken cancellationToken)
	{
		if (value == null)
		{
			throw new ArgumentNullException("value");
		}
		int rowsAffected = 1;
		using SqlConnection connection = new SqlConnection(_connectionString);
		await connection.OpenAsync(cancellationToken);
		using SqlCommand command = connection.CreateCommand();
		command.CommandType = CommandType.StoredProcedure;
		command.CommandText = "[dbo].xcs_Insert";
		command.Parameters.Add(new SqlParameter("@ComponentId", ToDbValue(value.ComponentId))
		{
			SqlDbType = SqlDbType.UniqueIdentifier
		});
		command.Parameters.Add(new SqlParameter("@HostName", ToDbValue(value.HostName))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		command.Parameters.Add(new SqlParameter("@IsRunning", ToDbValue(value.IsRunning))
		{
			SqlDbType = SqlDbType.Bit
		});
		command.Parameters.Add(new SqlParameter("@AppVersion", ToDbValue(value.AppVersion))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		command.Parameters.Add(new SqlParameter("@Fqdn", ToDbValue(value.Fqdn))
		{
			SqlDbType = SqlDbType.NVarChar
		});
		SqlParameter sqlParameter = new SqlParameter("@Id", SqlDbType.Int)
		{
			Size = int.MaxValue,
			Direction = ParameterDirection.Output
		};
		command.Parameters.Add(sqlParameter);
		rowsAffected = await command.ExecuteNonQueryAsync(cancellationToken);
		value.Id = (int)ToDbValue(sqlParameter.Value);
		return rowsAffected;
	}

	public void Delete(int? id)
	{
		using SqlConnection sqlConnection = new SqlConnection(_connectionString);
		sqlConnection.Open();
		using SqlCommand sqlCommand = sqlConnection.CreateCommand();
		sqlCommand.CommandType = CommandType.StoredProcedure;
		sqlCommand.CommandText = "[dbo].xcs_Delete";
		sqlCommand.Parameters.Add(new SqlParameter("@id", ToDbValue(id)));
		sqlCommand.ExecuteNonQuery();
	}

	public async Task<int> DeleteAsync(int? id, CancellationToken cancellationToken)
	{
		int rowsAffected = 1;
		using SqlConnection connection = new SqlConnection(_connectionString);
		await connection.OpenAsync(cancellationToken);
		using SqlCommand command = connection.CreateCommand();
		command.CommandType = CommandType.StoredProcedure;
		command.CommandText = "[dbo].xcs_Delete";
		command.Parameters.Add(new SqlParameter("@id", ToDbValue(id)));
		rowsAffected = await command.ExecuteNonQueryAsync(cancellationToken);
		return rowsAffected;
	}

	public ICollection<XvaInstanceData> GetAll()
	{
		using SqlConnection sqlConnection = new SqlConnection(_connectionString);
		sqlConnection.Open();
		using SqlCommand sqlCommand = sqlConnection.CreateCommand();
		sqlCommand.CommandType = CommandType.StoredProcedure;
		sqlCommand.CommandText = "[dbo].xcs_GetAll";
		List<XvaInstanceData> list = new List<XvaInstanceData>();
		using (SqlDataReader reader = sqlCommand.ExecuteReader())
		{
			XvaInstanceDataProvider.OrdinalColumnMapping mapping = GetColumnMapping(reader);
			while (reader.Read())
			{
				list.Add(GetValueFromReader(reader, mapping));
			}
		}
		return list;
	}

	public async Task<IEnumerable<XvaInstanceData>> GetAllAsync(CancellationToken cancellationToken)
	{
		using SqlConnection connection = new SqlConnection(_connectionString);
		await connection.OpenAsync(cancellationToken);
		using SqlCommand command = connection.CreateCommand();
		command.CommandType = CommandType.StoredProcedure;
		command.CommandText = "[dbo].xcs_GetAll";
		List<XvaInstanceData> result = new List<XvaInstanceData>();
		using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
		{
			XvaInstanceDataProvider.OrdinalColumnMapping mapping = GetColumnMapping(reader);
			while (await reader.ReadAsync(cancellationToken))
			{
				result.Add(GetValueFromReader(reader, mapping));
			}
		}
		return result;
	}

	public XvaInstanceData? Get(int? id)
	{
		using SqlConnection sqlConnection = new SqlConnection(_connectionString);
		sqlConnection.Open();
		using SqlCommand sqlCommand = sqlConnection.CreateCommand();
		sqlCommand.CommandType = CommandType.StoredProcedure;
		sqlCommand.CommandText = "[dbo].xcs_Get";
		sqlCommand.Parameters.Add(new SqlParameter("@id", ToDbValue(id)));
		using (SqlDataReader reader = sqlCommand.ExecuteReader())
		{
			XvaInstanceDataProvider.OrdinalColumnMapping mapping = GetColumnMapping(reader);
			if (reader.Read())
			{
				return GetValueFromReader(reader, mapping);
			}
		}
		return null;
	}

	public async Task<XvaInstanceData?> GetAsync(int? id, CancellationToken cancellationToken)
	{
		using SqlConnection connection = new SqlConnection(_connectionString);
		await connection.OpenAsync(cancellationToken);
		using SqlCommand command = connection.CreateCommand();
		command.CommandType = CommandType.StoredProcedure;
		command.CommandText = "[dbo].xcs_Get";
		command.Parameters.Add(new SqlParameter("@id", ToDbValue(id)));
		using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
		{
			XvaInstanceDataProvider.OrdinalColumnMapping mapping = GetColumnMapping(reader);
			if (await reader.ReadAsync(cancellationToken))
			{
				return GetValueFromReader(reader, mapping);
			}
		}
		return null;
	}

	private XvaInstanceData GetValueFromReader(SqlDataReader reader, XvaInstanceDataProvider.OrdinalColumnMapping mapping)
	{
		XvaInstanceData result = new XvaInstanceData();
		result.Id = (int)reader.GetValue(mapping.Id);
		result.ComponentId = (Guid)reader.GetValue(mapping.ComponentId);
		result.HostName = (string)reader.GetValue(mapping.HostName);
		result.IsRunning = (bool)reader.GetValue(mapping.IsRunning);
		object value = reader.GetValue(mapping.AppVersion);
		if (value != DBNull.Value)
		{
			result.AppVersion = (string)value;
		}
		value = reader.GetValue(mapping.Fqdn);
		if (value != DBNull.Value)
		{
			result.Fqdn = (string)value;
		}
		return result;
	}

	private static object ToDbValue(object value)
	{
		if (value is DateTime && (DateTime)value == DateTime.MinValue)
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

	private static XvaInstanceDataProvider.OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
	{
		return new XvaInstanceDataProvider.OrdinalColumnMapping
		{
			Id = reader.GetOrdinal("Id"),
			ComponentId = reader.GetOrdinal("ComponentId"),
			HostName = reader.GetOrdinal("HostName"),
			IsRunning = reader.GetOrdinal("IsRunning"),
			AppVersion = reader.GetOrdinal("AppVersion"),
			Fqdn = reader.GetOrdinal("Fqdn")
		};
	}

	public XvaInstanceData? GetByComponentId(string componentId)
	{
		using SqlConnection sqlConnection = new SqlConnection(_connectionString);
		sqlConnection.Open();
		using SqlCommand sqlCommand = sqlConnection.CreateCommand();
		sqlCommand.CommandType = CommandType.StoredProcedure;
		sqlCommand.CommandText = "[dbo].xcs_GetByComponentId";
		sqlCommand.Parameters.Add(new SqlParameter("@ComponentId", ToDbValue(componentId)));
		using SqlDataReader reader = sqlCommand.ExecuteReader();
		XvaInstanceDataProvider.OrdinalColumnMapping mapping = GetColumnMapping(reader);
		if (reader.Read())
		{
			return GetValueFromReader(reader, mapping);
		}
		return null;
	}

	public async Task<XvaInstanceData?> GetByComponentIdAsync(Guid componentId, CancellationToken cancellationToken)
	{
		await using SqlConnection connection = new SqlConnection(_connectionString);
		await connection.OpenAsync(cancellationToken);
		await using SqlCommand command = connection.CreateCommand();
		command.CommandType = CommandType.StoredProcedure;
		command.CommandText = "[dbo].xcs_GetByComponentId";
		command.Parameters.Add(new SqlParameter("@ComponentId", ToDbValue(componentId)));
		await using SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
		XvaInstanceDataProvider.OrdinalColumnMapping mapping = GetColumnMapping(reader);
		if (await reader.ReadAsync(cancellationToken))
		{
			return GetValueFromReader(reader, mapping);
		}
		return null;
	}

	public void ClearRunningStatus()
	{
		using SqlConnection sqlConnection = new SqlConnection(_connectionString);
		sqlConnection.Open();
		using SqlCommand sqlCommand = sqlConnection.CreateCommand();
		sqlCommand.CommandType = CommandType.StoredProcedure;
		sqlCommand.CommandText = "[dbo].xcs_ClearRunningStatus";
		sqlCommand.ExecuteNonQuery();
	}

	public async Task ClearRunningStatusAsync(CancellationToken cancellationToken)
	{
		await using SqlConnection connection = new SqlConnection(_connectionString);
		await connection.OpenAsync(cancellationToken);
		await using SqlCommand command = connection.CreateCommand();
		command.CommandType = CommandType.StoredProcedure;
		command.CommandText = "[dbo].xcs_ClearRunningStatus";
		await command.ExecuteNonQueryAsync(cancellationToken);
	}

	internal class OrdinalColumnMapping
	{
		public int Id;

		public int ComponentId;

		public int HostName;

		public int IsRunning;

		public int AppVersion;

		public int Fqdn;
	}
}
