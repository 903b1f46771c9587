/*
 * Wires the location-service config model to its service monitor and to its repositories for
 * data-provider endpoints and service instances.
 */
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public class LiveLocationServiceConfig : LocationServiceConfigModel, ILiveLocationServiceConfig
    {
        /// <summary>
        /// Unlike the other live configs, no logger is created here; the base receives only these
        /// three dependencies, in this order.
        /// </summary>
        public LiveLocationServiceConfig(
            ILocationServiceMonitor serviceMonitor,
            IDataProviderEndpointsRepository dataProviderEndpointsRepository,
            IServiceInstanceRepository serviceInstanceRepository)
            : base(serviceMonitor, dataProviderEndpointsRepository, serviceInstanceRepository)
        {
        }
    }
}
