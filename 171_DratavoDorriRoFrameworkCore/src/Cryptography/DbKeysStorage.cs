namespace Dratavo.DorriRo.Framework.Core.Cryptography
{
    using System;
    using System.Data;

    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Keeps the encryption manager's XML keys in the system database, as the global configuration property
    /// <see cref="KeysSettingName"/>.
    /// </summary>
    public class DbKeysStorage : IKeysStorage
    {
        /// <summary>
        /// Name of the global configuration property that holds the XML keys.
        /// </summary>
        public const string KeysSettingName = "EncryptionManagerKeyData";

        private readonly string connectionString;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbKeysStorage"/> class.
        /// </summary>
        /// <param name="connectionString">System database connection string.</param>
        public DbKeysStorage(string connectionString)
        {
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        /// <summary>
        /// Reads the XML keys from the system database.
        /// </summary>
        /// <returns>XML keys, or null when none are stored.</returns>
        public string ReadKeys()
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_GetGlobalConfig";

                    command.Parameters.Add(new SqlParameter("@Name", KeysSettingName) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@Encrypt", false) { SqlDbType = SqlDbType.Bit });

                    using (var dataReader = command.ExecuteReader())
                    {
                        return dataReader.Read() ? dataReader["StrValue"] as string : null;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the XML keys in the system database.
        /// </summary>
        /// <param name="keyData">XML keys to save.</param>
        public void SaveKeys(string keyData)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "im_SetGlobalConfigProperty";

                    command.Parameters.Add(new SqlParameter("@name", KeysSettingName) { SqlDbType = SqlDbType.NVarChar });
                    command.Parameters.Add(new SqlParameter("@intValue", DBNull.Value) { SqlDbType = SqlDbType.Int });
                    command.Parameters.Add(new SqlParameter("@strValue", keyData) { SqlDbType = SqlDbType.NVarChar });

                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
