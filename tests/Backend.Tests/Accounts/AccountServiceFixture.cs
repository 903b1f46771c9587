using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Unity;
using Xunit;
using Unity.Microsoft.DependencyInjection;
using Backend.Tests.SelfHost;
using Dratavo.IdentityServer4.Validation;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.AccessControl.Providers;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Account.RestApi;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Host = Dratavo.DorriRo.Framework.SelfHost.Host;
using StartupBase = Dratavo.DorriRo.Framework.SelfHost.StartupBase;

namespace Backend.Tests.Accounts;

/// <summary>
/// The account service started by the Host on Kestrel at 127.0.0.1 (a free port) with the path
/// "sotixsight/account" of its "services" entry, as the program starts it; the databases, the
/// device server and access control are fakes, the licence server is its refusing stand-in. The
/// stored licence has no dates, so it is inactive. User "alice" has password "secret".
/// </summary>
public sealed class AccountServiceFixture : IDisposable
{
    public AccountServiceFixture()
    {
        var testHost = new TestServerHost();
        var container = testHost.Container;
        var configurationManager = testHost.ConfigurationManager;
        var tokenKey = RandomNumberGenerator.GetBytes(64);
        Keys = FakeOf.Create<IEncryptionManager>(("GetTokenKey", (_, _) => tokenKey),
            ("GetEncryptionKey", (_, _) => FakeOf.Create<IEncryptionKey>(("Encrypt", (_, a) => a[0]), ("Decrypt", (_, a) => a[0]))));
        Audience = container.Resolve<JwtAudience>();
        var apiClient = new ApiClientModel { ClientId = "dorriro", Name = "DorriRo", AllowedGrantTypes = ApiClientGrantTypes.ResourceOwnerPasswordGrantType };

        // As the program's bootstrapper: the caller's identity comes from the request.
        container.RegisterSingleton<Microsoft.AspNetCore.Http.IHttpContextAccessor, Microsoft.AspNetCore.Http.HttpContextAccessor>();
        container.RegisterFactory<ClaimsIdentity>(c => c.Resolve<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext?.User?.Identity as ClaimsIdentity ?? new ClaimsIdentity());
        container.RegisterInstance(Keys);
        OAuth = new OAuthConfigSection { ValraNixProvider = new OAuthProviderConfigElement { RefreshTokenExpireTimeInSeconds = 3600, TokenExpireTimeInSeconds = 600 }, ValraNixClient = Audience };
        container.RegisterInstance(OAuth);
        container.RegisterInstance(FakeOf.Create<IReadOnlyApiClientProvider>(("GetByClientIdAsync", (_, a) => Task.FromResult((string)a[0] == "dorriro" ? apiClient : null))));
        container.RegisterInstance(FakeOf.Create<ISessionService>());
        container.RegisterInstance(FakeOf.Create<IAccessControlService>(
            ("IsUserSystemAdmin", (_, _) => Task.FromResult(true)),
            ("IsAllowedToAnyFeatureInResource", (_, a) => Task.FromResult((int)a[2] == 5)),
            ("GetResourcePermission", (_, _) => Task.FromResult<IEnumerable<string>>(new[] { "ViewTickets", "EditTickets" }))));
        container.RegisterInstance(Settings);
        container.RegisterInstance("SystemDatabaseConnection", "Server=127.0.0.1;Database=System;Integrated Security=true");
        container.RegisterInstance(FakeOf.Create<ISettingsDataProvider>(
            ("GetAll", (_, _) => StoredSettings.ToList()),
            ("Update", (_, a) => { StoredSettings.AddRange((IEnumerable<SettingsData>)a[0]); return null; })));
        container.RegisterInstance(FakeOf.Create<IApiClientProvider>());
        container.RegisterInstance(FakeOf.Create<ISecurityProvider<Dratavo.DorriRo.Service.Account.RestApi.Models.ServiceLevelAgreementConfig>>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Service.Account.RestApi.Handlers.IChatConfigurationHandler>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.TorreRel.ITorreRelConfigurationHandler>());
        container.RegisterInstance(FakeOf.Create<IMCPermissionService>());
        container.RegisterInstance(FakeOf.Create<IPermissionRegistry>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Service.Device.IXSightDeviceService>());
        container.RegisterInstance<IResourceOwnerPasswordValidator>(new UserCheck());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Service.Account.RestApi.Authentication.IPersistedGrantDataProvider>(
            ("DeleteByExpiryAsync", (_, a) => { GrantsExpiredBefore.TrySetResult((DateTime)a[0]); return Task.CompletedTask; })));
        var storedLicense = FakeOf.Create<ILicenseDataProvider>(("GetLicenseDetailsAsync", (_, _) => Task.FromResult(new LicenseDetails { DorriRoInstallationId = "installation-1" })));
        container.RegisterFactory<ILicenseProvider>(c => new LicenseProvider(new DratavoLicenseServer.RefusingLicenseService(), null, storedLicense, null, null, null));

