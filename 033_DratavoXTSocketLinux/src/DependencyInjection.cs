/*
 * Registers the Linux implementations in a dependency-injection container, and each method returns
 * the same collection so calls chain. Shared services cover authentication, certificates,
 * discovery and process paths. Producers get the server socket, binding and device information
 * services, and consumers get the client socket.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.XTSocket.Common.Iam.Interfaces;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Linux.Controllers;
using Dratavo.XTSocket.Linux.Iam;
using Dratavo.XTSocket.Linux.UnixDomainSocket;
using Dratavo.XTSocket.Linux.UnixDomainSocket.Interfaces;

namespace Dratavo.XTSocket.Linux;

[SupportedOSPlatform("LINUX")]
[SupportedOSPlatform("OSX")]
internal static class DependencyInjection
{
    public static IServiceCollection AddLinuxSharedServices(this IServiceCollection services)
    {
        // Adds the Linux auth controller only when no IAuthController is registered yet, so an
        // implementation registered earlier is kept; every other registration here is
        // unconditional.
        if (!services.Any(sd => sd.ServiceType == typeof(IAuthController)))
        {
            services.AddTransient<IAuthController, LinuxAuthController>();
        }

        services.AddTransient<ICertificateExtractor, LinuxCertificateExtractor>();
        services.AddTransient<IDiscoverController, LinuxDiscoverController>();
        services.AddTransient<IFilePathExtractor, LinuxFilePathExtractor>();
        return services;
    }

    public static IServiceCollection AddLinuxProducerServices(this IServiceCollection services)
    {
        services.AddTransient<IUdsServerSocket, UdsServerSocket>();
        services.AddTransient<ISocketBinding, UnixDomainSocketBinding>();
        services.AddTransient<IMemoryApi, MemoryLinuxApi>();
        services.AddTransient<IStorageApi, StorageLinuxApi>();
        // Registered as a singleton, so all resolutions share one instance and its event
        // subscribers.
        services.AddSingleton<ILastOpenedApi, LastOpenedLinuxApi>();
        // Each call of this factory resolves a fresh transient UdsServerSocket;
        // UnixDomainSocketBinding uses it in every CreateServerSocket call.
        services.AddTransient<Func<IUdsServerSocket>>(sp => () => sp.GetRequiredService<IUdsServerSocket>());
        return services;
    }

    public static IServiceCollection AddLinuxConsumerServices(this IServiceCollection services)
    {
        services.AddTransient<IClientSocket, UdsClientSocket>();
        return services;
    }
}
