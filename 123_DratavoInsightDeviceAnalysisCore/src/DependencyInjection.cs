/*
 * Registers the core services with a Unity container; ConfigureServices must run before
 * IGroupsService can be resolved from it.
 */
using Dratavo.Insight.DeviceAnalysis.Core.Services;
using Unity;
using Unity.Lifetime;

namespace Dratavo.Insight.DeviceAnalysis.Core
{
    /// <summary>
    /// Entry point for injecting dependencies.
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Configures all core services and service proxies.
        /// </summary>
        /// <param name="container">The Unity container with which to register dependencies.</param>
        public static void ConfigureServices(IUnityContainer container)
        {
            // The container-controlled lifetime means every resolve from this container returns
            // the same GroupService instance.
            container.RegisterType<IGroupsService, GroupService>(new ContainerControlledLifetimeManager());
        }
    }
}
