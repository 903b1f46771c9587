using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using Unity;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib
{
    /// <summary>
    /// Dependency Injection
    /// </summary>
    public static partial class DependencyInjection
    {
        /// <summary>
        /// Registers the Services and Providers with the Unity container in the Dependency Injection framework.
        /// </summary>
        public static void ConfigureServices(IUnityContainer container)
        {
            // services
            container.RegisterType<ConfigService>();
            // Only IpInfoService is mapped behind an interface; the others are registered as
            // concrete types and must be resolved by class.
            container.RegisterType<IIpInfoService, IpInfoService>();
            // RegisterType without a lifetime manager gives a new instance per resolve, so these
            // services hold no state shared between callers.
            container.RegisterType<PageService>();
            container.RegisterType<TenantService>();
            container.RegisterType<WatchlistService>();
            container.RegisterType<ProfileService>();
            container.RegisterType<PcgService>();
            container.RegisterType<DeviceService>();
            container.RegisterType<BatteryPoolService>();
        }
    }
}
