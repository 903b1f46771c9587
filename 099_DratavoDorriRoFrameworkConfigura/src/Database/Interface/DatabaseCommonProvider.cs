/*
 * Reads and writes version strings kept as database-level extended properties in SQL Server, and
 * reports which server and database roles the connecting login holds. Every method opens its own
 * SqlConnection from the stored connection string and disposes it before returning, so an instance
 * keeps no open connection and shares only two readonly strings. Version reads look up
 * sys.extended_properties by name and return the fallback version when no row exists.
 * SetMigrationVersion first checks whether the migration property exists, then calls either the
 * add or the update system procedure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Framework.Configuration.Database.Interface
{
    /// <summary>
    /// Implements IDatabaseCommonProvider against SQL Server catalog views and system stored
    /// procedures.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DatabaseCommonProvider : IDatabaseCommonProvider
    {
        /// <summary>
        /// Fixed extended-property name for the migration version, independent of the constructor's
        /// prefix; read by GetMigrationVersion and written by SetMigrationVersion.
        /// </summary>
        private const string MigrationPropertyName = "DatabaseMigrationVersion";

        /// <summary>
        /// Returned by every version read when the requested property has no row, so a missing
        /// property yields this value instead of null.
        /// </summary>
        private const string FallbackVersion = "0.5.0.0";

        private readonly string connectionString;
        /// <summary>
        /// Full name of the database version property, built once from the prefix; the default for
        /// GetDatabaseVersion and the only name GetDatabaseVersionAsync reads.
        /// </summary>
        private readonly string dbVersionPropertyName;

        public DatabaseCommonProvider(string connectionString, string versionFieldPrefix)
        {
            // IsNullOrEmpty means an empty string is also reported as ArgumentNullException.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            if (string.IsNullOrEmpty(versionFieldPrefix))
            {
                throw new ArgumentNullException(nameof(versionFieldPrefix));
            }

            this.connectionString = connectionString;

            // For example, a prefix of "Core" gives the property name "Core_Version".
            this.dbVersionPropertyName = versionFieldPrefix + "_Version";
        }

        /// <summary>
        /// Gets the database version.
        /// </summary>
        /// <param name="versionFieldName">Name of the version field.</param>
        /// <returns>Database version.</returns>
        public string GetDatabaseVersion(string versionFieldName = null)
        {
            // A null argument falls back to the prefixed name; any other value reads that property
            // name instead.
            versionFieldName ??= dbVersionPropertyName;

            string version = FallbackVersion;

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // class_desc='DATABASE' restricts the search to properties on the database itself,
                // not on schemas, tables or columns.
                using (var cmd = new SqlCommand("SELECT [value] FROM sys.extended_properties WHERE class_desc='DATABASE' AND [name]=@VersionFieldName", connection))
                {
                    // The name is sent as a parameter rather than concatenated into the SQL text.
                    cmd.Parameters.AddWithValue("@VersionFieldName", versionFieldName);

                    using (var reader = cmd.ExecuteReader())
                    {
                        // With no matching row the fallback stays in place; otherwise only the
                        // first row's value is read.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            version = reader.GetString(0);
                        }
                    }
                }
            }

            return version;
        }

        /// <summary>
        /// Gets the database migration version.
        /// </summary>
        /// <returns>Database Version.</returns>
        public string GetMigrationVersion()
        {
            // Same lookup as GetDatabaseVersion, but always for the fixed migration property name.
            string version = FallbackVersion;

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var cmd = new SqlCommand("SELECT [value] FROM sys.extended_properties WHERE class_desc='DATABASE' AND [name]=@VersionFieldName", connection))
                {
                    cmd.Parameters.AddWithValue("@VersionFieldName", MigrationPropertyName);

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            version = reader.GetString(0);
                        }
                    }
                }
            }

            return version;
        }

        public async Task<string> GetDatabaseVersionAsync()
        {
            // Unlike the synchronous method there is no name parameter, so this always reads the
            // prefixed version property.
            string result = FallbackVersion;

            using (var connection = new SqlConnection(connectionString))
            {
                await connection.OpenAsync();

                string statement = "SELECT [value] FROM sys.extended_properties WHERE class_desc='DATABASE' AND [name]=@VersionFieldName";

                using (var command = new SqlCommand(statement, connection))
                {
                    command.Parameters.AddWithValue("@VersionFieldName", dbVersionPropertyName);

                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        if (reader.HasRows)
                        {
                            await reader.ReadAsync();
                            result = reader.GetString(0);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the migration version.
        /// </summary>
        /// <param name="version">The version.</param>
        public void SetMigrationVersion(string version)
        {
            // sys.sp_addextendedproperty fails if the property already exists and
            // sys.sp_updateextendedproperty fails if it does not, so the existence check selects
            // the call that applies; each step opens its own connection.
            if (MigrationVersionExists())
            {
                UpdateMigrationVersion(version);
            }
            else
            {
                AddMigrationVersion(version);
            }
        }

        /// <summary>
        /// Gets the permissions.
        /// </summary>
        /// <returns>List of Permissions.</returns>
        public IReadOnlyDictionary<string, bool> GetPermissions()
        {
            // InitialCatalog comes from the connection string, so "Initial Catalog=Sales" gives
            // "Sales", which is passed to HAS_PERMS_BY_NAME as the database to check.
            var builder = new SqlConnectionStringBuilder(connectionString);
            var dbName = builder.InitialCatalog;
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var cmd = connection.CreateCommand())
                {
                    // The role functions report membership for the login and user of this
                    // connection, and HAS_PERMS_BY_NAME checks EXECUTE permission on the whole
                    // database.
                    cmd.CommandText =
                        @"SELECT 
	            IS_SRVROLEMEMBER('sysadmin') [IS_SYSADMIN],
	            IS_SRVROLEMEMBER('dbcreator') [IS_DBCREATOR],
	            IS_ROLEMEMBER('db_datareader') [IS_DATAREADER],
	            IS_ROLEMEMBER('db_datawriter') [IS_DATAWRITER],
	            HAS_PERMS_BY_NAME(@DBNAME, 'DATABASE', 'EXECUTE') [CAN_EXEC_ALL]";

                    cmd.Parameters.AddWithValue("@DBNAME", dbName);
                    using (var reader = cmd.ExecuteReader())
                    {
                        // The query has no FROM clause and yields a single row, so the else branch
                        // is reached only when the read returns nothing.
                        if (reader.Read())
                        {
                            // Each column is cast to int and compared with 1, so 1 becomes true
                            // and 0 becomes false.
                            return new Dictionary<string, bool>
                            {
                                ["isSysAdmin"] = (int)reader["IS_SYSADMIN"] == 1,
                                ["isDbCreator"] = (int)reader["IS_DBCREATOR"] == 1,
                                ["isDataReader"] = (int)reader["IS_DATAREADER"] == 1,
                                ["isDataWriter"] = (int)reader["IS_DATAWRITER"] == 1,
                                ["canExecuteSp"] = (int)reader["CAN_EXEC_ALL"] == 1
                            };
                        }
                        else
                        {
                            // The message comes from a resource string with the database name
                            // inserted.
                            throw new InvalidOperationException(string.Format(
                                CultureInfo.CurrentCulture,
                                Properties.Resources.Error_FailedToObtainDatabasePermissions,
                                dbName));
                        }
                    }
                }
            }
        }

        private void AddMigrationVersion(string version)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // Passing only @name and @value, with no level parameters, attaches the property
                // to the current database.
                using (var command = new SqlCommand("sys.sp_addextendedproperty", connection))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("@name", MigrationPropertyName);
                    command.Parameters.AddWithValue("@value", version);

                    command.ExecuteNonQuery();
                }
            }
        }

        private void UpdateMigrationVersion(string version)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // Overwrites the existing database-level migration property; reached only after
                // MigrationVersionExists returned true.
                using (var command = new SqlCommand("sys.sp_updateextendedproperty", connection))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("@name", MigrationPropertyName);
                    command.Parameters.AddWithValue("@value", version);

                    command.ExecuteNonQuery();
                }
            }
        }

        private bool MigrationVersionExists()
        {
            var exists = false;

            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                var statement = "SELECT [value] FROM sys.extended_properties WHERE class_desc='DATABASE' AND [name]=@propertyName";

                using (var cmd = new SqlCommand(statement, connection))
                {
                    cmd.Parameters.AddWithValue("@propertyName", MigrationPropertyName);

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Only whether a row came back matters; the value itself is not read.
                        exists = reader.HasRows;
                    }
                }
            }

            return exists;
        }
    }
}
