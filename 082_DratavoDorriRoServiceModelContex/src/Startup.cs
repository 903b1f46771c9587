/*
 * Hosts the service from the "modelContextProtocol" config section with the dependency resolver
 * enabled, and registers McpController with Unity after the base registrations.
 */
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Service.ModelContextProtocol.RestApi.Controllers;
using Unity;

namespace Dratavo.DorriRo.Service.ModelContextProtocol.RestApi;

public class Startup : ServiceStartup
{
    private const string ConfigSection = "modelContextProtocol";

    public override bool UseDependencyResolver => true;
    public override string ConfigSectionName => ConfigSection;

    protected override void RegisterTypes(IUnityContainer container)
    {
        base.RegisterTypes(container);
        container.RegisterType<McpController>();
    }
}
