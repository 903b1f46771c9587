using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Service.CameraStreaming.Controllers;
using Dratavo.DorriRo.Service.CameraStreaming.Database;
using Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;
using Dratavo.DorriRo.LocationService.Database.Access;
using Unity;

namespace Dratavo.DorriRo.Service.CameraStreaming;

public class Startup : ServiceStartup
{
    public override string ConfigSectionName => "cameraStreaming";
    public override bool UseDependencyResolver => true;
    public override IEnumerable<string> ConnectionStringNames =>
        ["InsightCookDatabaseConnection", "InsightDwDatabaseConnection"];

    protected override void RegisterTypes(IUnityContainer container)
    {
        base.RegisterTypes(container);
        MessageFactory.Register(typeof(CameraMuxMessage), force: false);
        MessageFactory.Register(typeof(ContainerMessage), force: false);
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
