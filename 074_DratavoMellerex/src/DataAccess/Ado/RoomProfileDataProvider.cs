/*
 * Performs CRUD on room profiles through stored procedures. Every method opens and disposes its
 * own SqlConnection built from the connection string, which the constructor checks for null. Reads
 * resolve the column ordinals once per reader and map each row with Map, which leaves null columns
 * at their defaults and marks ExpirationTime as UTC. Single-row writes send one parameter per
 * column. The bulk methods first copy the input into a DataTable and send it as one table-valued
 * @Records parameter. All outgoing values pass through ToDBValue, which turns null and
 * DateTime.MinValue into DBNull.
 */
#nullable enable



using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.Mellerex.Share.Utils.Sql;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;


namespace Dratavo.Mellerex.DataAccess.Ado
{
    /// <summary>
    /// Provides ADO.NET Data Access Layer CRUD and extended functionalities.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public sealed class RoomProfileDataProvider : global::Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions.IRoomProfileDataProvider
    {
        /// <summary>
        /// Set once by the constructor and never changed; every method builds a fresh connection
        /// from it.
        /// </summary>
        private readonly string _connectionString;

        #region Properties

        /// <summary>
        /// The maximum length of this parameter's database origin.
        /// </summary>
        public const int NameMaxLength = 255;

        #endregion

        #region GEN_RoomProfile_Select Implementation

        /// <summary>
        /// Selects a list of <see cref="RoomProfileData"/> by identifier.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A collection containing the matched <see cref="RoomProfileData"/> in the data store.</returns>
        public async Task<IEnumerable<RoomProfileData>> GetByProfileIdAsync(Guid profileId, CancellationToken cancellationToken)
        {
            // The using declarations dispose the reader, then the command, then this connection
            // when the method returns.
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            // The result is a list, although a single id is passed; when no profile matches, an
            // empty list is returned.
            command.CommandText = "dbo.GEN_RoomProfile_Get";
            // Parameters
            command.Parameters.Add(new SqlParameter("@Id", ToDBValue(profileId)));
            // Execute
            var result = new List<RoomProfileData>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            // Ordinals are looked up by name once per reader; a column missing from the
            // procedure's output makes GetOrdinal throw before the loop starts.
            var mapping = GetOrdinalMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(Map(reader, mapping));
            }
            return result;
        }
        #endregion

        #region GEN_RoomProfile_Update Implementation

        /// <summary>
        /// Constructor which receives the connection string.
        /// </summary>
        public RoomProfileDataProvider(string connectionString)
        {
            // Only null is rejected; an empty or invalid string is accepted here and fails only
            // when a method opens a connection.
            if (connectionString == null)
            {
                throw new global::System.ArgumentNullException("connectionString");
            }
            _connectionString = connectionString;
        }

        /// <summary>
        /// Updates an existing <see cref="RoomProfileData"/> inside the data store.
        /// </summary>
        /// <param name="value">The new values.</param>
        /// <param name="ignoreColumns">The columns to be ignored.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The number of affected records.</returns>
        public async Task<int> UpdateAsync(RoomProfileData value, RoomProfileDataColumns ignoreColumns, CancellationToken cancellationToken)
        {
            // Partial update: each updatable column is sent as a value plus a HasValue flag. A
            // flag is 0 when ignoreColumns has all of that column's bits set, and 1 otherwise.
            var result = 0;
            // The null check runs before any connection is opened, so a null value never reaches
            // the database.
            if (value == null)
            {
                throw new global::System.ArgumentNullException("value");
            }
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.GEN_RoomProfile_Update";
            // Parameters
            command.Parameters.Add(new SqlParameter("@Id", ToDBValue(value.Id)));
            // A null Name is sent as DBNull. That is different from ignoring Name, which keeps the
            // value parameter and sets @NameHasValue to 0.
            command.Parameters.Add(new SqlParameter("@Name", ToDBValue(value.Name)));
            // Example: ignoreColumns = Name gives @NameHasValue 0, while @AllowPublicJoinHasValue
            // and @ExpirationTimeHasValue stay 1.
            command.Parameters.Add(new SqlParameter("@NameHasValue", (ignoreColumns & RoomProfileDataColumns.Name) == RoomProfileDataColumns.Name ? 0 : 1));
            // The value is sent whether or not the column is ignored; only its HasValue flag
            // changes.
            command.Parameters.Add(new SqlParameter("@AllowPublicJoin", ToDBValue(value.AllowPublicJoin)));
            command.Parameters.Add(new SqlParameter("@AllowPublicJoinHasValue", (ignoreColumns & RoomProfileDataColumns.AllowPublicJoin) == RoomProfileDataColumns.AllowPublicJoin ? 0 : 1));
            // An ExpirationTime with no value, or one equal to DateTime.MinValue, is sent as
            // DBNull.
            command.Parameters.Add(new SqlParameter("@ExpirationTime", ToDBValue(value.ExpirationTime)));
            command.Parameters.Add(new SqlParameter("@ExpirationTimeHasValue", (ignoreColumns & RoomProfileDataColumns.ExpirationTime) == RoomProfileDataColumns.ExpirationTime ? 0 : 1));
            // Execute
            result = await command.ExecuteNonQueryAsync(cancellationToken);
            return result;
        }
        #endregion

