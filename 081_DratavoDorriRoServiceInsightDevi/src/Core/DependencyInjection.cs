/*
 * Registers GroupService as the IGroupsService implementation in a Unity container with a
 * container-controlled lifetime, so each container hands out one shared instance.
 */
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Services;
using Unity;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core
{
    public static class DependencyInjection
    {
        public static void ConfigureServices(IUnityContainer container)
        {
            container.RegisterType<IGroupsService, GroupService>(new ContainerControlledLifetimeManager());
        }
    }
}
