using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using Dratavo.DorriRo.LocationService.Database.Access.Core;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Configuration
{
    /// <summary>
    /// Extension methods for easier integration of the server configuration.
    /// </summary>
    public static class ServerConfiguration
    {
        /// <summary>
        /// Adds the DorriRo specific configuration to the host.
        /// </summary>
        /// <param name="configurationBuilder">The total configuration builder for the host.</param>
        /// <param name="logger">(Optional) Logger used by ConfigurationBuilder while it's being built.</param>
        public static void AddConfiguration(this IConfigurationBuilder configurationBuilder, Serilog.ILogger? logger = null)
        {
            // The adapter source is added before the database source, so database values override
            // adapter values for the same key.
            configurationBuilder.Add(new DorriRoConfigAdapter());
            configurationBuilder.AddDatabase(logger: DefaultLogger<IConfigurationSource>(logger));
        }

        /// <summary>
        /// The passed logger only acts as a switch; the factory is built over the global
        /// Log.Logger, and without a logger the database source gets null.
        /// </summary>
        private static ILogger<T>? DefaultLogger<T>(Serilog.ILogger? logger)
            => logger is null ? null : new LoggerFactory().AddSerilog(Log.Logger).CreateLogger<T>();
    }
}
