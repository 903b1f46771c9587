namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.Configuration;
    using System.Data.Common;
    using System.Globalization;
    using System.Threading.Tasks;
    using Microsoft.Data.SqlClient;
    using Dratavo.DorriRo.Framework.Client.Models;
    using Dratavo.DorriRo.Framework.RestApi.Properties;

    /// <summary>
    /// Checks that a database of the service can be opened: healthy when it opens, unhealthy with
    /// the error otherwise. A connection string given to <see cref="Test"/> is checked instead of
    /// the service's own one.
    /// </summary>
    public class DatabaseHealthCheck : IHealthCheck
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseHealthCheck"/> class.
        /// </summary>
        /// <param name="namedConnectionString">The service's connection string of the database.</param>
        /// <param name="databasePrefixOverride">Text put before the database name of the connection strings; null for none.</param>
        /// <param name="connectionFactory">Creates the connection to open; null for a SQL Server connection.</param>
        /// <param name="name">The name the results carry; null for the connection string's name.</param>
        public DatabaseHealthCheck(ConnectionStringSettings namedConnectionString, string databasePrefixOverride, Func<string, DbConnection> connectionFactory, string name)
        {
            this.NamedConnectionString = namedConnectionString ?? throw new ArgumentNullException(nameof(namedConnectionString));
            this.DatabasePrefixOverride = databasePrefixOverride;
            this.ConnectionFactory = connectionFactory ?? (connectionString => new SqlConnection(connectionString));
            this.Name = name ?? namedConnectionString.Name;
        }

        /// <inheritdoc/>
        public string Type => "database";

        private ConnectionStringSettings NamedConnectionString { get; }

        private string DatabasePrefixOverride { get; }

        private Func<string, DbConnection> ConnectionFactory { get; }

        private string Name { get; }

        /// <inheritdoc/>
        public async Task<HealthCheckResult> Test(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = string.IsNullOrEmpty(connectionString) ? this.NamedConnectionString.ConnectionString : connectionString };
            if (!string.IsNullOrEmpty(this.DatabasePrefixOverride) && builder.TryGetValue("Initial Catalog", out var database))
            {
                builder["Initial Catalog"] = this.DatabasePrefixOverride + database;
            }

            var result = new HealthCheckResult { Type = this.Type, Name = this.Name };
            try
            {
                using (var connection = this.ConnectionFactory(builder.ConnectionString))
                {
                    await connection.OpenAsync();
                }

                result.Status = HealthStatus.Healthy;
                result.Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_Database_OK, this.Name);
            }
            catch (Exception e) when (e is DbException || e is InvalidOperationException || e is ArgumentException)
            {
                result.Status = HealthStatus.Unhealthy;
                result.Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_Database_Error, this.Name, e.Message);
            }

            return result;
        }
    }
}