        Host = new Host(configurationManager, new StartupBase[] { new Startup() }, (endpoints, unity, configure, configureServices) =>
        {
            var builder = new HostBuilder();
            if (unity != null)
            {
                builder.UseOwnUnityServiceProvider(unity);
            }

            builder.ConfigureWebHost(web => web
                .UseKestrel()
                .UseUrls("http://127.0.0.1:0")
                .ConfigureServices(services =>
                {
                    services.AddResponseCompression();
                    configureServices(services);
                })
                .Configure(app =>
                {
                    app.UsePathBase("/" + endpoints.Single().Split('/', 4)[3]);
                    configure(app);
                }));
            var host = builder.Build();
            host.Start();
            Services = host.Services;
            BaseAddress = new Uri(host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
            return host;
        });
        Host.Services[Startup.ServiceName].StartService(container);
        Client = new HttpClient { BaseAddress = new Uri(BaseAddress, "/sotixsight/account/") };
        AdminToken = new TokenGenerator(configurationManager, Audience, Keys)
            .GenerateHelpDeskToken(new ClaimsIdentity(new[] { new Claim("SystemAdmin", "true"), new Claim("UserId", Guid.NewGuid().ToString()) }), 600);
    }

    /// <summary>The time before which the grant cleanup last deleted expired grants.</summary>
    public TaskCompletionSource<DateTime> GrantsExpiredBefore { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>The rows of the settings store (user settings).</summary>
    public List<SettingsData> StoredSettings { get; } = new();

    /// <summary>The group and system settings, by setting name.</summary>
    public Dictionary<Type, object> SettingsStore { get; } = new();

    private IConfigurationProvider Settings => FakeOf.Create<IConfigurationProvider>(
        ("ReadConfiguration", (method, _) => SettingsStore.TryGetValue(method.ReturnType, out var value) ? value : Activator.CreateInstance(method.ReturnType)),
        ("UpdateConfiguration", (method, a) => SettingsStore[method.ReturnType] = a[0]));

    public IEncryptionManager Keys { get; }

    public JwtAudience Audience { get; }

    public OAuthConfigSection OAuth { get; }

    public Host Host { get; }

    public IServiceProvider Services { get; private set; }

    public Uri BaseAddress { get; private set; }

    public HttpClient Client { get; }

    public string AdminToken { get; }

    public HttpRequestMessage AdminRequest(HttpMethod method, string uri, string json = null)
    {
        var request = new HttpRequestMessage(method, uri);
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AdminToken);
        if (json != null)
        {
            request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
        }

        return request;
    }

    public void Dispose()
    {
        Client.Dispose();
        Host.Dispose();
    }

    /// <summary>The sign-in's user check: one user.</summary>
    private sealed class UserCheck : IResourceOwnerPasswordValidator
    {
        public Task ValidateAsync(ResourceOwnerPasswordValidationContext context)
        {
            if (context.UserName == "alice" && context.Password == "secret")
            {
                context.Result = new GrantValidationResult("alice", "pwd", new[] { new Claim("UserId", "7f1f0c44-5d2c-4a51-a3c2-0b6f4c3f9a11") });
            }

            return Task.CompletedTask;
        }
    }
}
