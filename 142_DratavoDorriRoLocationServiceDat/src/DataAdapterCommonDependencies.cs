/*
 * Registers the location data adapter factory, one health checker for each of four data provider
 * types, a shared outgoing HTTP setup and the access point importer with its hosted update
 * service. Health checkers get their endpoints from the endpoints repository and call them through
 * the HTTP client factory registered here. Every HTTP client handler built from the defaults
 * applies the global proxy, which is read from the system repository the first time a handler is
 * configured and reused after that.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using System.Net;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.LocationService.Database.Access.System;
using Microsoft.Extensions.Http;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common;

public static class DataAdapterCommonDependencies
{
    public static void AddLocationDataAdapters(this IServiceCollection services)
    {
        services.AddSingleton<ILocationDataAdapter, LocationDataAdapterFactory>();

        // Each call adds another IHealthChecker singleton, so resolving all IHealthChecker
        // services yields four checkers, one per provider type listed.
        RegisterHealthProvider(services, DataProviderType.Dratavo);
        RegisterHealthProvider(services, DataProviderType.Cisco);
        RegisterHealthProvider(services, DataProviderType.Skyhook);
        RegisterHealthProvider(services, DataProviderType.Mist);

        // Both locals are captured by the handler callback below and shared by every client it
        // configures, so the proxy lookup runs once and its result, null included, is reused for
        // every later handler.
        var proxyInitialized = false;
        IWebProxy? proxy = null;
        services.ConfigureHttpClientDefaults(builder => builder
            .UseSocketsHttpHandler(b =>
                b.Configure((h, p) =>
                {
                    if (!proxyInitialized)
                    {
                        proxy = SetupProxy(p);
                        proxyInitialized = true;
                    }
                    // With no stored proxy setting, the handler's Proxy is left untouched.
                    if (proxy is not null) h.Proxy = proxy;
                })));
        // Registers IHttpClientFactory, which every health checker created by
        // RegisterHealthProvider requires.
        services.AddHttpClient();
    }

    public static void AddAccessPointsUpdateService(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddAccessPointImporter(configuration);
        services.AddHostedService<AccessPointsUpdateService>();
    }

    public static void AddAccessPointImporter(this IServiceCollection services, IConfiguration configuration)
    {
        // Fails before anything is registered when no configuration is passed.
        ArgumentNullException.ThrowIfNull(configuration);
        // Binds options from the configuration section named exactly
        // AccessPointUpdateConfiguration.
        services.AddSafeNamedOptionsBinder<AccessPointUpdateConfiguration>(
            configuration.GetSection(nameof(AccessPointUpdateConfiguration)));
        services.AddSingleton<IAccessPointImporter, AccessPointImporter>();
    }

    /// <summary>
    /// The lambda captures dataProviderType and resolves its dependencies only when the checker is
    /// first created.
    /// </summary>
    private static void RegisterHealthProvider(IServiceCollection services, DataProviderType dataProviderType)
    {
        services
            .AddSingleton<IHealthChecker>(provider =>
                new DataAdapterHealthChecker(dataProviderType, provider.GetRequiredService<IDataProviderEndpointsRepository>(),
                    provider.GetRequiredService<IHttpClientFactory>()));
    }

    private static IWebProxy? SetupProxy(IServiceProvider provider)
    {
        var systemRepository = provider.GetRequiredService<IXSightSystemRepository>();
        var proxyConfigurationJson = systemRepository.GetGlobalProxySetting();
        // A null or empty setting means no proxy, and the caller then leaves handlers unchanged.
        if (string.IsNullOrEmpty(proxyConfigurationJson))
            return null;

        var logger = provider.GetRequiredService<ILogger<LocationDataAdapterFactory>>();
        logger.LogDebug("Global proxy settings found and will be applied.");

        return ProxySettings.FromJson(proxyConfigurationJson).ToProxy();
    }
}