        #region GEN_RoomProfile_Insert Implementation

        /// <summary>
        /// Inserts a <see cref="RoomProfileData"/> inside the data store.
        /// </summary>
        /// <param name="value">The value to be inserted.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The number of affected records.</returns>
        public async Task<int> InsertAsync(RoomProfileData value, CancellationToken cancellationToken)
        {
            // Unlike UpdateAsync, there are no ignore flags here: all four columns are sent, with
            // nulls turned into DBNull.
            if (value == null)
            {
                throw new global::System.ArgumentNullException("value");
            }
            var result = 0;
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.GEN_RoomProfile_Insert";
            // Parameters
            command.Parameters.Add(new SqlParameter("@Id", ToDBValue(value.Id)));
            command.Parameters.Add(new SqlParameter("@Name", ToDBValue(value.Name)));
            command.Parameters.Add(new SqlParameter("@AllowPublicJoin", ToDBValue(value.AllowPublicJoin)));
            command.Parameters.Add(new SqlParameter("@ExpirationTime", ToDBValue(value.ExpirationTime)));
            // Execute
            result = await command.ExecuteNonQueryAsync(cancellationToken);
            return result;
        }
        #endregion

        #region GEN_RoomProfile_Delete Implementation

        /// <summary>
        /// Deletes an existing <see cref="RoomProfileData"/> from the data store.
        /// </summary>
        /// <param name="id">The item id.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The number of affected records.</returns>
        public async Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken)
        {
            // Deletes by key only. The returned count is whatever the server reports, so a missing
            // id does not throw.
            var result = 0;
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.GEN_RoomProfile_Delete";
            // Parameters
            command.Parameters.Add(new SqlParameter("@Id", ToDBValue(id)));
            // Execute
            result = await command.ExecuteNonQueryAsync(cancellationToken);
            return result;
        }
        #endregion

        #region GEN_RoomProfile_Select-All Implementation

        /// <summary>
        /// Gets all <see cref="RoomProfileData"/>.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A collection containing all the current <see cref="RoomProfileData"/>.</returns>
        public async Task<IEnumerable<RoomProfileData>> GetAllAsync(CancellationToken cancellationToken)
        {
            // No parameters are sent; every row the procedure returns is mapped, and an empty
            // table gives an empty list.
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.GEN_RoomProfile_GetAll";
            // Execute
            var result = new List<RoomProfileData>();
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = GetOrdinalMapping(reader);
            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(Map(reader, mapping));
            }
            return result;
        }
        #endregion

        #region GEN_RoomProfile_BulkDelete Implementation

        /// <summary>
        /// Deletes the specified collection of <see cref="RoomProfileDataPk"/> within the data store.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The number of affected records.</returns>
        public async Task<int> DeleteAsync(global::System.Collections.Generic.IEnumerable<RoomProfileDataPk> entities, CancellationToken cancellationToken)
        {
            // Only ids travel in this table; the Pk overload of the table builder is the one
            // chosen, because of the element type.
            var result = 0;
            if (entities == null)
            {
                throw new global::System.ArgumentNullException(nameof(entities));
            }
            // Duplicate ids are not merged; each becomes its own row in @Records.
            var dataTable = ToDataTable_RoomProfileData_Records(entities);
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.GEN_RoomProfile_BulkDelete";
            // Parameter
            command.Parameters.Add(new SqlParameter("@Records", dataTable) { SqlDbType = SqlDbType.Structured });
            // Execute
            result = await command.ExecuteNonQueryAsync(cancellationToken);
            return result;
        }
        #endregion

        #region GEN_RoomProfile_BulkModify Implementation

        /// <summary>
        /// Modifies an existing collection of <see cref="RoomProfileData"/> inside the data store.
        /// </summary>
        /// <param name="entities">The entities to be modified.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The number of affected records.</returns>
        public async Task<int> UpdateAsync(global::System.Collections.Generic.IEnumerable<RoomProfileData> entities, CancellationToken cancellationToken)
        {
            // Unlike the single-row update, there are no HasValue flags, so every column of every
            // row is sent as it stands, and nulls go as DBNull.
            var result = 0;
            if (entities == null)
            {
                throw new global::System.ArgumentNullException(nameof(entities));
            }
            // Overload resolution picks the full-row builder here, because the items are
            // RoomProfileData.
            var dataTable = ToDataTable_RoomProfileData_Records(entities);
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.GEN_RoomProfile_BulkModify";
            // Parameter
            command.Parameters.Add(new SqlParameter("@Records", dataTable) { SqlDbType = SqlDbType.Structured });
            // Execute
            result = await command.ExecuteNonQueryAsync(cancellationToken);
            return result;
        }
        #endregion

        #region Result to Entity Mappings

        /// <summary>
        /// Maps one row using the ordinals resolved before the loop. Id is cast directly, so a
        /// DBNull Id throws InvalidCastException; the other columns are checked for DBNull first
        /// and keep their default of null when missing.
        /// </summary>
        private RoomProfileData Map(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            var entity = new RoomProfileData();            
            entity.Id = (System.Guid)reader.GetValue(mapping.Id);
            var tmpValue = reader.GetValue(mapping.Name);
            if (tmpValue != DBNull.Value)
            {
                entity.Name = (string)tmpValue;
            }
            tmpValue = reader.GetValue(mapping.AllowPublicJoin);
            if (tmpValue != DBNull.Value)
            {
                // The boxed bool from the reader unboxes into bool? without trouble.
                entity.AllowPublicJoin = (bool?)tmpValue;
            }
            tmpValue = reader.GetValue(mapping.ExpirationTime);
            if (tmpValue != DBNull.Value)
            {
                // SpecifyKind only labels the value as UTC and does not shift it: a stored 10:00
                // is read as 10:00 with Kind set to Utc.
                entity.ExpirationTime = DateTime.SpecifyKind((DateTime)tmpValue, DateTimeKind.Utc);
            }
            return entity;
        }

        #endregion

        #region ToDataTable Conversions

        /// <summary>
        /// Builds a one-column Id table for the bulk delete, with one row per key in input order.
        /// </summary>
        private DataTable ToDataTable_RoomProfileData_Records(IEnumerable<RoomProfileDataPk> entities)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(Guid)) { AllowDBNull = false });
            foreach (var entity in entities)
            {
                var dataRow = dataTable.NewRow();
                dataRow["Id"] = ToDBValue(entity.Id);
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }
        /// <summary>
        /// Builds the full-row table for the bulk modify. Column order and types need to match the
        /// table type that GEN_RoomProfile_BulkModify declares.
        /// </summary>
        private DataTable ToDataTable_RoomProfileData_Records(IEnumerable<RoomProfileData> entities)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Id", typeof(Guid)) { AllowDBNull = false });
            // MaxLength is enforced on assignment, so a Name longer than 255 characters makes the
            // row assignment throw ArgumentException. The error is raised before any connection is
            // opened.
            dataTable.Columns.Add(new DataColumn("Name", typeof(string)) { AllowDBNull = true, MaxLength = NameMaxLength });
            // The nullable columns accept DBNull, which is what ToDBValue returns for null values
            // and for DateTime.MinValue.
            dataTable.Columns.Add(new DataColumn("AllowPublicJoin", typeof(bool)) { AllowDBNull = true });
            dataTable.Columns.Add(new DataColumn("ExpirationTime", typeof(global::System.DateTime)) { AllowDBNull = true });
            foreach (var entity in entities)
            {
                var dataRow = dataTable.NewRow();
                dataRow["Id"] = ToDBValue(entity.Id);
                dataRow["Name"] = ToDBValue(entity.Name);
                dataRow["AllowPublicJoin"] = ToDBValue(entity.AllowPublicJoin);
                dataRow["ExpirationTime"] = ToDBValue(entity.ExpirationTime);
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Same conversion as in the participant provider: DateTime.MinValue or null becomes
        /// DBNull.Value, DBNull.Value becomes null, and anything else passes through unchanged.
        /// </summary>
        private static object? ToDBValue(object? value)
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

        /// <summary>
        /// Resolves the four ordinals by name, so the procedure may return its columns in any
        /// order, and Map does not depend on that order.
        /// </summary>
        private static OrdinalColumnMapping GetOrdinalMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                Id = reader.GetOrdinal("Id"),
                Name = reader.GetOrdinal("Name"),
                AllowPublicJoin = reader.GetOrdinal("AllowPublicJoin"),
                ExpirationTime = reader.GetOrdinal("ExpirationTime")
            };
        }

        #endregion

        /// <summary>
        /// Nested in this provider, so it is separate from the participant provider's mapping type
        /// of the same name.
        /// </summary>
        internal class OrdinalColumnMapping
        {
            public int Id;
            public int Name;
            public int AllowPublicJoin;
            public int ExpirationTime;
        }
    }
}
