/*
 * Registers EngineWrapper with Unity as a container-controlled singleton, so resolves from that
 * container share one instance.
 */
using Unity;
using Unity.Lifetime;
using PcgGenerator.Server.Core;

namespace PcgGenerator.Server
{
    public static class DependencyInjection
    {
        public static void ConfigureServices(IUnityContainer container)
        {
            container.RegisterType<EngineWrapper>(new ContainerControlledLifetimeManager());
        }
    }
}
