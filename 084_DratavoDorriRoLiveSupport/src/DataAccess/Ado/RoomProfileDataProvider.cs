using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public sealed class RoomProfileDataProvider : IRoomProfileDataProvider
    {
        #region Constants

        public const int NameMaxLength = 255;

        #endregion

        #region Fields

        private readonly string connectionString;

        #endregion

        #region Methods

        public async Task<IEnumerable<RoomProfileData>> GetByProfileIdAsync(Guid profileId, CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(this.connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.GEN_RoomProfile_Get";
            command.Parameters.Add(new SqlParameter("@Id", ConvertToDbValue(profileId)));

            var result = new List<RoomProfileData>();

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = GetOrdinal(reader);

            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(Map(reader, mapping));
            }

            return result;
        }

        public RoomProfileDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new System.ArgumentNullException(nameof(connectionString));
            }
            this.connectionString = connectionString;
        }

        public async Task<int> UpdateAsync(RoomProfileData value, RoomProfileDataColumns ignoreColumns, CancellationToken cancellationToken)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException(nameof(value));
            }

            int result = 1;

            using (SqlConnection connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_RoomProfile_Update";

                    //Id
                    command.Parameters.Add(new SqlParameter("@Id", ConvertToDbValue(value.Id)));

                    //Name
                    command.Parameters.Add(new SqlParameter("@Name", ConvertToDbValue(value.Name)));
                    //NameHasValue
                    command.Parameters.Add(new SqlParameter("@NameHasValue", (ignoreColumns & RoomProfileDataColumns.Name) == RoomProfileDataColumns.Name ? 0 : 1));

                    //AllowPublicJoin
                    command.Parameters.Add(new SqlParameter("@AllowPublicJoin", ConvertToDbValue(value.AllowPublicJoin)));
                    //AllowPublicJoinHasValue
                    command.Parameters.Add(new SqlParameter("@AllowPublicJoinHasValue", (ignoreColumns & RoomProfileDataColumns.AllowPublicJoin) == RoomProfileDataColumns.AllowPublicJoin ? 0 : 1));

                    //ExpirationTime
                    command.Parameters.Add(new SqlParameter("@ExpirationTime", ConvertToDbValue(value.ExpirationTime)));
                    //ExpirationTimeHasValue
                    command.Parameters.Add(new SqlParameter("@ExpirationTimeHasValue", (ignoreColumns & RoomProfileDataColumns.ExpirationTime) == RoomProfileDataColumns.ExpirationTime ? 0 : 1));

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        public async Task<int> InsertAsync(RoomProfileData value, CancellationToken cancellationToken)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException(nameof(value));
            }

            int result = 1;

            using (SqlConnection connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_RoomProfile_Insert";

                    //Id
                    command.Parameters.Add(new SqlParameter("@Id", ConvertToDbValue(value.Id)));

                    //Name
                    command.Parameters.Add(new SqlParameter("@Name", ConvertToDbValue(value.Name)));

                    //AllowPublicJoin
                    command.Parameters.Add(new SqlParameter("@AllowPublicJoin", ConvertToDbValue(value.AllowPublicJoin)));

                    //ExpirationTime
                    command.Parameters.Add(new SqlParameter("@ExpirationTime", ConvertToDbValue(value.ExpirationTime)));

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        public async Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken)
        {
            int result = 1;

            using (SqlConnection connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_RoomProfile_Delete";

                    //Id
                    command.Parameters.Add(new SqlParameter("@Id", ConvertToDbValue(id)));

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        public async Task<IEnumerable<RoomProfileData>> GetAllAsync(CancellationToken cancellationToken)
        {
            using var connection = new SqlConnection(this.connectionString);
            await connection.OpenAsync(cancellationToken);

            using var command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "dbo.GEN_RoomProfile_GetAll";

            var result = new List<RoomProfileData>();

            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            var mapping = GetOrdinal(reader);

            while (await reader.ReadAsync(cancellationToken))
            {
                result.Add(Map(reader, mapping));
            }

            return result;
        }

        public async Task<int> DeleteAsync(IEnumerable<RoomProfileDataPk> entities, CancellationToken cancellationToken)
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
                    command.CommandText = "dbo.GEN_RoomProfile_BulkDelete";
                    command.Parameters.Add(new SqlParameter("@Records", entities_DT)
                    {
                        SqlDbType = SqlDbType.Structured
                    });

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        public async Task<int> UpdateAsync(IEnumerable<RoomProfileData> entities, CancellationToken cancellationToken)
        {
            int result = 1;

            if (entities == null)
            {
                throw new System.ArgumentNullException(nameof(entities));
            }

            DataTable entities_DT = Populate_entities_DataTable(entities);

            using (SqlConnection connection = new SqlConnection(this.connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_RoomProfile_BulkModify";
                    command.Parameters.Add(new SqlParameter("@Records", entities_DT)
                    {
                        SqlDbType = SqlDbType.Structured
                    });

                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        private RoomProfileData Map(SqlDataReader reader, OrdinalColumnMapping mapping)
        {
            RoomProfileData result = new RoomProfileData();

            result.Id = (Guid)reader.GetValue(mapping.Id);
            
            object value;
            value = reader.GetValue(mapping.Name);
            if (value != System.DBNull.Value)
            {
                result.Name = (string)value;
            }

            value = reader.GetValue(mapping.AllowPublicJoin);
            if (value != System.DBNull.Value)
            {
                result.AllowPublicJoin = (bool?)value;
            }

            value = reader.GetValue(mapping.ExpirationTime);
            if (value != System.DBNull.Value)
            {
                result.ExpirationTime = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
            }

            return result;
        }

        private DataTable Populate_entities_DataTable_DeleteRecords(IEnumerable<RoomProfileDataPk> entities)
        {
            // Create a new DataTable.
            DataTable dataTable = new DataTable();
            // Declare DataColumn and DataRow variables.
            DataColumn dataCol;

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("Id", typeof(Guid));
            dataCol.AllowDBNull = false;
            dataTable.Columns.Add(dataCol);

            foreach (var entityCol in entities)
            {
                // Create new DataRow objects and add to DataTable.
                DataRow dataRow = dataTable.NewRow();

                // Id
                dataRow["Id"] = ConvertToDbValue(entityCol.Id);
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        private DataTable Populate_entities_DataTable(IEnumerable<RoomProfileData> entities)
        {
            // Create a new DataTable.
            DataTable dataTable = new DataTable();
            // Declare DataColumn and DataRow variables.
            DataColumn dataCol;

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("Id", typeof(Guid));
            dataCol.AllowDBNull = false;
            dataTable.Columns.Add(dataCol);
            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("Name", typeof(string));
            dataCol.AllowDBNull = true;
            dataCol.MaxLength = RoomProfileDataProvider.NameMaxLength;
            dataTable.Columns.Add(dataCol);
            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("AllowPublicJoin", typeof(bool));
            dataCol.AllowDBNull = true;
            dataTable.Columns.Add(dataCol);
            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            dataCol = new DataColumn("ExpirationTime", typeof(DateTime));
            dataCol.AllowDBNull = true;
            dataTable.Columns.Add(dataCol);

            foreach (var entityCol in entities)
            {
                // Create new DataRow objects and add to DataTable.
                DataRow dataRow = dataTable.NewRow();

                // Id
                dataRow["Id"] = ConvertToDbValue(entityCol.Id);
                // Name
                dataRow["Name"] = ConvertToDbValue(entityCol.Name);
                // AllowPublicJoin
                dataRow["AllowPublicJoin"] = ConvertToDbValue(entityCol.AllowPublicJoin);
                // ExpirationTime
                dataRow["ExpirationTime"] = ConvertToDbValue(entityCol.ExpirationTime);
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
                Id = reader.GetOrdinal("Id"),
                Name = reader.GetOrdinal("Name"),
                AllowPublicJoin = reader.GetOrdinal("AllowPublicJoin"),
                ExpirationTime = reader.GetOrdinal("ExpirationTime"),
            };
        }

        internal class OrdinalColumnMapping
        {
            public int Id;
            public int Name;
            public int AllowPublicJoin;
            public int ExpirationTime;
        }
    }
}
