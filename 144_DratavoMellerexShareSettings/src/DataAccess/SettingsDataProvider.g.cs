using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;


namespace Dratavo.Mellerex.Share.Settings.DataAccess
{
	/// <summary>
	/// Provides a strong-typed data access object (DAO) as an abstraction of SqlClient for table(s). 
	/// </summary>
	[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
	public sealed class SettingsDataProvider : IAdoSettingsDataProvider
	{
		private readonly string _connectionString;


		/// <exception cref="System.ArgumentNullException"> is thrown when one or more arguments are null.</exception>
		public SettingsDataProvider(string connectionString)
		{
			if (connectionString == null)
			{
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
				throw new ArgumentNullException(nameof(connectionString));
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
			}

			_connectionString = connectionString;
		}


		/// <exception cref="System.ArgumentNullException"> is thrown when one or more arguments are null.</exception>
		public async Task<int> UpdateAsync(SettingsData value, SettingsDataColumns ignoreColumns, CancellationToken cancellationToken)
		{
			Int32 result = 1;
			if (value == null)
			{
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
				throw new ArgumentNullException(nameof(value));
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
			}

			using SqlConnection connection = new SqlConnection(_connectionString);
			await connection.OpenAsync(cancellationToken);

			using SqlCommand command = connection.CreateCommand();
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "dbo.GEN_Settings_Update";

			command.Parameters.Add(new SqlParameter("@" + "Name", ((object)value.Name) ?? System.DBNull.Value));
			command.Parameters.Add(new SqlParameter("@" + "Value", ((object)value.Value) ?? System.DBNull.Value));
			command.Parameters.Add(new SqlParameter("@" + "ValueHasValue", (((SettingsDataColumns.Value & ignoreColumns) != SettingsDataColumns.Value) ? 1 : 0)));
			result = await command.ExecuteNonQueryAsync(cancellationToken);
			return result;
		}


		/// <summary>
		/// Bulk upserts an entire data-set into an existing table, using a TVP variable.
		/// </summary>
		/// <exception cref="System.ArgumentNullException"> is thrown when one or more arguments are null.</exception>
		public async Task<int> UpsertBulkAsync(IEnumerable<SettingsData> values, CancellationToken cancellationToken)
		{
			#region "Validation"
			if (values == null)
			{
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
				throw new ArgumentNullException(nameof(values));
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
			}
			#endregion
			#region "DataTable"
			DataTable dataTable = new DataTable("SettingsDataTable");
			dataTable.Columns.Add(new DataColumn("Name", typeof(string)) { AllowDBNull = false });
			dataTable.Columns.Add(new DataColumn("Value", typeof(string)) { AllowDBNull = false });

			foreach (SettingsData item in values)
			{
				DataRow dataRow = dataTable.NewRow();
				dataRow["Name"] = ((object)item.Name) ?? System.DBNull.Value;
				dataRow["Value"] = ((object)item.Value) ?? System.DBNull.Value;
				dataTable.Rows.Add(dataRow);
			}
			#endregion

			using SqlConnection connection = new SqlConnection(_connectionString);
			await connection.OpenAsync(cancellationToken);

			using SqlCommand command = connection.CreateCommand();
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "dbo.Settings_Upsert_Bulk";

			SqlParameter sqlParameter = new SqlParameter("@" + "SettingsData", dataTable) { SqlDbType = SqlDbType.Structured };
			command.Parameters.Add(sqlParameter);
			return await command.ExecuteNonQueryAsync(cancellationToken);
		}


		/// <exception cref="System.ArgumentNullException"> is thrown when one or more arguments are null.</exception>
		public async Task<int> InsertAsync(SettingsData value, CancellationToken cancellationToken)
		{
			if (value == null)
			{
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
				throw new ArgumentNullException(nameof(value));
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
			}

			Int32 result = 1;
			using SqlConnection connection = new SqlConnection(_connectionString);
			await connection.OpenAsync(cancellationToken);

			using SqlCommand command = connection.CreateCommand();
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "dbo.GEN_Settings_Insert";

			command.Parameters.Add(new SqlParameter("@" + "Name", ((object)value.Name) ?? System.DBNull.Value));
			command.Parameters.Add(new SqlParameter("@" + "Value", ((object)value.Value) ?? System.DBNull.Value));
			result = await command.ExecuteNonQueryAsync(cancellationToken);
			return result;
		}


		public async Task<IEnumerable<SettingsData>> GetByNameAsync(string name, CancellationToken cancellationToken)
		{
			using SqlConnection connection = new SqlConnection(_connectionString);
			await connection.OpenAsync(cancellationToken);

			using SqlCommand command = connection.CreateCommand();
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "dbo.GEN_Settings_Get";

			command.Parameters.Add(new SqlParameter("@" + "Name", ((object)name) ?? System.DBNull.Value));

			List<SettingsData> result = new List<SettingsData>();
			using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
			{
				OrdinalColumnMapping map = CreateOrdinalColumnMapping(reader);
				while (await reader.ReadAsync(cancellationToken))
				{
					result.Add(CreateFromRow(reader, map));
				}

			}

			return result;
		}


		/// <exception cref="System.ArgumentNullException"> is thrown when one or more arguments are null.</exception>
		public async Task<IEnumerable<SettingsData>> GetByNamesAsync(IEnumerable<string> names, CancellationToken cancellationToken)
		{
			if (names == null)
			{
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
				throw new ArgumentNullException(nameof(names));
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
			}

			DataTable filter = CreateNamesDataTable(names);
			using SqlConnection connection = new SqlConnection(_connectionString);
			await connection.OpenAsync(cancellationToken);

			using SqlCommand command = connection.CreateCommand();
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "dbo.Settings_GetByNames";

			command.Parameters.Add(new SqlParameter("@" + "Filter", filter) { SqlDbType = SqlDbType.Structured });

			List<SettingsData> result = new List<SettingsData>();
			using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
			{
				OrdinalColumnMapping map = CreateOrdinalColumnMapping(reader);
				while (await reader.ReadAsync(cancellationToken))
				{
					result.Add(CreateFromRow(reader, map));
				}

			}

			return result;
		}



		#region "Helper methods"

		private SettingsData CreateFromRow(SqlDataReader row, OrdinalColumnMapping map)
		{
			SettingsData item = new SettingsData();
			item.Name = (string)row.GetValue(map.Name);
			item.Value = (string)row.GetValue(map.Value);
			return item;
		}

		private DataTable CreateNamesDataTable(IEnumerable<string> list)
		{
			DataTable dataTable = new DataTable();
			dataTable.Columns.Add(new DataColumn("Name", typeof(string)) { AllowDBNull = false });

			foreach (string item in list)
			{
				DataRow dataRow = dataTable.NewRow();

				dataRow["Name"] = ((object)item) ?? System.DBNull.Value;

				dataTable.Rows.Add(dataRow);
			}

			return dataTable;
		}

		/// <remarks>NOTE: Microsoft SQL Server databases set 'DBNull' to columns to signify no value, not null, so 'DBNull' check must also be done.</remarks>
		private static object? ParseDbNull(object? value)
		{
			//Edge-case to handle the C# / SQL mismatch of DateTime min values.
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

		/// <summary>
		/// This is an optimization to use ordinals vs string names when dealing with many rows in a loop.
		/// </summary>
		private static OrdinalColumnMapping CreateOrdinalColumnMapping(SqlDataReader row)
		{
			OrdinalColumnMapping map = new OrdinalColumnMapping
			{
				Name = row.GetOrdinal("Name"),
				Value = row.GetOrdinal("Value")
			};
			return map;
		}


		internal class OrdinalColumnMapping
		{
			public int Name;
			public int Value;
		}

		#endregion

		public async Task<IEnumerable<SettingsData>> SearchByNameAsync(string searchName, CancellationToken cancellationToken)
		{
			using SqlConnection connection = new SqlConnection(_connectionString);
			await connection.OpenAsync(cancellationToken);

			using SqlCommand command = connection.CreateCommand();
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "dbo.Settings_SearchByName";

			command.Parameters.Add(new SqlParameter("@" + "Name", ((object)searchName) ?? System.DBNull.Value));

			List<SettingsData> result = new List<SettingsData>();
			using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
			{
				OrdinalColumnMapping map = CreateOrdinalColumnMapping(reader);
				while (await reader.ReadAsync(cancellationToken))
				{
					result.Add(CreateFromRow(reader, map));
				}

			}

			return result;
		}
	}
}
