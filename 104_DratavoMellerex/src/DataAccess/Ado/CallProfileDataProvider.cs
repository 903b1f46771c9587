/*
 * Data access for call profiles over SQL Server stored procedures. It covers insert, delete,
 * lookup by id, reading all profiles and resolving a room's profile. Updates come in two forms: a
 * single update that can skip chosen columns, and a bulk update through a table-valued parameter.
 * Every method opens and disposes its own connection from the stored connection string. Reads
 * share one column-ordinal mapping and row converter. Writes share ToDbNull, which turns nulls and
 * DateTime.MinValue into DBNull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;

namespace Dratavo.Mellerex.DataAccess.Ado
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute( "DataAccessLayer Generator", "1.0.7984.6156" )]
	public sealed class CallProfileDataProvider : ICallProfileDataProvider
	{
		/// <summary>
		/// Column ordinals resolved once per result set, so each row is read by index.
		/// </summary>
		internal class OrdinalColumnMapping
		{
			public int Id;
			public int Name;
			public int SilentInvite;
			public int InitOnRoomCreation;
			public int CallType;
		}

		/// <summary>
		/// Applied only to the Name column of the bulk update table.
		/// </summary>
		public const int NameMaxLength = 10;

		readonly string connectionString;

		/// <summary>
		/// Takes two lookups. It reads the room row for its CallProfileId, then fetches that
		/// profile through GetByIdAsync on a second connection while the first reader is still
		/// open. It returns null when the room row is missing or its CallProfileId is NULL.
		/// </summary>
		public async Task<CallProfileData> GetByRoomIdAsync( Guid roomId, CancellationToken cancellationToken )
		{
			await using ( var connection = new SqlConnection( connectionString ) )
			{
				await connection.OpenAsync(cancellationToken);
				await using ( var command = connection.CreateCommand() )
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "dbo.GEN_Room_Get";
					command.Parameters.Add( new SqlParameter( "@Id", ( ToDbNull( roomId ) ) ) );

					await using ( var reader = await command.ExecuteReaderAsync(cancellationToken) )
					{
						if( !await reader.ReadAsync( cancellationToken ) )
							return null;

						// Only the first row of the room result is read, and only its
						// CallProfileId column by name.
						var tmpCallProfileId = reader.GetValue( "CallProfileId" );

						if( tmpCallProfileId == DBNull.Value )
							return null;

						// First throws InvalidOperationException if the profile id matches no
						// profile row.
						var callProfile = ( await GetByIdAsync( (Guid)tmpCallProfileId, cancellationToken ) ).First();
						return callProfile;
					}
				}
			}
		}

		public CallProfileDataProvider( string connectionString )
		{
			// Only null is rejected. The string is not checked until the first OpenAsync.
			if( connectionString == null )
				throw new ArgumentNullException( "connectionString" );

			this.connectionString = connectionString;
		}

		/// <summary>
		/// Partial update. Each HasValue parameter is 1 unless that column's flag is set in
		/// ignoreColumns, so the procedure gets a per-column switch alongside the value. Id is
		/// always sent as the key. Returns the count ExecuteNonQuery reports.
		/// </summary>
		public async Task<int> UpdateAsync(CallProfileData value, CallProfileDataColumns ignoreColumns, CancellationToken cancellationToken)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			using (var connection = new SqlConnection(connectionString))
			{
				await connection.OpenAsync(cancellationToken);

				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "dbo.GEN_CallProfile_Update";
					command.Parameters.Add(new SqlParameter("@Id", ToDbNull(value.Id)));
					command.Parameters.Add(new SqlParameter("@Name", ToDbNull(value.Name)));
					// Example: with ignoreColumns equal to Name, this yields 0 while the other
					// three HasValue parameters yield 1. Name's value is still sent but flagged as
					// absent.
					command.Parameters.Add(new SqlParameter("@NameHasValue", (ignoreColumns & CallProfileDataColumns.Name) != CallProfileDataColumns.Name ? 1 : 0));
					command.Parameters.Add(new SqlParameter("@SilentInvite", ToDbNull(value.SilentInvite)));
					command.Parameters.Add(new SqlParameter("@SilentInviteHasValue", (ignoreColumns & CallProfileDataColumns.SilentInvite) != CallProfileDataColumns.SilentInvite ? 1 : 0));
					command.Parameters.Add(new SqlParameter("@InitOnRoomCreation", ToDbNull(value.InitOnRoomCreation)));
					command.Parameters.Add(new SqlParameter("@InitOnRoomCreationHasValue", (ignoreColumns & CallProfileDataColumns.InitOnRoomCreation) != CallProfileDataColumns.InitOnRoomCreation ? 1 : 0));
					command.Parameters.Add(new SqlParameter("@CallType", ToDbNull(value.CallType)));
					command.Parameters.Add(new SqlParameter("@CallTypeHasValue", (ignoreColumns & CallProfileDataColumns.CallType) != CallProfileDataColumns.CallType ? 1 : 0));

					return await command.ExecuteNonQueryAsync(cancellationToken);
				}
			}
		}

		/// <summary>
		/// Sends every column. Null Name, SilentInvite, InitOnRoomCreation or CallType values
		/// arrive as DBNull.
		/// </summary>
		public async Task<int> InsertAsync(CallProfileData value, CancellationToken cancellationToken)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			using (var connection = new SqlConnection(connectionString))
			{
				await connection.OpenAsync(cancellationToken);

				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "dbo.GEN_CallProfile_Insert";
					command.Parameters.Add(new SqlParameter("@Id", ToDbNull(value.Id)));
					command.Parameters.Add(new SqlParameter("@Name", ToDbNull(value.Name)));
					command.Parameters.Add(new SqlParameter("@SilentInvite", ToDbNull(value.SilentInvite)));
					command.Parameters.Add(new SqlParameter("@InitOnRoomCreation", ToDbNull(value.InitOnRoomCreation)));
					command.Parameters.Add(new SqlParameter("@CallType", ToDbNull(value.CallType)));
					
					return await command.ExecuteNonQueryAsync(cancellationToken);
				}
			}
		}

		/// <summary>
		/// Returns the count ExecuteNonQuery reports for the delete procedure.
		/// </summary>
		public async Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken)
		{
			using (var connection = new SqlConnection(connectionString))
			{
				await connection.OpenAsync(cancellationToken);

				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "dbo.GEN_CallProfile_Delete";
					command.Parameters.Add(new SqlParameter("@Id", ToDbNull(id)));

					return await command.ExecuteNonQueryAsync(cancellationToken);
				}
			}
		}

		/// <summary>
		/// Returns every profile row in the procedure's order, or an empty list when there are
		/// none.
		/// </summary>
		public async Task<IEnumerable<CallProfileData>> GetAllAsync(CancellationToken cancellationToken)
		{
			using (var connection = new SqlConnection(connectionString))
			{
				await connection.OpenAsync(cancellationToken);

				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "dbo.GEN_CallProfile_GetAll";

					var result = new List<CallProfileData>();
					using (var reader = await command.ExecuteReaderAsync(cancellationToken))
					{
						var mapping = CreateOrdinalColumnMapping(reader);

						while (await reader.ReadAsync(cancellationToken))
							result.Add(ToCallProfileData(reader, mapping));
					}
					return result;
				}
			}
		}

		/// <summary>
		/// Returns a sequence rather than one object: it holds as many rows as the procedure
		/// returns. GetByRoomIdAsync relies on at least one being present.
		/// </summary>
		public async Task<IEnumerable<CallProfileData>> GetByIdAsync(Guid id, CancellationToken cancellationToken)
		{
			using (var connection = new SqlConnection(connectionString))
			{
				await connection.OpenAsync(cancellationToken);

				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "dbo.GEN_CallProfile_Get";
					command.Parameters.Add(new SqlParameter("@Id", ToDbNull(id)));

					var result = new List<CallProfileData>();
					using (var reader = await command.ExecuteReaderAsync(cancellationToken))
					{
						var mapping = CreateOrdinalColumnMapping(reader);

						while (await reader.ReadAsync(cancellationToken))
							result.Add(ToCallProfileData(reader, mapping));
					}
					return result;
				}
			}
		}

		/// <summary>
		/// The table is built before a connection is opened. A Name longer than NameMaxLength is
		/// rejected by its DataColumn while rows are filled, so nothing reaches the database in
		/// that case.
		/// </summary>
		public async Task<int> UpdateAsync(IEnumerable<CallProfileData> entities, CancellationToken cancellationToken)
		{
			if (entities == null)
				throw new ArgumentNullException("entities");

			var recordsDataTable = CreateRecordsDataTable(entities);

			using (var connection = new SqlConnection(connectionString))
			{
				await connection.OpenAsync(cancellationToken);

				using (var command = connection.CreateCommand())
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = "dbo.GEN_CallProfile_BulkModify";
					// SQL Server matches table-valued parameter columns by position, so the column
					// Add order in CreateRecordsDataTable must follow the database table type.
					command.Parameters.Add(new SqlParameter("@Records", recordsDataTable) { SqlDbType = SqlDbType.Structured });

					return await command.ExecuteNonQueryAsync(cancellationToken);
				}
			}
		}

		/// <summary>
		/// Id is cast directly, so a NULL Id throws InvalidCastException. Each nullable column is
		/// assigned only when it is not DBNull, so it otherwise stays null.
		/// </summary>
		CallProfileData ToCallProfileData(SqlDataReader reader, OrdinalColumnMapping mapping)
		{
			var entity = new CallProfileData();
			entity.Id = (Guid)reader.GetValue(mapping.Id);

			object tmp = reader.GetValue(mapping.Name);
			if (tmp != DBNull.Value)
				entity.Name = (string)tmp;

			tmp = reader.GetValue(mapping.SilentInvite);
			if (tmp != DBNull.Value)
				entity.SilentInvite = (bool?)tmp;

			tmp = reader.GetValue(mapping.InitOnRoomCreation);
			if (tmp != DBNull.Value)
				entity.InitOnRoomCreation = (bool?)tmp;

			tmp = reader.GetValue(mapping.CallType);
			// A boxed int unboxes to int? here. A column of another numeric type would throw
			// InvalidCastException.
			if (tmp != DBNull.Value)
				entity.CallType = (int?)tmp;

			return entity;
		}

		/// <summary>
		/// One row per entity, in enumeration order. The column definitions fix the names, types
		/// and nullability of the structured parameter.
		/// </summary>
		DataTable CreateRecordsDataTable(IEnumerable<CallProfileData> entities)
		{
			var table = new DataTable();

			table.Columns.Add(new DataColumn("Id", typeof (Guid)) { AllowDBNull = false });
			// MaxLength makes row assignment throw ArgumentException for names over NameMaxLength
			// characters.
			table.Columns.Add(new DataColumn("Name", typeof(string)) { MaxLength = NameMaxLength, AllowDBNull = true });
			table.Columns.Add(new DataColumn("SilentInvite", typeof(bool)) { AllowDBNull = true });
			table.Columns.Add(new DataColumn("InitOnRoomCreation", typeof(bool)) { AllowDBNull = true });
			table.Columns.Add(new DataColumn("CallType", typeof(int)) { AllowDBNull = true });
			
			foreach (var entity in entities)
			{
				var row = table.NewRow();
				// Id cannot be null, so this always stores the Guid itself. The nullable columns
				// below store DBNull for null values.
				row["Id"] = ToDbNull(entity.Id);
				row["Name"] = ToDbNull(entity.Name);
				row["SilentInvite"] = ToDbNull(entity.SilentInvite);
				row["InitOnRoomCreation"] = ToDbNull(entity.InitOnRoomCreation);
				row["CallType"] = ToDbNull(entity.CallType);
				table.Rows.Add(row);
			}

			return table;
		}

		/// <summary>
		/// Same mapping as the media state provider: DateTime.MinValue and null become DBNull,
		/// DBNull becomes null, and other values pass through unchanged.
		/// </summary>
		static object ToDbNull(object value)
		{
			if (value is DateTime && (DateTime)value == DateTime.MinValue)
				return DBNull.Value;
			if (value == null)
				return DBNull.Value;
			if (value == DBNull.Value)
				return null;
			return value;
		}

		/// <summary>
		/// GetOrdinal throws IndexOutOfRangeException if any of the five columns is missing from
		/// the result set.
		/// </summary>
		static OrdinalColumnMapping CreateOrdinalColumnMapping(SqlDataReader reader)
		{
			var mapping = new OrdinalColumnMapping();

			mapping.Id = reader.GetOrdinal("Id");
			mapping.Name = reader.GetOrdinal("Name");
			mapping.SilentInvite = reader.GetOrdinal("SilentInvite");
			mapping.InitOnRoomCreation = reader.GetOrdinal("InitOnRoomCreation");
			mapping.CallType = reader.GetOrdinal("CallType");
			
			return mapping;
		}
	}
}
