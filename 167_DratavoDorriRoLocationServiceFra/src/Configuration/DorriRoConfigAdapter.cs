using Microsoft.Extensions.Configuration;
using System.Configuration;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

/// <summary>
/// Provides a configuration adapter that loads connection strings from the legacy .NET config file and exposes them as
/// configuration source for compatibility with the new configuration system.
/// </summary>
/// <remarks>DorriRoConfigAdapter enables applications to migrate from the legacy configuration model to the new
/// IConfiguration-based infrastructure without losing access to existing connection strings. It implements both
/// IConfigurationProvider and IConfigurationSource, allowing it to participate in the configuration pipeline. Thread
/// safety is not guaranteed; use from a single thread or synchronize access as needed.</remarks>
public class DorriRoConfigAdapter : ConfigurationProvider, IConfigurationSource
{
    /// <summary>
    /// Loads configuration data from the application's connection strings into the configuration data store.
    /// </summary>
    /// <remarks>This method retrieves all available connection strings from the application's configuration
    /// manager and stores them in the configuration data using keys prefixed with "ConnectionStrings:". This ensures
    /// that connection strings are accessible via the standard configuration API.</remarks>
    public override void Load()
    {
        foreach (ConnectionStringSettings connectionString in System.Configuration.ConfigurationManager.ConnectionStrings)
        {
            // Keys follow the ConnectionStrings:name form, so GetConnectionString(name) finds
            // them. A later entry with the same name overwrites an earlier one.
            Data[$"ConnectionStrings:{connectionString.Name}"] = connectionString.ConnectionString;
        }
    }

    /// <summary>
    /// Returns this instance as the configuration provider for the specified configuration builder.
    /// </summary>
    /// <param name="builder">The configuration builder requesting the provider.</param>
    /// <returns>The current instance, which acts as its own configuration provider.</returns>
    public IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        // Returning itself means adding the same instance to several builders shares one Data
        // store between them.
        return this;
    }
}
