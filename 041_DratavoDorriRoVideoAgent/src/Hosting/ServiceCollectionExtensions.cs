/*
 * Registers the agent's services in the dependency-injection container and binds three option
 * types to configuration sections. Every service is added as a singleton, so each interface
 * resolves to one shared instance for the host's lifetime. For example, the connection manager
 * that the background service starts is the same object that any other consumer receives.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Comm;
using static Dratavo.Comm.Log;
using Dratavo.DorriRo.VideoAgent.Comm;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Comm.Server;
using Dratavo.DorriRo.VideoAgent.Configuration.Options;
using Dratavo.DorriRo.VideoAgent.Configuration.Registry;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.DorriRo.VideoAgent.ONVIF;
using Dratavo.DorriRo.VideoAgent.ONVIF.SOAP;
using Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp;

namespace Dratavo.DorriRo.VideoAgent.Hosting;

public static class ServiceCollectionExtensions
{
    public static void Register(this IServiceCollection services, IConfiguration config)
    {
        // Checked up front so that a null configuration fails with a clear argument error rather
        // than at the first section lookup below.
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        services.AddSingleton<IConnectionSettingsStore, ConnectionSettingsStore>();
        // Each Configure call binds by section name, so these keys must match the configuration
        // sources. "Connection" is the same section whose ComponentId and ServerAddresses Program
        // validates at startup.
        services.Configure<CommConnectionOptions>(config.GetSection("CommConnectionOptions"));
        services.Configure<ConnectionOptions>(config.GetSection("Connection"));
        services.Configure<MobiControlPdbDeviceOptions>(config.GetSection("Device"));
        services.AddSingleton<IServiceChannelFactoryWrapper, ServiceChannelFactoryWrapper>();
        services.AddSingleton<IXdsConnectionManager, XdsConnectionManager>();
        services.AddSingleton<IXvaServerChannel, XvaServerChannel>();

        // Comm library SDK registrations
        services.AddSingleton<ILogWriter, Log4NetLogWriter>();
        services.AddSingleton<ISoapClientBuilder, SoapClientBuilder>();
        services.AddSingleton<IOnvifClientFactory, OnvifClientFactory>();
        // Several interfaces are fully qualified because the same names are also found in the
        // Dratavo.Comm or Contracts namespaces imported above.
        services.AddSingleton<Dratavo.DorriRo.VideoAgent.Comm.IStreamSessionFactory, SharpRtspStreamSessionFactory>();
        services.AddSingleton<Dratavo.DorriRo.VideoAgent.Comm.ICameraMovementService, Dratavo.DorriRo.VideoAgent.Comm.CameraMovementService>();
        services.AddSingleton<Dratavo.DorriRo.VideoAgent.Comm.ICameraStreamManager, Dratavo.DorriRo.VideoAgent.Comm.CameraStreamManager>();

        // Discovery
        services.AddSingleton<Dratavo.DorriRo.VideoAgent.Discovery.IOnvifDiscoveryClient, Dratavo.DorriRo.VideoAgent.Discovery.OnvifDiscoveryClient>();
        services.AddSingleton<Dratavo.DorriRo.VideoAgent.Discovery.Zeroconf.IZeroconfDiscoverer, Dratavo.DorriRo.VideoAgent.Discovery.Zeroconf.ZeroconfDiscoverer>();
        // Registration order does not matter to the container here, because each singleton and its
        // dependencies are built only when first requested.
        services.AddSingleton<Dratavo.DorriRo.VideoAgent.Discovery.ICameraDiscoverer, Dratavo.DorriRo.VideoAgent.Discovery.CameraDiscoverer>();
    }
}
