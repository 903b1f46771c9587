/*
 * Builds the server's configuration once, on the first call to Get, and sets the JWT signing key
 * as a side effect of that build. The lazy factory turns three named connection strings into an
 * in-memory GlobalConfiguration, then loads appconfig.json as AppConfiguration, and only then
 * calls ServiceSecret. A failure in any step aborts the build, and because the Lazy uses its
 * default thread-safety mode, that exception is cached and rethrown on every later Get.
 */
using System.Text;

using Ida.Server.Logging;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;

using Dratavo.DorriRo.Framework.Core.Configuration;

using Landanix.Shared;

namespace Ida.Server.Common;

/// <summary>
/// Configuration service class.
/// </summary>
internal sealed class ConfigurationService : IConfigurationService
{
    private static readonly ILogger Logger = ApplicationLogging.CreateLogger<ConfigurationService>();
    private readonly Lazy<Configuration> _configuration = new(() =>
    {
        var configuration = new Configuration();

        try
        {
            var managedConfiguration = new Dratavo.DorriRo.Framework.Core.Configuration.ConfigurationManager();
            var insightCookConnectionString = managedConfiguration.ConnectionStrings["InsightCookDatabaseConnection"];
            var systemConnectionString = managedConfiguration.ConnectionStrings["SystemDatabaseConnection"];
            var chatConnectionString = managedConfiguration.ConnectionStrings["ChatDatabaseConnection"];
            // These keys are the names later readers look up. For example,
            // MellerexConfigurationProvider reads im_sqlConnectionString, which here holds the
            // SystemDatabaseConnection string.
            var databaseConfig = new Dictionary<string, string>
            {
                { "sqlConnectionString", insightCookConnectionString.ConnectionString },
                { "im_sqlConnectionString", systemConnectionString.ConnectionString },
                { "chat_sqlConnectionString", chatConnectionString.ConnectionString }
            };
            configuration.GlobalConfiguration = new ConfigurationBuilder().AddInMemoryCollection(databaseConfig)
                .Build();
        }
        catch (Exception ex)
        {
            throw new Exception("Error in retrieving db encrypted connection string", ex);
        }

        try
        {
            // Optional is false, so a missing file throws and is rewrapped below; reloadOnChange
            // is true, so later edits to the file show up in AppConfiguration.
            configuration.AppConfiguration = new ConfigurationBuilder().AddJsonFile("appconfig.json", false, true)
                .Build();
        }
        catch (Exception ex)
        {
            throw new Exception("App config missing", ex);
        }

        // This must run after GlobalConfiguration is set, because ServiceSecret reads
        // sqlConnectionString from it.
        string tokenSigningSecret = ServiceSecret(configuration);
        JwtSecurityTokenHelpers.JwtSigningKey = new SymmetricSecurityKey(
            Encoding.UTF8.GetBytes(tokenSigningSecret));

        return configuration;
    });

    /// <inheritdoc />
    public Configuration Get() => _configuration.Value;

    private static string ServiceSecret(Configuration configuration)
    {
        string connectionString = configuration.GlobalConfiguration["sqlConnectionString"];
        var secret = string.Empty;
        try
        {
            using var connection = new SqlConnection(connectionString);
            connection.Open();
            using var command = new SqlCommand("landanix_GetServiceSecret", connection);
            command.CommandType = System.Data.CommandType.StoredProcedure;
            // Only the first column of the first row is used; no rows, a database null or a
            // non-string value all leave secret null, which the return turns into an empty string.
            secret = command.ExecuteScalar() as string;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error querying jwt service secret from db");
            throw;
        }

        return secret ?? string.Empty;
    }
}
