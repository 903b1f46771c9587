/*
 * Registers the location-manager services. It reads "locationManagerConfig.json" from disk, binds
 * its MobiControlLocateConfig section to options, and passes the whole configuration to
 * AddIndoorLocation. It also adds response caching and a single shared MobiControl client factory.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.LocationService.Integration.ManagementService;

namespace Dratavo.DorriRo.Service.LocationManager.Api
{
    public static class LocationDependencies
    {
        /// <summary>
        /// Configure Location services
        /// </summary>
        public static void ConfigureLocationServices(this IServiceCollection services)
        {
            // AddJsonFile without optional=true makes Build throw if the file is missing.
            var config = new ConfigurationBuilder().AddJsonFile("locationManagerConfig.json").Build();

            services.Configure<MobiControlLocateConfig>(config.GetSection("MobiControlLocateConfig"));
            services.AddIndoorLocation(config);
            services.AddResponseCaching();

            services.AddSingleton<IMobiControlLocationClientFactory, MobiControl.MobiControlLocationClientFactory>();
        }
    }
}
