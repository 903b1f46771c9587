using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Host = Dratavo.DorriRo.Framework.SelfHost.Host;
using StartupBase = Dratavo.DorriRo.Framework.SelfHost.StartupBase;

namespace Backend.Tests.SelfHost;

/// <summary>
/// A 035 Host started as the program's web host factory starts it (HostBundle), on a test server,
/// with the registrations its services resolve from the program's container (ContainerBootstrapper)
/// faked: token keys and audience, licence, messaging and service clients. Fixtures register their
/// service's own dependencies in <see cref="Container"/> (a later registration replaces these) and
/// then start it.
/// </summary>
public sealed class TestServerHost : IDisposable
{
    public UnityContainer Container { get; } = new();

    public ConfigurationManager ConfigurationManager { get; } = new();

    /// <summary>Issues the tokens the service's bearer authentication accepts.</summary>
    public TokenGenerator Tokens { get; }

    public Host Host { get; private set; }

    public TestServer Server { get; private set; }

    public TestServerHost()
    {
        var tokenKey = RandomNumberGenerator.GetBytes(64);
        var keys = FakeOf.Create<IEncryptionManager>(("GetTokenKey", (_, _) => tokenKey));
        var audience = new JwtAudience { Name = "DefaultApiClient", ClientId = "dorriro", Issuer = "https://127.0.0.1/" };
        Container.RegisterInstance<IConfigurationManager>(ConfigurationManager);
        Container.RegisterInstance(keys);
        Container.RegisterInstance(new OAuthConfigSection { ValraNixProvider = new OAuthProviderConfigElement { RefreshTokenExpireTimeInSeconds = 3600 }, ValraNixClient = audience });
        Container.RegisterInstance(audience);
        Container.RegisterInstance(FakeOf.Create<IAudienceDictionary>(("get_Item", (_, _) => audience)));
        Container.RegisterInstance(new LicenseDetails());
        Container.RegisterInstance(new MessagingConfig { TransportsEnabled = false });
        Container.RegisterInstance(new RestMessageTransportConfig());
        Container.RegisterSingleton<IMessengerRegistry, MessengerRegistry>();
        Container.RegisterInstance(FakeOf.Create<IServiceClientFactory>());
        Container.RegisterInstance(FakeOf.Create<IReadOnlyApiClientProvider>());
        Container.RegisterInstance(FakeOf.Create<ILogoutProvider>());
        Container.RegisterInstance(FakeOf.Create<ISecurityHeadersProvider>());
        Tokens = new TokenGenerator(ConfigurationManager, audience, keys);
    }

    /// <summary>
    /// Builds the Host (with <paramref name="systemService"/> as its own service when given) on a test
    /// server whose path base is the end point's path; <paramref name="addServices"/> runs after the
    /// services' own registrations.
    /// </summary>
    public Host Start(StartupBase systemService, StartupBase[] services, Action<IServiceCollection> addServices = null)
    {
        IDisposable StartWebApp(IEnumerable<string> endpoints, IUnityContainer unity, Action<IApplicationBuilder> configure, Action<IServiceCollection> configureServices)
        {
            var builder = new HostBuilder();
            if (unity != null)
            {
                builder.UseOwnUnityServiceProvider(unity);
            }

            builder.ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(collection =>
                {
                    collection.AddResponseCompression();
                    configureServices(collection);
                    addServices?.Invoke(collection);
                })
                .Configure(app =>
                {
                    app.UsePathBase("/" + endpoints.Single().Split('/', 4)[3]);
                    configure(app);
                }));
            var host = builder.Build();
            host.Start();
            Server = host.GetTestServer();
            return host;
        }

        Host = systemService == null
            ? new Host(ConfigurationManager, services, StartWebApp)
            : new Host(ConfigurationManager, systemService, services, StartWebApp);
        return Host;
    }

    public void Dispose()
    {
        Host?.Dispose();
    }
}
