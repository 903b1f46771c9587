/*
 * Registers the agent's services in the dependency injection container. It binds the three option
 * classes to configuration sections named by their SectionKey constants and adds each component as
 * a singleton. The singletons matter because XvaServerChannel must see the same
 * XdsConnectionManager, and its active connections, that handled the connection.
 */
using Dratavo.Comm.Log;
using Dratavo.DorriRo.VideoAgent.Comm;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Comm.Server;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.DorriRo.VideoAgent.Discovery;
using Dratavo.DorriRo.VideoAgent.Discovery.Zeroconf;
using Dratavo.DorriRo.VideoAgent.Hosting.Configuration.Options;
using Dratavo.DorriRo.VideoAgent.Hosting.Configuration.Options.MobiControl;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.VideoAgent.RTSP;
using Dratavo.DorriRo.VideoAgent.RTSP.Implementation;
using Dratavo.DorriRo.VideoAgent.ONVIF;

namespace Dratavo.DorriRo.VideoAgent.Hosting;

public static class ContainerExtensions
{
    public static void Register(this IServiceCollection services, IConfiguration config)
    {
        // Only config is checked for null. Sections are bound when the options are first resolved,
        // so a missing section leaves the option defaults in place.
        ArgumentNullException.ThrowIfNull(config);

        services.Configure<CommConnectionOptions>(config.GetSection(CommConnectionOptions.SectionKey));
        services.Configure<ConnectionOptions>(config.GetSection(ConnectionOptions.SectionKey));
        services.Configure<MobiControlPdbDeviceOptions>(config.GetSection(MobiControlPdbDeviceOptions.SectionKey));

        services.AddSingleton<IServiceChannelFactoryWrapper, ServiceChannelFactoryWrapper>();
        services.AddSingleton<IXdsConnectionManager, XdsConnectionManager>();
        services.AddSingleton<IXvaServerChannel, XvaServerChannel>();
        // XdsConnectionManager installs this writer as the comm library's log writer in Start.
        services.AddSingleton<ILogWriter, Log4NetLogWriter>();
        services.AddSingleton<IOnvifClientFactory, WcfOnvifClientFactory>();
        services.AddSingleton<IStreamSessionFactory, RtspClientSharpStreamSessionFactory>();
        services.AddSingleton<ICameraMovementService, CameraMovementService>();
        services.AddSingleton<ICameraStreamManager, CameraStreamManager>();
        services.AddSingleton<IOnvifDiscoveryClient, OnvifDiscoveryClient>();
        services.AddSingleton<IZeroconfDiscoverer, ZeroconfDiscoverer>();
        services.AddSingleton<ICameraDiscoverer, CameraDiscoverer>();
    }
}
