using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Linux;
using Dratavo.XTSocket.Transform.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

namespace Dratavo.XTSocket;

public static class XtSockServiceCollectionExtensions
{
    /// <summary>Registers IXtSocket, a consumer of the producers on this machine (Unix sockets on Linux).</summary>
    public static IServiceCollection AddXtSockConsumerServices(this IServiceCollection services)
    {
        services.TryAddTransient<ICallerInfo, CallerInfo>();
        if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
        {
            services.AddLinuxSharedServices();
            services.AddLinuxConsumerServices();
        }

        services.TryAddTransient<Func<IClientSocket>>(sp => () => sp.GetRequiredService<IClientSocket>());
        services.TryAddSingleton<IXtSocket, XtSocket>();
        return services;
    }

    /// <summary>Registers a producer (a hosted service) built from its socket details, plug-ins and feature.</summary>
    public static IServiceCollection AddXtSockProducerServices(this IServiceCollection services, Action<XtSockProducerBuilder> configure)
    {
        var builder = new XtSockProducerBuilder(services);
        configure(builder);
        services.AddSingleton(builder);
        services.TryAddTransient<ICallerInfo, CallerInfo>();
        if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
        {
            services.AddLinuxSharedServices();
            services.AddLinuxProducerServices();
        }

        services.AddSingleton<XtSockProducer>();
        services.AddSingleton<ITransmitter>(sp => sp.GetRequiredService<XtSockProducer>());
        services.AddSingleton<IHostedService>(sp => sp.GetRequiredService<XtSockProducer>());
        return services;
    }
}
