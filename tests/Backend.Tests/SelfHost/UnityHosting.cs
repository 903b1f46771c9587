using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Unity;
using Unity.Microsoft.DependencyInjection;

namespace Backend.Tests.SelfHost;

public static class UnityHosting
{
    /// <summary>
    /// What UseUnityServiceProvider does for a host, without its static field: it stores the
    /// factory there and reads it back, so of two hosts built at once (tests run side by side) one
    /// can get the other's container.
    /// </summary>
    public static IHostBuilder UseOwnUnityServiceProvider(this IHostBuilder builder, IUnityContainer container)
    {
        var factory = new ServiceProviderFactory(container);
        return builder.UseServiceProviderFactory<IUnityContainer>(factory).ConfigureServices(services =>
        {
            services.AddSingleton<IServiceProviderFactory<IUnityContainer>>(factory);
            services.AddSingleton<IServiceProviderFactory<IServiceCollection>>(factory);
        });
    }
}
