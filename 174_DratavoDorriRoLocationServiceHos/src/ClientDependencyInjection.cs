/*
 * Registers the Location Service client for dependency injection: it binds ClientConfiguration to
 * the "ClientConfiguration" section, optionally adds a fixed-type server discoverer, and exposes a
 * single LocationServiceClient instance both as ILocationServiceClient and as a hosted service,
 * along with the comm connection manager.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Hosting.Client.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Client;

/// <summary>
/// Extension class for registering Location Service client services.
/// </summary>
public static class ClientDependencyInjection
{
    /// <summary>
    /// Registers Location Service client services in the dependency injection container.
    /// </summary>
    public static void AddLocationServiceClient(this IServiceCollection services, IConfiguration config, ServerType? serverType = ServerType.Primary)
    {
        ArgumentNullException.ThrowIfNull(config);

        services.Configure<ClientConfiguration>(config.GetSection("ClientConfiguration"));

        // A null serverType leaves IServerDiscoverer unregistered here, so it must be registered
        // elsewhere.
        if (serverType is not null)
        {
            services.AddSingleton<IServerDiscoverer>(new DefaultServerDiscoverer(serverType.Value));
        }

        services.AddSingleton<LocationServiceClient>();
        // Both registrations resolve the concrete singleton, so consumers and the host share one
        // client instance.
        services.AddSingleton<ILocationServiceClient>(provider => provider.GetRequiredService<LocationServiceClient>());
        services.AddHostedService<LocationServiceClient>(provider => provider.GetRequiredService<LocationServiceClient>());

        //Comm internals
        services.AddSingleton<IServerConnectionManager, ServerConnectionManagerWrapper>();
    }
}
