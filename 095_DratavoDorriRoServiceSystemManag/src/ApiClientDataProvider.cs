namespace Dratavo.DorriRo.Service.SystemManagement.Database.Interface
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using Microsoft.Data.SqlClient;

    using System.Threading;
    using System.Threading.Tasks;

    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public sealed class ApiClientDataProvider : IApiClientDataProvider
    {
        private readonly string ___connectionString;

        public ApiClientDataProvider(string connectionString)
        {
            if (connectionString == null)
            {
                throw new System.ArgumentNullException("connectionString");
            }
            this.___connectionString = connectionString;
        }

        /// <summary>Holds the column ordinals of a result set.</summary>
        internal class OrdinalColumnMapping
        {
#pragma warning disable SA1307
            public int Id;
            public int Name;
            public int ClientId;
            public int ClientSecret;
            public int CreationUserId;
            public int RedirectUri;
            public int IsDefault;
            public int RequireClientSecret;
            public int AllowedGrantTypes;
#pragma warning restore SA1307
        }

        /// <summary>
        /// Updates the provided record in the underlying repository.
        /// </summary>
    /// <param name="value">The value to update.</param>
    /// <param name="ignoreColumns">The column names that should not be updated.</param>
    public void Update(ApiClientData value, ApiClientDataColumns ignoreColumns)
    {
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }

            if ((ignoreColumns & ApiClientDataColumns.ClientSecret) == ApiClientDataColumns.ClientSecret)
            {
                return;
            }

            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_UpdateApiClient";
                    command.Parameters.Add(new SqlParameter("@id", ___ToDbNull(value.Id)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@clientSecret", value.ClientSecret) { SqlDbType = SqlDbType.NVarChar });
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updates the provided record in the underlying repository asynchronously.
        /// </summary>
    /// <param name="value">The value to update.</param>
    /// <param name="ignoreColumns">The column names that should not be updated.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<int> UpdateAsync(ApiClientData value, ApiClientDataColumns ignoreColumns, CancellationToken cancellationToken)
    {
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }

            int result = 1;

            if ((ignoreColumns & ApiClientDataColumns.ClientSecret) == ApiClientDataColumns.ClientSecret)
            {
                return result;
            }

            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {                
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_UpdateApiClient";
                    command.Parameters.Add(new SqlParameter("@id", ___ToDbNull(value.Id)) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@clientSecret", value.ClientSecret) { SqlDbType = SqlDbType.NVarChar });
                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts the provided record in the underlying repository.
        /// </summary>
    /// <param name="value">The object to insert.</param>
    public async Task<int> InsertAsync(ApiClientData value, CancellationToken cancellationToken)
    {
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }

            int result = 1;

            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_AddApiClient";
                    command.Parameters.Add(new SqlParameter("@name", ___ToDbNull(value.Name)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@clientId", ___ToDbNull(value.ClientId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@clientSecret", ___ToDbNull(value.ClientSecret)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@creationUserId", ___ToDbNull(value.CreationUserId)) { SqlDbType = SqlDbType.UniqueIdentifier });
                    command.Parameters.Add(new SqlParameter("@redirectUri", ___ToDbNull(value.RedirectUri)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@isDefault", ___ToDbNull(value.IsDefault)) { SqlDbType = SqlDbType.Bit });
                    command.Parameters.Add(new SqlParameter("@requireClientSecret", value.RequireClientSecret) { SqlDbType = SqlDbType.Bit });
                    command.Parameters.Add(new SqlParameter("@allowedGrantTypes", value.AllowedGrantTypes) { SqlDbType = SqlDbType.Int });
                    // output param
                    SqlParameter IdOutput = new SqlParameter("@id", SqlDbType.Int) { Size = int.MaxValue };
                    IdOutput.Direction = ParameterDirection.Output;
                    command.Parameters.Add(IdOutput);
                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                    value.Id = (int)___ToDbNull(IdOutput.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the specified from the underlying repository.
        /// </summary>
    /// <param name="id">The primary key id to reference.</param>
    public void Delete(System.Nullable<int> id)
    {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_DeleteApiClient";
                    command.Parameters.Add(new SqlParameter("@id", ___ToDbNull(id)));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the specified from the underlying repository asynchronously.
        /// </summary>
    /// <param name="id">The primary key id to reference.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<int> DeleteAsync(System.Nullable<int> id, CancellationToken cancellationToken)
    {
            int result = 1;

            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_DeleteApiClient";
                    command.Parameters.Add(new SqlParameter("@id", ___ToDbNull(id)));
                    result = await command.ExecuteNonQueryAsync(cancellationToken);
                }
            }

            return result;
        }
                
        /// <summary>
        /// Selects all rows from the underlying repository.
        /// </summary>
    /// <returns>A collection of all of the matching records.</returns>
    public System.Collections.Generic.ICollection<ApiClientData> GetAll()
    {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetApiClient";
                    List<ApiClientData> collection = new System.Collections.Generic.List<ApiClientData>();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        while (reader.Read())
                        {
                            var item = ___ConvertToValue(reader, ordinalMapping);
                            if (item.Name != "WebClient")
                            {
                                collection.Add(item);
                            }
                        }
                    }

                    return collection;
                }
            }
        }

        /// <summary>
        /// Selects all rows from the underlying repository asynchronously.
        /// </summary>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task<IEnumerable<ApiClientData>> GetAllAsync(CancellationToken cancellationToken)
    {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {                
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetApiClient";
                    List<ApiClientData> result = new System.Collections.Generic.List<ApiClientData>();

                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            var item = ___ConvertToValue(reader, ordinalMapping);
                            if (item.Name != "WebClient")
                            {
                                result.Add(item);
                            }
                        }
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Retrieves the row from the underlying repository.
        /// </summary>
    /// <param name="id">The primary key id to reference.</param>
    /// <returns>A matching record if found, null otherwise.</returns>
    public ApiClientData Get(System.Nullable<int> id)
    {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetApiClient";
                    command.Parameters.Add(new SqlParameter("@id", ___ToDbNull(id)));
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        if (reader.Read())
                        {
                            var result = ___ConvertToValue(reader, ordinalMapping);
                            return result;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the row from the underlying repository asynchronously.
        /// </summary>
    /// <param name="id">The primary key id to reference.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation - containing a matching record if found, null otherwise.</returns>
    public async Task<ApiClientData> GetAsync(System.Nullable<int> id, CancellationToken cancellationToken)
    {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {                
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetApiClient";
                    command.Parameters.Add(new SqlParameter("@id", ___ToDbNull(id)));
                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        if (await reader.ReadAsync(cancellationToken))
                        {
                            var result = ___ConvertToValue(reader, ordinalMapping);
                            return result;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Selects all rows from the underlying repository with the specified ApiClient_UK.
        /// </summary>
    /// <param name="clientId">The index parameter.</param>
    /// <returns>A collection of all of the matching records.</returns>
    public System.Collections.Generic.ICollection<ApiClientData> GetByClientId(System.String clientId)
    {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetApiClient";
                    command.Parameters.Add(new SqlParameter("@clientId", ___ToDbNull(clientId)));
                    List<ApiClientData> collection = new System.Collections.Generic.List<ApiClientData>();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        while (reader.Read())
                        {
                            collection.Add(___ConvertToValue(reader, ordinalMapping));
                        }
                    }

                    return collection;
                }
            }
        }

        /// <summary>
        /// Selects all rows from the underlying repository with the specified IsDefault.
        /// </summary>
    /// <param name="isDefault">The index parameter.</param>
    /// <returns>A collection of all of the matching records.</returns>
    public System.Collections.Generic.ICollection<ApiClientData> GetByIsDefault(System.Nullable<bool> isDefault)
    {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetApiClient";
                    command.Parameters.Add(new SqlParameter("@isDefault", ___ToDbNull(isDefault)));
                    List<ApiClientData> collection = new System.Collections.Generic.List<ApiClientData>();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        while (reader.Read())
                        {
                            collection.Add(___ConvertToValue(reader, ordinalMapping));
                        }
                    }

                    return collection;
                }
            }
        }

        /// <summary>
        /// Selects all rows from the underlying repository with the specified ApiClient_UK asynchronously.
        /// </summary>
    /// <param name="clientId">The index parameter.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task<IEnumerable<ApiClientData>> GetByClientIdAsync(System.String clientId, CancellationToken cancellationToken)
    {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {                
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetApiClient";
                    command.Parameters.Add(new SqlParameter("@clientId", ___ToDbNull(clientId)));
                    List<ApiClientData> result = new System.Collections.Generic.List<ApiClientData>();

                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(___ConvertToValue(reader, ordinalMapping));
                        }
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Selects all rows from the underlying repository with the specified IsDefault asynchronously.
        /// </summary>
    /// <param name="isDefault">The index parameter.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public async Task<IEnumerable<ApiClientData>> GetByIsDefaultAsync(System.Nullable<bool> isDefault, CancellationToken cancellationToken)
    {
            using (SqlConnection connection = new SqlConnection(this.___connectionString))
            {                
                await connection.OpenAsync(cancellationToken);

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetApiClient";
                    command.Parameters.Add(new SqlParameter("@isDefault", ___ToDbNull(isDefault)));
                    List<ApiClientData> result = new System.Collections.Generic.List<ApiClientData>();

                    using (SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                    {
                        OrdinalColumnMapping ordinalMapping = ___GetOrdinalMapping(reader);

                        while (await reader.ReadAsync(cancellationToken))
                        {
                            result.Add(___ConvertToValue(reader, ordinalMapping));
                        }
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Converts the current database context to a value.
        /// </summary>
        private ApiClientData ___ConvertToValue(SqlDataReader reader, OrdinalColumnMapping columnMapping)
        {
            ApiClientData result = new ApiClientData();
            result.Id = (System.Int32)reader.GetValue(columnMapping.Id);
            result.Name = (System.String)reader.GetValue(columnMapping.Name);
            result.ClientId = (System.String)reader.GetValue(columnMapping.ClientId);
            result.ClientSecret = (System.String)reader.GetValue(columnMapping.ClientSecret);
            result.RequireClientSecret = (System.Boolean)reader.GetValue(columnMapping.RequireClientSecret);
            result.AllowedGrantTypes = (System.Int32)reader.GetValue(columnMapping.AllowedGrantTypes);
            object CreationUserIdValue = reader.GetValue(columnMapping.CreationUserId);
            if (CreationUserIdValue != DBNull.Value)
            {
                result.CreationUserId = (System.Guid)CreationUserIdValue;
            }

            object RedirectUriValue = reader.GetValue(columnMapping.RedirectUri);
            if (RedirectUriValue != DBNull.Value)
            {
                result.RedirectUri = (System.String)RedirectUriValue;
            }

            result.IsDefault = (System.Boolean)reader.GetValue(columnMapping.IsDefault);
            return result;
        }

        /// <summary>
        /// Converts the current database context to a value.
        /// </summary>
        private System.Data.DataTable ___ConvertToTableValue(System.Collections.Generic.IEnumerable<System.Int32> value)
        {
            DataTable IdTable = new DataTable();
            IdTable.Columns.Add(new DataColumn("Id", typeof(System.Int32)) { AllowDBNull = false });
            foreach (var IdValue in value)
            {
                DataRow row = IdTable.NewRow();
                row["Id"] = IdValue;
                IdTable.Rows.Add(row);
            }
            return IdTable;
        }

        /// <summary>
        /// Translates dbnull to a supported style for our stored procedure.
        /// </summary>
        private static object ___ToDbNull(object value)
        {
            if (value is System.DateTime && (System.DateTime)value == System.DateTime.MinValue)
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
        /// Gets the ordinal mapping to prevent multiple calls to GetOrdinal in a single calling context.
        /// </summary>
        private static OrdinalColumnMapping ___GetOrdinalMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                Id = reader.GetOrdinal("Id"),
                Name = reader.GetOrdinal("Name"),
                ClientId = reader.GetOrdinal("ClientId"),
                ClientSecret = reader.GetOrdinal("ClientSecret"),
                CreationUserId = reader.GetOrdinal("CreationUserId"),
                RedirectUri = reader.GetOrdinal("RedirectUri"),
                IsDefault = reader.GetOrdinal("IsDefault"),
                RequireClientSecret = reader.GetOrdinal("RequireClientSecret"),
                AllowedGrantTypes = reader.GetOrdinal("AllowedGrantTypes"),
            };
        }     
    }
}
