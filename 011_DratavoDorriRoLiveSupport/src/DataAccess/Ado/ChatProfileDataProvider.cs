using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Abstractions;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// A class to manage ChatProfile data.
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public sealed class ChatProfileDataProvider : IChatProfileDataProvider
    {
        /// <summary>
        /// A shared object containing connection details.
        /// </summary>
        private readonly string _connectionString;

        #region Parameter details

        /// <summary>
        /// The maximum value length for the "Name" property.
        /// </summary>
        public const int NameMaxLength = 255;

        #endregion // Parameter details

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChatProfileDataProvider"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string that is needed to communicate with the database server instance.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="connectionString"/> is <b>null</b>.</exception>
        public ChatProfileDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            _connectionString = connectionString;
        }

        #endregion // Constructors

        #region Data access

        /// <summary>
        /// Updates a <see cref="ChatProfileData"/> entity in the underlying data store.
        /// </summary>
        /// <param name="value">A <see cref="ChatProfileData"/> instance representing the data to update in the underlying data store.</param>
        /// <param name="ignoreColumns">A <see cref="ChatProfileDataColumns"/> specifying optional columns to be ignored when sending an update statement to the data store.</param>
        /// <param name="cancellationToken">The cancellation token that can be signaled in order to stop the operation with an OperationCanceledException.</param>
        /// <returns>The number of row that have been affected or <c>-1</c> if the number of affected row is not available.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="value"/> is <b>null</b>.</exception>
        public async Task<int> UpdateAsync(ChatProfileData value, ChatProfileDataColumns ignoreColumns, CancellationToken cancellationToken)
        {
            Int32 rowCount = 1;

            if (value == null) throw new ArgumentNullException(nameof(value));

            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_ChatProfile_Update";

                    command.Parameters.Add(new SqlParameter("@Id", ToDbValue(value.Id)));
                    command.Parameters.Add(new SqlParameter("@Name", ToDbValue(value.Name)));
                    command.Parameters.Add(new SqlParameter("@NameHasValue", (ignoreColumns & ChatProfileDataColumns.Name) == ChatProfileDataColumns.Name ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@SilentInvite", ToDbValue(value.SilentInvite)));
                    command.Parameters.Add(new SqlParameter("@SilentInviteHasValue", (ignoreColumns & ChatProfileDataColumns.SilentInvite) == ChatProfileDataColumns.SilentInvite ? 0 : 1));
                    command.Parameters.Add(new SqlParameter("@InitOnRoomCreation", ToDbValue(value.InitOnRoomCreation)));
                    command.Parameters.Add(new SqlParameter("@InitOnRoomCreationHasValue", (ignoreColumns & ChatProfileDataColumns.InitOnRoomCreation) == ChatProfileDataColumns.InitOnRoomCreation ? 0 : 1));

                    rowCount = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Inserts a new <see cref="ChatProfileData"/> entity to the underlying data store.
        /// </summary>
        /// <param name="value">A <see cref="ChatProfileData"/> instance representing the data to be inserted to the underlying data store.</param>
        /// <param name="cancellationToken">The cancellation token that can be signaled in order to stop the operation with an OperationCanceledException.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="value"/> is <b>null</b>.</exception>
        public async Task<int> InsertAsync(ChatProfileData value, CancellationToken cancellationToken)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            Int32 rowCount = 1;
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_ChatProfile_Insert";

                    command.Parameters.Add(new SqlParameter("@Id", ToDbValue(value.Id)));
                    command.Parameters.Add(new SqlParameter("@Name", ToDbValue(value.Name)));
                    command.Parameters.Add(new SqlParameter("@SilentInvite", ToDbValue(value.SilentInvite)));
                    command.Parameters.Add(new SqlParameter("@InitOnRoomCreation", ToDbValue(value.InitOnRoomCreation)));

                    rowCount = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Deletes a <see cref="ChatProfileData"/> entity from the underlying data store.
        /// </summary>
        /// <param name="id">A <see cref="Guid"/> instance representing the <see cref="ChatProfileData.Id"/> property.</param>
        /// <param name="cancellationToken">The cancellation token that can be signaled in order to stop the operation with an OperationCanceledException.</param>
        public async Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken)
        {
            Int32 rowCount = 1;
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_ChatProfile_Delete";

                    command.Parameters.Add(new SqlParameter("@Id", ToDbValue(id)));

                    rowCount = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Retrieves all stored <see cref="ChatProfileData"/> data from the underlying data store.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token that can be signaled in order to stop the operation with an OperationCanceledException.</param>
        /// <returns>A collection of <see cref="ChatProfileData"/> entities that are stored in the underlying data store.</returns>
        public async Task<IEnumerable<ChatProfileData>> GetAllAsync(CancellationToken cancellationToken)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_ChatProfile_GetAll";

                    List<ChatProfileData> result = new List<ChatProfileData>();
                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        var columnMapping = GetColumnMapping(reader);
                        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            result.Add(ParseEntity(reader, columnMapping));
                        }
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Retrieves <see cref="ChatProfileData"/> data from the underlying data store using conditional <see cref="Guid"/> equality operator.
        /// </summary>
        /// <param name="id">A <see cref="Guid"/> instance representing the <see cref="ChatProfileData.Id"/> property.</param>
        /// <param name="cancellationToken">The cancellation token that can be signaled in order to stop the operation with an OperationCanceledException.</param>
        /// <returns>A collection of <see cref="ChatProfileData"/> entities that are stored in the underlying data store.</returns>
        public async Task<IEnumerable<ChatProfileData>> GetByIdAsync(Guid id, CancellationToken cancellationToken)
        {
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_ChatProfile_Get";

                    command.Parameters.Add(new SqlParameter("@Id", ToDbValue(id)));

                    List<ChatProfileData> result = new List<ChatProfileData>();
                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        var columnMapping = GetColumnMapping(reader);
                        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            result.Add(ParseEntity(reader, columnMapping));
                        }
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Deletes multiple <see cref="ChatProfileData"/> entities from the underlying data store.
        /// </summary>
        /// <param name="entities">A collection of <see cref="ChatProfileDataPk"/> instances representing the primary keys of the entities to delete.</param>
        /// <param name="cancellationToken">The cancellation token that can be signaled in order to stop the operation with an OperationCanceledException.</param>
        public async Task<int> DeleteAsync(IEnumerable<ChatProfileDataPk> entities, CancellationToken cancellationToken)
        {
            Int32 rowCount = 1;

            if (entities == null) throw new ArgumentNullException(nameof(entities));

            DataTable bulkData = CreatePkDataTable(entities);
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_ChatProfile_BulkDelete";

                    command.Parameters.Add(new SqlParameter("@Records", bulkData) { SqlDbType = System.Data.SqlDbType.Structured });

                    rowCount = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Updates multiple <see cref="ChatProfileData"/> entities in the underlying data store.
        /// </summary>
        /// <param name="entities">A collection of <see cref="ChatProfileData"/> instances to be updated.</param>
        /// <param name="cancellationToken">The cancellation token that can be signaled in order to stop the operation with an OperationCanceledException.</param>
        /// <returns>The number of row that have been affected or <c>-1</c> if the number of affected row is not available.</returns>
        public async Task<int> UpdateAsync(IEnumerable<ChatProfileData> entities, CancellationToken cancellationToken)
        {
            Int32 rowCount = 1;

            if (entities == null) throw new ArgumentNullException(nameof(entities));

            DataTable bulkData = CreateDataTable(entities);
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "dbo.GEN_ChatProfile_BulkModify";

                    command.Parameters.Add(new SqlParameter("@Records", bulkData) { SqlDbType = System.Data.SqlDbType.Structured });

                    rowCount = await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            return rowCount;
        }

        #endregion // Data access

        #region Private methods

        /// <summary>
        /// Parses a <see cref="SqlDataReader"/> current row into the specific <see cref="ChatProfileData"/> instance.
        /// </summary>
        /// <param name="reader">A <see cref="SqlDataReader"/> instance representing the current result row.</param>
        /// <param name="columnMapping">A <see cref="OrdinalColumnMapping"/> instance containing column mapping metadata.</param>
        /// <returns>A new <see cref="ChatProfileData"/> instance.</returns>
        private ChatProfileData ParseEntity(SqlDataReader reader, OrdinalColumnMapping columnMapping)
        {
            ChatProfileData result = new ChatProfileData();
            result.Id = (Guid)reader.GetValue(columnMapping.Id);

            object dbValue = reader.GetValue(columnMapping.Name);
            if (dbValue != DBNull.Value)
            {
                result.Name = (String)dbValue;
            }

            dbValue = reader.GetValue(columnMapping.SilentInvite);
            if (dbValue != DBNull.Value)
            {
                result.SilentInvite = (Boolean?)dbValue;
            }

            dbValue = reader.GetValue(columnMapping.InitOnRoomCreation);
            if (dbValue != DBNull.Value)
            {
                result.InitOnRoomCreation = (Boolean?)dbValue;
            }

            return result;

        }

        /// <summary>
        /// Creates a new <see cref="DataTable"/> instance from the given <see cref="ChatProfileDataPk"/> entities.
        /// </summary>
        /// <param name="entities">A collection of <see cref="ChatProfileDataPk"/> primary key instances.</param>
        /// <returns>A new <see cref="DataTable"/> instance.</returns>
        private DataTable CreatePkDataTable(IEnumerable<ChatProfileDataPk> entities)
        {
            var result = new DataTable();
            result.Columns.Add(new DataColumn("Id", typeof(Guid))
            {
                AllowDBNull = false
            });

            foreach (var entity in entities)
            {
                DataRow lastRow = result.NewRow();
                lastRow["Id"] = ToDbValue(entity.Id);

                result.Rows.Add(lastRow);
            }

            return result;
        }

        /// <summary>
        /// Creates a new <see cref="DataTable"/> instance from the given <see cref="ChatProfileData"/> entities.
        /// </summary>
        /// <param name="entities">A collection of <see cref="ChatProfileData"/> instances.</param>
        /// <returns>A new <see cref="DataTable"/> instance.</returns>
        private static DataTable CreateDataTable(IEnumerable<ChatProfileData> entities)
        {
            var result = new DataTable();
            result.Columns.Add(new DataColumn("Id", typeof(Guid))
            {
                AllowDBNull = false
            });
            result.Columns.Add(new DataColumn("Name", typeof(String))
            {
                AllowDBNull = true,
                MaxLength = ChatProfileDataProvider.NameMaxLength
            });
            result.Columns.Add(new DataColumn("SilentInvite", typeof(Boolean)) { AllowDBNull = true });
            result.Columns.Add(new DataColumn("InitOnRoomCreation", typeof(Boolean)) { AllowDBNull = true });

            foreach (var entity in entities)
            {
                DataRow lastRow = result.NewRow();
                lastRow["Id"] = ToDbValue(entity.Id);
                lastRow["Name"] = ToDbValue(entity.Name);
                lastRow["SilentInvite"] = ToDbValue(entity.SilentInvite);
                lastRow["InitOnRoomCreation"] = ToDbValue(entity.InitOnRoomCreation);

                result.Rows.Add(lastRow);
            }

            return result;
        }

        /// <summary>
        /// Converts a nullable value into a <see cref="DBNull"/> value.
        /// </summary>
        /// <param name="value">A nullable value.</param>
        /// <returns>The value to pass to the data store.</returns>
        private static object ToDbValue(object value)
        {
            if (value is DateTime)
            {
                DateTime temp = (DateTime)value;
                if (temp == DateTime.MinValue)
                    return DBNull.Value;
            }

            if (value == null)
                return DBNull.Value;

            if (value == DBNull.Value)
                return null;

            return value;
        }

        /// <summary>
        /// Retrieves <see cref="OrdinalColumnMapping"/> for a given data reader.
        /// </summary>
        /// <param name="reader">The data reader which returns data.</param>
        /// <returns>The instance of <see cref="OrdinalColumnMapping"/>.</returns>
        private static OrdinalColumnMapping GetColumnMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                Id = reader.GetOrdinal("Id"),
                Name = reader.GetOrdinal("Name"),
                SilentInvite = reader.GetOrdinal("SilentInvite"),
                InitOnRoomCreation = reader.GetOrdinal("InitOnRoomCreation")
            };
        }

        #endregion // Private methods

        #region Private types

        internal class OrdinalColumnMapping
        {
            public int Id;
            public int Name;
            public int SilentInvite;
            public int InitOnRoomCreation;
        }

        #endregion // Private types
    }
}
