using System.Collections.Specialized;
using System.Configuration;
using System.Security.Claims;
using System.Security.Cryptography;
using Backend.Tests.SelfHost;
using Backend.Tests.Signaling;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.Session.Model;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Host.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Xds;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.FileTransfer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Xunit;
using ChatAccessControl = Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.IAccessControlService;

namespace Backend.Tests.LiveSupportHosts;

/// <summary>
/// 015's Startup started as HostBundle starts it (a ServiceHost over a Unity container, the chat settings file, Kestrel),
/// on 127.0.0.1 with a free port; the SQL data providers and the other parts' services are fakes.
/// It reads feature toggles and starts the Startup's hosted services, so it runs in the collection that runs alone.
/// </summary>
[Collection(HostServicesCollection.Name)]
public class XdsStartupSignalingTests
{
    // No SQL Server here: nothing listens on port 1, so a connection fails at once.
    private const string Unreachable = "Server=127.0.0.1,1;Connect Timeout=1;Connect Retry Count=0";

    /// <summary>What the program's bootstrapper registers in the host container.</summary>
    private static UnityContainer HostContainer()
    {
        var tokenKey = RandomNumberGenerator.GetBytes(64);
        var audience = new JwtAudience { Name = "DefaultApiClient", ClientId = "dorriro", Issuer = "https://127.0.0.1/" };
        var container = new UnityContainer();
        container.RegisterInstance(Stub.Of<IConfigurationManager>((m, _) => m switch
        {
            "GetConnectionString" => Unreachable,
            "get_ConnectionStrings" => new ConnectionStringSettingsCollection(),
            "get_AppSettings" => new NameValueCollection(),
            _ => null,
        }));
        container.RegisterInstance(FakeOf.Create<IEncryptionManager>(("GetTokenKey", (_, _) => tokenKey)));
        container.RegisterInstance(new OAuthConfigSection { ValraNixProvider = new OAuthProviderConfigElement { RefreshTokenExpireTimeInSeconds = 3600 }, ValraNixClient = audience });
        container.RegisterInstance(audience);
        container.RegisterInstance(FakeOf.Create<IAudienceDictionary>(("get_Item", (_, _) => audience)));
        container.RegisterInstance(new LicenseDetails());
        container.RegisterInstance(new MessagingConfig { TransportsEnabled = false });
        container.RegisterInstance(new RestMessageTransportConfig());
        container.RegisterSingleton<IMessengerRegistry, MessengerRegistry>();
        container.RegisterInstance(FakeOf.Create<IServiceClientFactory>());
        container.RegisterInstance(FakeOf.Create<IReadOnlyApiClientProvider>());
        container.RegisterInstance(FakeOf.Create<ILogoutProvider>());
        container.RegisterInstance(FakeOf.Create<ISecurityHeadersProvider>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.Security.UserAccessControl.IAccessControlService>());
        // The session of the signed-in user is valid.
        container.RegisterInstance(FakeOf.Create<ISessionService>(("GetSession", (_, _) =>
            Task.FromResult(FakeOf.Create<IXSightSession>(("IsValid", (_, _) => true))))));
        var thisHost = new HostModel { HostPublicId = Guid.NewGuid() };
        container.RegisterInstance(FakeOf.Create<IReadOnlyHostProvider>(("get_CurrentHost", (_, _) => thisHost)));
        container.RegisterInstance(FakeOf.Create<IConnectionValidator>());
        container.RegisterInstance<IMemoryCache>(new MemoryCache(new MemoryCacheOptions()));
        container.RegisterSingleton<IMemoryCacheWrapper, MemoryCacheWrapper>();
        container.RegisterSingleton<IHttpContextAccessor, HttpContextAccessor>();
        // The other services' clients that the hosted services take.
        foreach (var client in new[]
        {
            typeof(IDeviceService), typeof(Dratavo.DorriRo.Framework.Security.Clients.ITokenGenerator), typeof(Dratavo.DorriRo.Framework.Security.UserAccessControl.IXSightRoleService),
            typeof(Dratavo.DorriRo.Service.Contracts.UserInfo.IUserInfoService), typeof(Dratavo.DorriRo.Service.Device.IXSightDeviceService),
            typeof(Dratavo.DorriRo.Framework.MobiControl.IMCPermissionService), typeof(Dratavo.DorriRo.Framework.MobiControl.IMobiControlClientProvider),
            typeof(Dratavo.DorriRo.Framework.CommConnections.LandanixClient.ILandanixServiceClient),
            typeof(Dratavo.DorriRo.Service.Contracts.Email.IEmailServiceClient), typeof(Dratavo.DorriRo.Service.Contracts.Account.ILoginService),
            typeof(Dratavo.DorriRo.Framework.Configuration.Database.Interface.ISettingsDataProvider),
        })
        {
            container.RegisterInstance(client, typeof(Stub).GetMethod(nameof(Stub.Of))!.MakeGenericMethod(client).Invoke(null, [null]));
        }
        return container;
    }

