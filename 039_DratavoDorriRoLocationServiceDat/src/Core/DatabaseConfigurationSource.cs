/*
 * Loads configuration key-value pairs for one provider name from the
 * ServiceInstancesConfigurations table. AddDatabase registers them as the first, lowest-priority
 * source. The adapter is both the source and the provider, so Build returns the same instance, and
 * its Load runs the query. Keys that use comma or semicolon separators become colon paths.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LocationService.Database.Access.Core;

/// <summary>
/// Configuration adapter
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Configuration Adapter is tested in BDD")] 
internal sealed class DatabaseConfigAdapter : ConfigurationProvider, IConfigurationSource
{
    internal const string DefaultApiDescriptionProvider = "App";

    private static readonly char[] Delimiters = [ ':', ',', ';' ];

    private string? ConnectionString { get; }
    private string Provider { get; }
    private ILogger<IConfigurationSource>? Logger { get; }

    internal DatabaseConfigAdapter(
        IConfiguration configuration,
        string? provider,
        ILogger<IConfigurationSource>? logger)
    {
        ConnectionString = configuration.GetConnectionString("LocationService");
        // Trims the name, removes a trailing Settings suffix without regard to case, and falls
        // back to App when the result is blank. For example, " CameraSettings " becomes Camera,
        // while null or "Settings" becomes App.
        provider = provider?.Trim() ?? "";
        if (provider.EndsWith("Settings", StringComparison.OrdinalIgnoreCase))
        {
            provider = provider[..^"Settings".Length].Trim();
        }
        Provider = string.IsNullOrWhiteSpace(provider) ? DefaultApiDescriptionProvider : provider;
        Logger = logger;
    }

    public override void Load()
    {
        // Without a connection string no query runs, the error is only logged, and Data stays as
        // it was.
        if (ConnectionString == null)
        {
            Logger?.LogError("Configuration failed to read from database, no connection string found for provider {Provider}", Provider);
        }
        else
        {
            try
            {
                using var connection = new SqlConnection(ConnectionString);
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = @"SELECT [Id],
       [Value]
  FROM [dbo].[ServiceInstancesConfigurations]
 WHERE [Provider] = @prm_Provider ";

                command.Parameters.Add("@prm_Provider", SqlDbType.NVarChar).Value = Provider;

                using var reader = command.ExecuteReader();

                // Data is cleared only after the reader opens, so a failure while connecting keeps
                // the earlier values. A failure while reading leaves only the rows set so far.
                Data.Clear();

                while (reader.Read())
                {
                    var key = Convert.ToString(reader[0], global::System.Globalization.CultureInfo.InvariantCulture);
                    var value = Convert.ToString(reader[1], global::System.Globalization.CultureInfo.InvariantCulture);
                    // Blank keys are skipped. A later row with the same adjusted key overwrites an
                    // earlier one, and keys differing only in separators or spacing collapse, so
                    // "a, b" and "a:b" both become "a:b".
                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        Set(AdjustKey(key), value);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown, so building the configuration continues
                // with the other sources.
                Logger?.LogError(e, 
                    "Configuration failed to read from database for provider {Provider}", Provider);
            }
        }
    }

    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return this;
    }

    // Replace : , or ; with :
    private static string AdjustKey(string key) => 
        string.Join(':', key.Split(Delimiters, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
}

/// <summary>
/// Configuration adapter Factory
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Configuration Adapter is tested in BDD")] 
public static class DatabaseConfigAdapterHelper
{
    public static IConfigurationBuilder AddDatabase(this IConfigurationBuilder builder,
        string? provider = null, ILogger<IConfigurationSource>? logger = null)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // builder.Build() reads only the sources added before this call, so the LocationService
        // connection string must come from one of them.
        var adapter = new DatabaseConfigAdapter(builder.Build(), provider, logger);

        builder.Add(adapter);
        builder.Sources.Remove(adapter); // To fix the various lists that are generated, by removing, causing a re-evaluation, this fixes it
        builder.Sources.Insert(0, adapter); // To make sure this is the first entry, because builder sources is a list save to index at this way.  Configuration file will overwrite settings here
        return builder;
    }
}
