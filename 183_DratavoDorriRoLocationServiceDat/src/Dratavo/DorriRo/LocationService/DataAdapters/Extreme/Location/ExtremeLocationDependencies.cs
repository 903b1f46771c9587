using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;



namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location
{
    /// <summary>
    /// Service registration extension class for Extreme Location data providers.
    /// </summary>
    public static class ExtremeLocationDependencies
    {

        /// <summary>
        /// Adds Extreme Location data provider implementation in service collection.
        /// </summary>
        /// <param name="services"> The service collection container. </param>
        public static void AddExtremeLocationDataAdapters(this IServiceCollection services)
        {

            // The adapter is registered as a singleton, so it must not capture scoped services
            // through its constructor.
            services.AddSingleton<ILocationDataAdapterInternal, ExtremeAdapter>();
            services.AddSingleton<IExtremeServiceClientFactory, ExtremeServiceClientFactory>();

            // Reuses the public helper so callers that only need the credential generator can
            // register it without the adapter and client factory.
            services.AddExtremeCredentialGenerator();

            
            
        }
        /// <summary>
        /// Adds the Extreme credential generator in service collection.
        /// </summary>
        /// <param name="services"> The service collection container. </param>
        public static void AddExtremeCredentialGenerator(this IServiceCollection services)
        {
            // One generator instance is created at registration and shared by every resolution; it
            // produces basic credentials tagged with DataProviderType.ExtremeLoc.
            services.AddSingleton<IDataProviderCredentialGenerator>(
                new BasicCredentialGenerator(DataProviderType.ExtremeLoc)
            );
        }
    }
}
