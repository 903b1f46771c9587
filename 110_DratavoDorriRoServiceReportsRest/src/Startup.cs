/*
 * Sets up the reports service host. The service name doubles as its configuration section, and the
 * dependency resolver is turned on. Both REST controllers are registered in the Unity container
 * after the base registrations run.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.DependencyInjection;

using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Service.Reports.RestApi.Controllers;

using Unity;

namespace Dratavo.DorriRo.Service.Reports.RestApi;

/// <summary>
/// Startup class.
/// </summary>
[ExcludeFromCodeCoverage]
public class Startup : ServiceStartup
{
    public const string ServiceName = "reports";

    /// <inheritdoc />
    public override string ConfigSectionName => ServiceName;

    /// <inheritdoc />
    public override bool UseDependencyResolver => true;

    /// <inheritdoc />
    protected override void RegisterTypes(IUnityContainer container)
    {
        base.RegisterTypes(container);

        container.RegisterType<ReportsController>();
        container.RegisterType<ReportsScheduleController>();
    }

    /// <inheritdoc />
    public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
    {
        // The HTTP context accessor is added before the base configuration.
        services.AddHttpContextAccessor();
        base.ConfigureServicesWithUnity(services, unityContainer);
    }
}
