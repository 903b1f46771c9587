/*
 * Stores and reads connection records and their license data in SQL Server through stored
 * procedures. Each public method opens its own SqlConnection from the constructor's connection
 * string, runs one procedure, and disposes the command and connection before returning, so no
 * connection is shared between calls. Writes either bind each field as a typed parameter (Update,
 * Insert) or send the whole record as one JSON string together with a user id (UpdateAsync,
 * InsertAsync). Record reads all call one query procedure with different filter parameters,
 * resolve column positions once per result set in CreateOrdinalColumnMapping, and build one object
 * per row in MapReaderToObject. ToDbValue turns CLR nulls and DateTime.MinValue into DBNull before
 * they are bound.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using Microsoft.Data.SqlClient;

using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;

namespace Dratavo.DorriRo.Framework.MobiControl.Providers
{
    /// <summary>
    /// Holds only the connection string and JSON options, both set once in the constructor and
    /// never changed, so one instance can serve any number of calls.
    /// </summary>
    public sealed class McConnectionsDataProvider : IMcConnectionsDataProvider
    {
        /// <summary>
        /// Used only to open a fresh connection in each method; it is not checked or opened at
        /// construction, so a bad string fails on the first call.
        /// </summary>
        private readonly string                 m_ConnectionString;
        /// <summary>
        /// Read only by GetLicenseAsync when it deserializes license JSON; the record serialization
        /// in UpdateAsync and InsertAsync uses the default serializer options instead.
        /// </summary>
        private readonly JsonSerializerOptions  m_JsonSerializerOptions;

        public McConnectionsDataProvider(string connectionString)
        {
            // Lets license JSON use any property casing and carry numbers as quoted strings, so
            // "5" and 5 both read into a numeric property.
            m_JsonSerializerOptions = new JsonSerializerOptions
            {
                NumberHandling = JsonNumberHandling.AllowReadingFromString,                
                PropertyNameCaseInsensitive = true
            };

            // Enum values are read from their names; the true argument also accepts plain integer
            // values, and the null naming policy means names must match the enum members.
            m_JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter(null, true));

            // The options are built before this check, so a null string still throws
            // ArgumentNullException, only after that work.
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            m_ConnectionString = connectionString;
        }

        ///<inheritdoc/>
        public void Update(McConnectionsData value, McConnectionsDataColumns ignoreColumns)
        {
            // Update sends no record of its own when value is null; it throws before any
            // connection is opened.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            using (var connection = new SqlConnection(m_ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_UpdateMcClientId";
                    // @Id is always sent and picks the row to change; a null Id becomes DBNull
                    // through ToDbValue.
                    command.Parameters.Add(new SqlParameter("@Id", ToDbValue(value.Id)) { SqlDbType = SqlDbType.Int });

                    // A column is sent unless its flag is set in ignoreColumns. For example, with
                    // ignoreColumns = ClientSecret, the check (ClientSecret & ClientSecret) !=
                    // ClientSecret is false, so @ClientSecret is left out and only the other five
                    // optional parameters are bound. Only these six optional fields can be sent
                    // here; GrantType, Issuer, Aliases and IsDefault are never passed by Update.
                    if ((ignoreColumns & McConnectionsDataColumns.ConnectionName) != McConnectionsDataColumns.ConnectionName)
                        command.Parameters.Add(new SqlParameter("@ConnectionName", ToDbValue(value.ConnectionName)) { SqlDbType = SqlDbType.NVarChar });
                    if ((ignoreColumns & McConnectionsDataColumns.AccessUrl) != McConnectionsDataColumns.AccessUrl)
                        command.Parameters.Add(new SqlParameter("@AccessUrl", ToDbValue(value.AccessUrl)) { SqlDbType = SqlDbType.NVarChar });
                    if ((ignoreColumns & McConnectionsDataColumns.LocalAccessUrl) != McConnectionsDataColumns.LocalAccessUrl)
                        command.Parameters.Add(new SqlParameter("@LocalAccessUrl", ToDbValue(value.LocalAccessUrl)) { SqlDbType = SqlDbType.NVarChar });
                    if ((ignoreColumns & McConnectionsDataColumns.ClientId) != McConnectionsDataColumns.ClientId)
                        command.Parameters.Add(new SqlParameter("@ClientId", ToDbValue(value.ClientId)) { SqlDbType = SqlDbType.NVarChar });
                    if ((ignoreColumns & McConnectionsDataColumns.ClientSecret) != McConnectionsDataColumns.ClientSecret)
                        command.Parameters.Add(new SqlParameter("@ClientSecret", ToDbValue(value.ClientSecret)) { SqlDbType = SqlDbType.NVarChar });
                    if ((ignoreColumns & McConnectionsDataColumns.McVersion) != McConnectionsDataColumns.McVersion)
                        command.Parameters.Add(new SqlParameter("@McVersion", ToDbValue(value.McVersion)) { SqlDbType = SqlDbType.NVarChar });

                    // The row count the server reports is discarded, so the caller gets no sign of
                    // whether a row matched the id.
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <inheritdoc />
        public async Task<int> UpdateAsync(McConnectionsData value, Guid userId, McConnectionsDataColumns ignoreColumns)
        {
            // The 1 is always replaced by the result of ExecuteNonQueryAsync; a thrown exception
            // leaves the method without returning it.
            var status = 1;
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            using (var connection = new SqlConnection(m_ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "conf_UpdateMcConnection";
                    // CommandTimeout is in seconds, so this procedure may run up to five minutes
                    // instead of the 30-second default.
                    command.CommandTimeout = 300;
                    // The whole record, including ClientSecret and any other properties the type
                    // serializes, travels as one JSON string; ignoreColumns is not used on this
                    // path, so the procedure receives every field.
                    var settings = JsonSerializer.Serialize(value);
                    // Parameter names are given without "@", and AddWithValue infers the SQL types
                    // from the values: uniqueidentifier for the Guid and nvarchar for the JSON
                    // string.
                    command.Parameters.AddWithValue("userId", userId);
                    command.Parameters.AddWithValue("settings", settings);
                    status = await command.ExecuteNonQueryAsync();
                }
            }

            // The value is the affected-row count the server reports for the procedure, not a
            // status code defined here.
            return status;
        }

        ///<inheritdoc/>
        public void Insert(McConnectionsData value)
        {
            // The null check comes before opening the connection, so a null record never reaches
            // the database.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            using (var connection = new SqlConnection(m_ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_AddMcClientId";
                    // Unlike Update, every field is bound here, and nulls become DBNull through
                    // ToDbValue so the procedure sees SQL NULL for missing optional values.
                    command.Parameters.Add(new SqlParameter("@ConnectionName", ToDbValue(value.ConnectionName)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@AccessUrl", ToDbValue(value.AccessUrl)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@LocalAccessUrl", ToDbValue(value.LocalAccessUrl)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@ClientId", ToDbValue(value.ClientId)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@ClientSecret", ToDbValue(value.ClientSecret)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@GrantType", ToDbValue(value.GrantType)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Issuer", ToDbValue(value.Issuer)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Aliases", ToDbValue(value.Aliases)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@McVersion", ToDbValue(value.McVersion)) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@IsDefault", ToDbValue(value.IsDefault)) { SqlDbType = SqlDbType.Bit });
                    // @Id is bound InputOutput with no value set; the procedure writes the new key
                    // into it, and it is read back only after ExecuteNonQuery completes.
                    var outParam = new SqlParameter("@Id", SqlDbType.Int)
                    {
                        Size = int.MaxValue,
                        Direction = ParameterDirection.InputOutput
                    };
                    command.Parameters.Add(outParam);
                    command.ExecuteNonQuery();
                    // Copies the generated key into the caller's object, so after Insert returns,
                    // value.Id identifies the stored row.
                    value.Id = (int)ToDbValue(outParam.Value);
                }
            }
        }

        /// <inheritdoc />
        public async Task<int> InsertAsync(McConnectionsData value, Guid userId, string mcLicense)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // As in UpdateAsync, this starting value is overwritten by the reported row count on
            // every path that returns.
            var status = 1;
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "conf_CreateMcConnection";
                    command.CommandTimeout = 300;
                    var settings = JsonSerializer.Serialize(value);
                    command.Parameters.AddWithValue("userId", userId);
                    command.Parameters.AddWithValue("settings", settings);
                    // The license text is passed through unchanged as a third parameter; its type
                    // is inferred from the string by AddWithValue.
                    command.Parameters.AddWithValue("licenseInfo", mcLicense);
                    status = await command.ExecuteNonQueryAsync();
                }
            }

            return status;
        }

        /// <inheritdoc />
        public void Delete(int? id)
        {
            // Delete discards the reported row count; DeleteAsync runs the same procedure and
            // returns it.
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_DeleteMcConnection";
                    command.CommandTimeout = 300;
                    // A null id is bound as DBNull by ToDbValue, and the parameter has no explicit
                    // SqlDbType, so its type is inferred from the boxed value.
                    command.Parameters.Add(new SqlParameter("@id", ToDbValue(id)));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <inheritdoc />
        public async Task<int> DeleteAsync(int? id)
        {
            // Replaced by the server's reported count once the procedure runs; that count is what
            // the caller receives.
            var deletedRows = 1;
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_DeleteMcConnection";
                    command.CommandTimeout = 300;
                    command.Parameters.Add(new SqlParameter("@id", ToDbValue(id)));
                    deletedRows = await command.ExecuteNonQueryAsync();
                }
            }

            return deletedRows;
        }

        ///<inheritdoc/>
        public ICollection<McConnectionsData> GetAll()
        {
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // With no filter parameter, the query procedure is called bare; GetAll returns
                    // whatever rows it yields, or an empty list if none.
                    command.CommandText = "im_GetMcConnection";
                    var result = new List<McConnectionsData>();
                    using (var dr = command.ExecuteReader())
                    {
                        // Column positions are looked up once before the loop, not per row;
                        // GetOrdinal throws if the result set lacks any of the expected columns.
                        var mapping = CreateOrdinalColumnMapping(dr);
                        while (dr.Read())
                        {
                            result.Add(MapReaderToObject(dr, mapping));
                        }
                    }

                    // The list is returned from inside the using blocks, so the reader, command
                    // and connection are disposed before the caller sees it.
                    return result;
                }
            }
        }

        ///<inheritdoc/>
        public async Task<IEnumerable<McConnectionsData>> GetAllAsync()
        {
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetMcConnection";
                    var result = new List<McConnectionsData>();
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        var mapping = CreateOrdinalColumnMapping(reader);
                        while (await reader.ReadAsync())
                        {
                            result.Add(MapReaderToObject(reader, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        ///<inheritdoc/>
        public McConnectionsData Get(int? id)
        {
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetMcConnection";
                    // The same query procedure is filtered by @id here, @name in the by-name
                    // methods and @isDefault in the by-default methods.
                    command.Parameters.Add(new SqlParameter("@id", ToDbValue(id)));
                    using (var reader = command.ExecuteReader())
                    {
                        var mapping = CreateOrdinalColumnMapping(reader);
                        // Only the first row is read; any further rows the procedure returns are
                        // ignored.
                        if (reader.Read())
                        {
                            return MapReaderToObject(reader, mapping);
                        }
                    }
                }
            }

            // Reached when the reader has no rows, so a missing id gives null, not an exception.
            return null;
        }

        ///<inheritdoc/>
        public async Task<McConnectionsData> GetAsync(int? id)
        {
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetMcConnection";
                    command.Parameters.Add(new SqlParameter("@id", ToDbValue(id)));
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        var mapping = CreateOrdinalColumnMapping(reader);
                        if (await reader.ReadAsync())
                        {
                            return MapReaderToObject(reader, mapping);
                        }
                    }
                }
            }

            return null;
        }

        ///<inheritdoc/>
        public ICollection<McConnectionsData> GetByConnectionName(string connectionName)
        {
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetMcConnection";
                    // A null name is bound as DBNull, so the procedure receives SQL NULL for
                    // @name.
                    command.Parameters.Add(new SqlParameter("@name", ToDbValue(connectionName)));
                    var result = new List<McConnectionsData>();
                    using (var dr = command.ExecuteReader())
                    {
                        var mapping = CreateOrdinalColumnMapping(dr);
                        while (dr.Read())
                        {
                            result.Add(MapReaderToObject(dr, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        ///<inheritdoc/>
        public ICollection<McConnectionsData> GetByIsDefault(bool? isDefault)
        {
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetMcConnection";
                    // A null isDefault is bound as DBNull; true or false are bound as the boxed
                    // bool.
                    command.Parameters.Add(new SqlParameter("@isDefault", ToDbValue(isDefault)));
                    var result = new List<McConnectionsData>();
                    using (var dr = command.ExecuteReader())
                    {
                        var mapping = CreateOrdinalColumnMapping(dr);
                        while (dr.Read())
                        {
                            result.Add(MapReaderToObject(dr, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        ///<inheritdoc/>
        public async Task<IEnumerable<McConnectionsData>> GetByConnectionNameAsync(string connectionName)
        {
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetMcConnection";
                    command.Parameters.Add(new SqlParameter("@name", ToDbValue(connectionName)));
                    var result = new List<McConnectionsData>();
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        var mapping = CreateOrdinalColumnMapping(reader);
                        while (await reader.ReadAsync())
                        {
                            result.Add(MapReaderToObject(reader, mapping));
                        }
                    }

                    return result;
                }
            }
        }

        ///<inheritdoc/>
        public async Task<IEnumerable<McConnectionsData>> GetByIsDefaultAsync(bool? isDefault)
        {
            // Any failure here, from opening the connection to mapping a row, is caught below, so
            // this method never throws to its caller.
            try
            {
                using (var connection = new SqlConnection(m_ConnectionString))
                {
                    await connection.OpenAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "im_GetMcConnection";
                        command.Parameters.Add(new SqlParameter("@isDefault", ToDbValue(isDefault)));
                        var result = new List<McConnectionsData>();
                        using (var reader = await command.ExecuteReaderAsync())
                        {
                            var mapping = CreateOrdinalColumnMapping(reader);
                            while (await reader.ReadAsync())
                            {
                                result.Add(MapReaderToObject(reader, mapping));
                            }
                        }

                        return result;
                    }
                }
            }
#pragma warning disable CA1031
            catch (Exception)
            {
                // Null means an error occurred; a successful query with no rows returns an empty
                // list instead, which callers can tell apart.
                return null;
            }
#pragma warning restore CA1031
        }

        /// <summary>
        /// To Sync MC info
        /// </summary>
        public async Task SyncMcInfo()
        {
            using (var connection = new SqlConnection(m_ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Takes no parameters and returns nothing; any error in the procedure surfaces
                    // as an exception from the awaited call.
                    command.CommandText = "im_SyncMcInfo";
                    await command.ExecuteNonQueryAsync();
                }
            }
        }
        
        #region ILicenseRepository

        /// <inheritdoc />
        public async Task<LicenseDetails> GetLicenseAsync(int? connectionId)
        {
            // The results map to three cases: parsed license JSON on success, a LicenseDetails
            // carrying only an error status on a SqlException, and null on any other failure.
            try
            {
                using (var connection = new SqlConnection(m_ConnectionString))
                {
                    await connection.OpenAsync();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandText = "conf_GetOrCreateLicense";
                        // @mcConnectionId is sent only when a value is given; a null connectionId
                        // leaves the parameter out entirely rather than sending SQL NULL.
                        if (connectionId.HasValue)
                        {
                            command.Parameters.AddWithValue("@mcConnectionId", connectionId.Value);
                        }

                        // ExecuteScalarAsync returns the first column of the first row; "as
                        // string" yields null for DBNull, no rows, or a non-string value.
                        var serializedLicense = await command.ExecuteScalarAsync() as string;
                        // Null or empty JSON gives null; otherwise the text is parsed with
                        // m_JsonSerializerOptions, so casing, quoted numbers and enum names are
                        // accepted.
                        return string.IsNullOrEmpty(serializedLicense) ? null : JsonSerializer.Deserialize<LicenseDetails>(serializedLicense, m_JsonSerializerOptions);
                    }
                }
            }
            catch (SqlException)
            {
                // Database errors are reported to the caller as a configuration error status on an
                // otherwise empty LicenseDetails, not as an exception.
                return new LicenseDetails
                {
                    ErrorStatus = LicenseDetailErrorStatus.InvalidMcConnectionConfiguration
                };
            }

#pragma warning disable CA1031
            catch (Exception)
            {
                // Any other error, including malformed license JSON, yields null; the SqlException
                // catch must come first, because C# rejects a catch for a derived type placed
                // after one for Exception.
                return null;
            }
#pragma warning restore CA1031
        }

        /// <inheritdoc />
        public async Task UpdateLicenseAsync(int? connectionId, LicenseDetails mcLicense)
        {
            // A null license makes this a no-op, with no database call.
            if (mcLicense == null)
                return;

            // Only these nine fields are sent, so other LicenseDetails properties, such as
            // ErrorStatus, are never stored by this method.
            var licenseKeys = new
            {
                mcLicense.LicenseStartDate,
                mcLicense.LicenseEndDate,
                mcLicense.LicenseType,
                mcLicense.NumberOfUsers,
                mcLicense.LicenseSignature,
                mcLicense.MCRegistrationCode,
                mcLicense.MCInstallationId,
                mcLicense.DorriRoInstallationId,
                mcLicense.LastUpdateTime,
            };

            // Serialized with default options, so property names are those of the anonymous type,
            // which match the LicenseDetails property names.
            var license = JsonSerializer.Serialize(licenseKeys);

            using (var connection = new SqlConnection(m_ConnectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "conf_UpdateLicense";
                    command.Parameters.AddWithValue("@licenseInfo", license);
                    // As in GetLicenseAsync, a null connectionId omits @mcConnectionId instead of
                    // binding NULL.
                    if (connectionId.HasValue)
                    {
                        command.Parameters.AddWithValue("@mcConnectionId", connectionId.Value);
                    }

                    await command.ExecuteNonQueryAsync();
                }
            }
        }

        #endregion ILicenseRepository
        
        /// <summary>
        /// Builds one record from the current row, using positions resolved once by
        /// CreateOrdinalColumnMapping; the reader must already be on a row.
        /// </summary>
        private McConnectionsData MapReaderToObject(SqlDataReader reader, OrdinalColumnMapping ordinalMap)
        {
            var item = new McConnectionsData();
            // Id, IsDefault, ConnectionName, AccessUrl, ClientId, ClientSecret and GrantType are
            // cast without a DBNull check, so a NULL in any of them throws InvalidCastException.
            item.Id = (int)reader.GetValue(ordinalMap.Id);
            item.IsDefault = (bool)reader.GetValue(ordinalMap.IsDefault);
            item.ConnectionName = (string)reader.GetValue(ordinalMap.ConnectionName);
            item.AccessUrl = (string)reader.GetValue(ordinalMap.AccessUrl);
            // Optional columns are read into obj first and assigned only when not DBNull, so a
            // NULL leaves the property at whatever the new McConnectionsData holds by default.
            var obj = reader.GetValue(ordinalMap.LocalAccessUrl);
            if (obj != DBNull.Value)
                item.LocalAccessUrl = (string)obj;
            item.ClientId = (string)reader.GetValue(ordinalMap.ClientId);
            item.ClientSecret = (string)reader.GetValue(ordinalMap.ClientSecret);
            item.GrantType = (string)reader.GetValue(ordinalMap.GrantType);
            obj = reader.GetValue(ordinalMap.Issuer);
            if (obj != DBNull.Value)
                item.Issuer = (string)obj;
            obj = reader.GetValue(ordinalMap.Aliases);
            if (obj != DBNull.Value)
                item.Aliases = (string)obj;
            obj = reader.GetValue(ordinalMap.McVersion);
            if (obj != DBNull.Value)
                item.McVersion = (string)obj;
            obj = reader.GetValue(ordinalMap.DbServer);
            if (obj != DBNull.Value)
                item.DbServer = (string)obj;
            obj = reader.GetValue(ordinalMap.DbName);
            if (obj != DBNull.Value)
                item.DbName = (string)obj;
            obj = reader.GetValue(ordinalMap.DbUser);
            if (obj != DBNull.Value)
                item.DbUser = (string)obj;
            obj = reader.GetValue(ordinalMap.DbPwd);
            if (obj != DBNull.Value)
                item.DbPwd = (string)obj;
            // License dates are taken as strings, so these columns must hold text; a date-typed
            // column value would fail the cast.
            obj = reader.GetValue(ordinalMap.LicenseStartDate);
            if (obj != DBNull.Value)
                item.LicenseStartDate = (string)obj;
            obj = reader.GetValue(ordinalMap.LicenseEndDate);
            if (obj != DBNull.Value)
                item.LicenseEndDate = (string)obj;
            obj = reader.GetValue(ordinalMap.McRegistrationCode);
            if (obj != DBNull.Value)
                item.McRegistrationCode = (string)obj;
            return item;
        }

        /// <summary>
        /// Turns a sequence of ints into a one-column table named Id that allows no nulls. For
        /// example, [3, 7, 3] gives three rows: duplicates are kept, and input order is preserved.
        /// </summary>
        private DataTable CreateDataTableFromPrimitiveCollection(IEnumerable<int> data)
        {
            var dt = new DataTable();
            var column = new DataColumn("Id", typeof(int))
            {
                AllowDBNull = false
            };
            dt.Columns.Add(column);

            foreach (var item in data)
            {
                var row = dt.NewRow();
                row["Id"] = item;
                dt.Rows.Add(row);
            }

            return dt;
        }

        /// <summary>
        /// Maps CLR values to ADO.NET parameter values in order: DateTime.MinValue becomes DBNull,
        /// null becomes DBNull, DBNull becomes null, and anything else is returned as is. For
        /// example, a null int? id becomes DBNull, while 5 stays 5.
        /// </summary>
        private static object ToDbValue(object value)
        {
            // The DateTime check comes first, so an unset DateTime field, whose default is
            // MinValue, is stored as SQL NULL rather than as that date.
            if (value is DateTime && (DateTime)value == DateTime.MinValue)
            {
                return DBNull.Value;
            }
            if (value == null)
            {
                return DBNull.Value;
            }
            // Reverses the mapping for values coming back from the database, such as an output
            // parameter, turning DBNull into a CLR null.
            if (value == DBNull.Value)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Every reader method calls this once per result set before reading rows; any column name
        /// missing from the result set throws IndexOutOfRangeException.
        /// </summary>
        private static OrdinalColumnMapping CreateOrdinalColumnMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping
            {
                Id = reader.GetOrdinal("Id"),
                IsDefault = reader.GetOrdinal("IsDefault"),
                ConnectionName = reader.GetOrdinal("ConnectionName"),
                AccessUrl = reader.GetOrdinal("AccessUrl"),
                LocalAccessUrl = reader.GetOrdinal("LocalAccessUrl"),
                ClientId = reader.GetOrdinal("ClientId"),
                ClientSecret = reader.GetOrdinal("ClientSecret"),
                GrantType = reader.GetOrdinal("GrantType"),
                Issuer = reader.GetOrdinal("Issuer"),
                Aliases = reader.GetOrdinal("Aliases"),
                McVersion = reader.GetOrdinal("McVersion"),
                DbServer = reader.GetOrdinal("DbServer"),
                DbName = reader.GetOrdinal("DbName"),
                DbUser = reader.GetOrdinal("DbUser"),
                DbPwd = reader.GetOrdinal("DbPwd"),
                LicenseStartDate = reader.GetOrdinal("LicenseStartDate"),
                LicenseEndDate = reader.GetOrdinal("LicenseEndDate"),
                McRegistrationCode = reader.GetOrdinal("McRegistrationCode"),
            };
        }

        /// <summary>
        /// Plain holder for column positions, filled by CreateOrdinalColumnMapping and read by
        /// MapReaderToObject; each field is a zero-based ordinal in the current result set.
        /// </summary>
        internal class OrdinalColumnMapping
        {
            public int Id;
            public int IsDefault;
            public int ConnectionName;
            public int AccessUrl;
            public int LocalAccessUrl;
            public int ClientId;
            public int ClientSecret;
            public int GrantType;
            public int Issuer;
            public int Aliases;
            public int McVersion;
            public int DbUser;
            public int DbPwd;
            public int DbServer;
            public int DbName;
            public int LicenseStartDate;
            public int LicenseEndDate;
            public int McRegistrationCode;
        }
    }
}
