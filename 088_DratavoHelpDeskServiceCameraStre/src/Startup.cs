using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Comm.Protocol;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Service.CameraStreaming.Controllers;
using Dratavo.HelpDesk.Service.CameraStreaming.Database;
using Dratavo.HelpDesk.Service.CameraStreaming.Models.Messages.Comm;
using Dratavo.DorriRo.Framework.CommConnections.XcsServer.Database;
using Dratavo.DorriRo.LocationService.Database.Access;
using Unity;

namespace Dratavo.HelpDesk.Service.CameraStreaming;

public class Startup : ServiceStartup
{
    public override string ConfigSectionName => "cameraStreaming";
    public override bool UseDependencyResolver => true;
    public override IEnumerable<string> ConnectionStringNames =>
        ["InsightCookDatabaseConnection", "InsightDwDatabaseConnection"];

    protected override void RegisterTypes(IUnityContainer container)
    {
        base.RegisterTypes(container);
        MessageFactory.Register(typeof(CameraMuxMessage), persist: false);
        MessageFactory.Register(typeof(ContainerMessage), persist: false);
        container.Resolve<IXvaInstanceDataProvider>().ClearRunningStatus();
        container.RegisterSingleton<IXvaInstanceDataService, SqlXvaInstanceDataService>();
        container.RegisterType<CameraStreamingController>();
    }

    public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
    {
        RegisterSystemServices(services);
        services.AddSingleton<ICameraService, CameraService>();
        services.AddSingleton<ICameraStreamBuffer, CameraStreamBuffer>();
        base.ConfigureServicesWithUnity(services, unityContainer);
    }

    protected override void ConfigurePostAuthenticationMiddleware(IApplicationBuilder appBuilder)
    {
        base.ConfigurePostAuthenticationMiddleware(appBuilder);
        appBuilder.UseWebSockets();
    }

    private static void RegisterSystemServices(IServiceCollection services)
    {
        services.AddSingleton(TimeProvider.System);
        services.AddDatabaseAccess();
    }
}
