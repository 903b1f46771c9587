/*
 * Reads, adds and removes client rows in SQL Server through three stored procedures. Each call
 * opens and disposes its own connection. Insert sends the domain name and grant type, then copies
 * the generated key back into the object it was given. Delete sends only the key. GetAll and
 * GetAllAsync run the same read procedure, resolve column positions once with
 * GetOrdinalColumnMapping, then map each row with ReadLine. Null arguments are passed through
 * CheckValue, which turns them into DBNull.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.DataAccess.Model;

namespace Dratavo.DorriRo.Framework.DataAccess.Providers.Ado
{
    public sealed class ClientsDataProvider : IClientsDataProvider
    {
        /// <summary>
        /// The max length of the DomainName property.
        /// </summary>
        public const int DomainNameMaxLength = 1024;
        /// <summary>
        /// The max length of the GrantType property.
        /// </summary>
        public const int GrantTypeMaxLength = 32;
        /// <summary>
        /// The connection string is the only per-instance state, because every method creates and
        /// disposes its own SqlConnection.
        /// </summary>
        private readonly string _connectionString;

        public ClientsDataProvider(string connectionString)
        {
            // A null connection string is rejected at construction, not at the first database
            // call.
            _connectionString = connectionString ?? throw new ArgumentNullException("connectionString");
        }

        public void Insert(ClientsData value)
        {
            if (value == null) throw new ArgumentNullException("value");
                        
            using (var con = new SqlConnection(_connectionString))
            { 
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "im_AddClient";
                    // Both strings are sent as NVarChar with no size set, and a null DomainName or
                    // GrantType becomes DBNull through CheckValue.
                    cmd.Parameters.Add(new SqlParameter("@domainName", CheckValue(value.DomainName)) { SqlDbType = System.Data.SqlDbType.NVarChar });
                    cmd.Parameters.Add(new SqlParameter("@grantType", CheckValue(value.GrantType)) { SqlDbType = System.Data.SqlDbType.NVarChar });
                    var id = new SqlParameter("@id",System.Data.SqlDbType.Int) { Size = Int32.MaxValue} ;
                    id.Direction = System.Data.ParameterDirection.Output;
                    
                    cmd.Parameters.Add(id);

                    cmd.ExecuteNonQuery();
                    // The output parameter only holds the key after ExecuteNonQuery has run, so
                    // the key is written into the caller's object instead of being returned.
                    value.Id = (Int32) id.Value;
                }
            }
        }

        public void Delete(Int32? id)
        {            
            using (var con = new SqlConnection(_connectionString))
            { 
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "im_DeleteClient";
                    // A null id goes through CheckValue, so Delete(null) sends @id as NULL to the
                    // procedure.
                    cmd.Parameters.Add(new SqlParameter("@id", CheckValue(id)));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public ICollection<ClientsData> GetAll()
        {                 
            using (var connection = new SqlConnection(_connectionString))
            { 
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "im_GetClient";
                    // Rows are buffered into this list before the connection is disposed, so the
                    // result stays usable afterwards, and an empty result set gives an empty list
                    // rather than null.
                    var list = new List<ClientsData>();
                    using (var reader = command.ExecuteReader())
                    {
                        // Column positions are looked up by name once, before any row is read, and
                        // GetOrdinal throws if the procedure returns no column with that name.
                        OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);
                        while (reader.Read())
                        {
                            list.Add(ReadLine(reader, mapping));
                        }
                    }
                    return list;               
                }
            }
        }

        public async Task<IEnumerable<ClientsData>> GetAllAsync()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    command.CommandText = "im_GetClient";
                    var result = new List<ClientsData>();
                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        OrdinalColumnMapping mapping = GetOrdinalColumnMapping(reader);
                        // This follows the same flow as GetAll but awaits the open, the execute
                        // and each row read, while ReadLine itself stays synchronous.
                        while (await reader.ReadAsync())
                        {
                            result.Add(ReadLine(reader, mapping));
                        }
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Builds one ClientsData from the current row using the mapped positions, so the column
        /// order in the result set does not matter.
        /// </summary>
        private ClientsData ReadLine (SqlDataReader reader, OrdinalColumnMapping mapping) 
        {
            return new ClientsData
            {
                Id = (Int32) reader.GetValue(mapping.Id),
                DomainName = (String) reader.GetValue(mapping.DomainName),
                GrantType = (String) reader.GetValue(mapping.GrantType),
            };
        }
        /// <summary>
        /// Maps .NET values to database values: null and DateTime.MinValue become DBNull, DBNull
        /// becomes null, and every other value passes through unchanged.
        /// </summary>
        private static Object CheckValue(Object value)
        {
            if (value is DateTime && (DateTime) value == DateTime.MinValue) return DBNull.Value;
            if (value == null) return DBNull.Value;
            if (value == DBNull.Value) return null;
            return value;
        }
        private static OrdinalColumnMapping GetOrdinalColumnMapping(SqlDataReader reader)
        {
            return new OrdinalColumnMapping 
            {
                Id = reader.GetOrdinal("Id"),
                DomainName = reader.GetOrdinal("DomainName"),
                GrantType = reader.GetOrdinal("GrantType"),
            };
        }
        /// <summary>
        /// Holds the reader column index for each ClientsData property, resolved once per result
        /// set.
        /// </summary>
        internal class OrdinalColumnMapping 
        {
            public Int32 Id;
            public Int32 DomainName;
            public Int32 GrantType;
        }
    }
}
