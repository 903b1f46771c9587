/*
 * Registers the engine wrapper with a Unity container so that each resolve from it shares one
 * instance.
 */
using Dratavo.DorriRo.Service.Insight.PcgGenerator.Server.Core;
using Unity;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Service.Insight.PcgGenerator.Server;
public static class DependencyInjection
{
    public static void ConfigureServices(IUnityContainer container)
    {
        // Created on the first resolve and held until the container is disposed.
        container.RegisterType<EngineWrapper>(new ContainerControlledLifetimeManager());
    }
}