    /// <summary>The data and services of other parts that the channel reaches, as in <see cref="SignalingNode"/>.</summary>
    private static void AddFakes(IServiceCollection services, string storageFolder)
    {
        services.AddSingleton<IRouteDataProvider>(new FakeRouteDataProvider());
        services.AddSingleton(Stub.Of<IFileTransferDataProvider>());
        services.AddSingleton(Stub.Of<IParticipantService>((m, a) => m switch
        {
            "GetOrCreateParticipantIdByExternalId" => new CommonUserEntity { UserId = Guid.Parse((string)a[0]), ExternalId = (string)a[0], UserName = (string)a[1], Type = ParticipantType.User },
            "GetByIds" => ((IEnumerable<Guid>)a[0]).Select(id => new MellerexParticipant { Id = id, ExternalId = id.ToString(), Type = ParticipantType.User }).ToList(),
            _ => null,
        }));
        services.AddSingleton(Stub.Of<IRoomSettingsService>((_, _) => new RoomSettings { ParticipantLimitPerRoom = 5 }));
        services.AddSingleton(Stub.Of<IRoomServiceClient>((m, _) => m == "GetRoomParticipants" ? new List<Guid>() : null));
        services.AddSingleton(Stub.Of<ChatAccessControl>());
        services.AddSingleton(Stub.Of<IMcDsServiceClient>());
        services.AddSingleton(Stub.Of<IConfigurationService>());
        services.AddSingleton(Stub.Of<IDirectoryAccessorService>((m, _) => m == "GetAttachmentServiceConfig" ? new AttachmentServiceConfig { StorageFolder = storageFolder } : null));
    }

    [Fact]
    public async Task ClientsConnectOverTheChannelTheStartupMapsAndACandidateIsRoutedByTheCallHandler()
    {
        var storage = Directory.CreateTempSubdirectory("xds-signaling").FullName;
        Uri channel = null;
        var chat = new ServiceHost("chat", new Startup(), new ServiceConfigSection { Name = "chat", Port = 1, EndPoint = "dorriro/chat" }, (_, unity, configure, configureServices) =>
        {
            var builder = new HostBuilder().UseUnityServiceProvider(unity)
                .ConfigureAppConfiguration((_, config) => config.AddMellerexConfigurations())
                .ConfigureLogging(logging => logging.ClearProviders())
                .ConfigureWebHost(web => web.UseKestrel().UseUrls("http://127.0.0.1:0")
                    .ConfigureServices(services =>
                    {
                        services.AddResponseCompression();
                        configureServices(services);
                        AddFakes(services, storage);
                    })
                    .Configure(app =>
                    {
                        // The host's authentication stand-in: the user named by the "u" query value.
                        app.Use((context, next) =>
                        {
                            context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("UserId", context.Request.Query["u"]), new Claim("FirstName", "Test")], "test"));
                            return next(context);
                        });
                        configure(app);
                    }));
            var host = builder.Build();
            host.Start();
            var address = host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            channel = new Uri(address.Replace("http", "ws") + SignalingNode.Channel);
            return host;
        }, true);
        using var container = HostContainer();
        chat.StartService(container);
        try
        {
            // The channel the Startup maps.
            using var a = await SignalingClient.ConnectAsync(channel);
            using var b = await SignalingClient.ConnectAsync(channel);

            var body = new { callId = Guid.NewGuid(), iceCandidates = new[] { new { candidate = "candidate:1 1 udp 1 127.0.0.1 5000 typ host", sdpMid = "0" } } };
            await a.SendAsync("CALL_MEDIA_ICE_CANDIDATES", 2, body, new { pid = b.UserId, cid = b.ConnectionId });
            var received = await b.ReceiveAsync("CALL_MEDIA_ICE_CANDIDATES");

            Assert.Equal(a.ConnectionId, received.GetProperty("src").GetProperty("cid").GetGuid());
            Assert.StartsWith("candidate:1", received.GetProperty("body").GetProperty("iceCandidates")[0].GetProperty("candidate").GetString());
        }
        finally
        {
            await chat.StopService();
            Directory.Delete(storage, true);
        }
    }
}
