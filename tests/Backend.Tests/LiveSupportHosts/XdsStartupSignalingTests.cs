using System.Collections.Specialized;
using System.Configuration;
using System.Security.Claims;
using Backend.Tests.SelfHost;
using Backend.Tests.Signaling;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.Framework.Core;
using FeatureToggles = Dratavo.DorriRo.Framework.Core.FeatureToggles;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.Session.Model;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Host.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Xds;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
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
        // The program's container as TestServerHost fakes it, with this host's own registrations.
        var container = new TestServerHost().Container;
        container.RegisterInstance(Stub.Of<IConfigurationManager>((m, _) => m switch
        {
            "GetConnectionString" => Unreachable,
            "get_ConnectionStrings" => new ConnectionStringSettingsCollection(),
            "get_AppSettings" => new NameValueCollection(),
            _ => null,
        }));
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
        services.AddSingleton(Stub.Of<IRoomDataProvider>());
        services.AddSingleton(Stub.Of<IRoomParticipantDataProvider>((m, _) => m == "GetByRoomIdAsync" ? new List<Guid>() : null));
        services.AddSingleton(Stub.Of<IChatServiceDataProvider>());
        services.AddSingleton(Stub.Of<IPresenceDataProvider>());
        services.AddSingleton(Stub.Of<ChatAccessControl>());
        services.AddSingleton(Stub.Of<IMcDsServiceClient>());
        services.AddSingleton(Stub.Of<IConfigurationService>());
        services.AddSingleton(Stub.Of<IDirectoryAccessorService>((m, _) => m == "GetAttachmentServiceConfig" ? new AttachmentServiceConfig { StorageFolder = storageFolder } : null));
    }

    /// <summary>
    /// Starts 015's Startup with presence on (the toggle the XDS host reads), runs <paramref name="test"/> against
    /// the channel it maps and stops it; <paramref name="fakes"/> replaces further data providers.
    /// </summary>
    private static async Task WithChannel(Action<IServiceCollection> fakes, Func<Uri, Task> test)
    {
        var storage = Directory.CreateTempSubdirectory("xds-signaling").FullName;
        var toggles = FeatureToggles.Toggles;
        FeatureToggles.Toggles = toggles.Where(t => t.Id != "MellerexPresenceDev").Append(new FeatureToggleConfigElement { Id = "MellerexPresenceDev", IsEnabled = true }).ToList();
        Uri channel = null;
        var chat = new ServiceHost("chat", new Startup(), new ServiceConfigSection { Name = "chat", Port = 1, EndPoint = "dorriro/chat" }, (_, unity, configure, configureServices) =>
        {
            var builder = new HostBuilder().UseOwnUnityServiceProvider(unity)
                .ConfigureAppConfiguration((_, config) => config.AddMellerexConfigurations())
                .ConfigureLogging(logging => logging.ClearProviders())
                .ConfigureWebHost(web => web.UseKestrel().UseUrls("http://127.0.0.1:0")
                    .ConfigureServices(services =>
                    {
                        services.AddResponseCompression();
                        configureServices(services);
                        AddFakes(services, storage);
                        fakes?.Invoke(services);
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
        try
        {
            chat.StartService(container);
            await test(channel);
        }
        finally
        {
            await chat.StopService();
            FeatureToggles.Toggles = toggles;
            Directory.Delete(storage, true);
        }
    }

    [Fact]
    public Task ClientsConnectOverTheChannelTheStartupMapsAndACandidateIsRoutedByTheCallHandler() => WithChannel(null, async channel =>
    {
        // The channel the Startup maps.
        using var a = await SignalingClient.ConnectAsync(channel);
        using var b = await SignalingClient.ConnectAsync(channel);

        var body = new { callId = Guid.NewGuid(), iceCandidates = new[] { new { candidate = "candidate:1 1 udp 1 127.0.0.1 5000 typ host", sdpMid = "0" } } };
        await a.SendAsync("CALL_MEDIA_ICE_CANDIDATES", 2, body, new { pid = b.UserId, cid = b.ConnectionId });
        var received = await b.ReceiveAsync("CALL_MEDIA_ICE_CANDIDATES");

        Assert.Equal(a.ConnectionId, received.GetProperty("src").GetProperty("cid").GetGuid());
        Assert.StartsWith("candidate:1", received.GetProperty("body").GetProperty("iceCandidates")[0].GetProperty("candidate").GetString());
    });

    /// <summary>The room's rows as the room data providers return them.</summary>
    private static Action<IServiceCollection> Room(RoomData room, Func<List<Guid>> participants) => services => services
        .AddSingleton(Stub.Of<IRoomDataProvider>((m, a) => m == "GetRoomByRoomId" && (Guid)a[0] == room.Id ? new[] { room }.AsEnumerable() : null))
        .AddSingleton(Stub.Of<IRoomParticipantDataProvider>((m, _) => m == "GetByRoomIdAsync" ? participants() : null));

    [Fact]
    public async Task RoomRequestIsAnsweredByTheRoomHandler()
    {
        var room = new RoomData { Id = Guid.NewGuid(), Name = "support", RoomType = 0 };
        var member = Guid.NewGuid();
        await WithChannel(Room(room, () => [member]), async channel =>
        {
            using var client = await SignalingClient.ConnectAsync(channel);

            await client.SendAsync("ROOM_GET_BY_ID", 0, new { roomId = room.Id });
            var reply = await client.ReceiveAsync("ROOM_GET_BY_ID");

            Assert.Equal(200, reply.GetProperty("status").GetInt32());
            Assert.Equal(room.Id, reply.GetProperty("body").GetProperty("room").GetProperty("id").GetGuid());
            Assert.Equal("support", reply.GetProperty("body").GetProperty("room").GetProperty("nm").GetString());
        });
    }

    [Fact]
    public async Task ChatMessageIsStoredDeliveredToTheRoomAndAcknowledged()
    {
        var room = new RoomData { Id = Guid.NewGuid(), Name = "chat", RoomType = 0 };
        SignalingClient a = null, b = null;
        var stored = new List<ChatMessage>();
        await WithChannel(services =>
        {
            Room(room, () => [a.UserId, b.UserId])(services);
            services.AddSingleton(Stub.Of<IChatServiceDataProvider>((m, args) => { if (m == "AddMessage") lock (stored) stored.Add((ChatMessage)args[0]); return null; }));
        }, async channel =>
        {
            using var sender = a = await SignalingClient.ConnectAsync(channel);
            using var receiver = b = await SignalingClient.ConnectAsync(channel);

            await a.SendAsync("CHAT_MESSAGE", 0, new { chatMessage = new { roomId = room.Id, content = "hello", timestamp = 1 } });
            var delivered = await b.ReceiveAsync("CHAT_MESSAGE");
            var toSender = new[] { await a.ReceiveAsync("CHAT_MESSAGE"), await a.ReceiveAsync("CHAT_MESSAGE") };

            Assert.Equal("hello", delivered.GetProperty("body").GetProperty("chatMessage").GetProperty("content").GetString());
            Assert.Equal(a.UserId, delivered.GetProperty("body").GetProperty("chatMessage").GetProperty("src").GetGuid());
            var ack = Assert.Single(toSender, m => m.GetProperty("knd").GetInt32() == 1);
            Assert.Equal(200, ack.GetProperty("status").GetInt32());
            Assert.Equal("hello", ((TextChatMessage)Assert.Single(stored)).Content);
        });
    }

    [Fact]
    public async Task PresenceRequestIsAnsweredByThePresenceHandler()
    {
        var user = Guid.NewGuid();
        await WithChannel(services => services.AddSingleton(Stub.Of<IPresenceDataProvider>((m, a) => m == "GetUsersStatesAsync"
            ? ((IEnumerable<Guid>)a[0]).Select(id => new PresenceData { UserId = id, Status = PresenceStatus.Busy })
            : null)), async channel =>
        {
            using var client = await SignalingClient.ConnectAsync(channel);

            await client.SendAsync("PR_GET", 0, new { pids = new[] { user } });
            var state = (await client.ReceiveAsync("PR_GET")).GetProperty("body").GetProperty("states")[0];

            Assert.Equal(user, state.GetProperty("userId").GetGuid());
            Assert.Equal((int)PresenceStatus.Busy, state.GetProperty("status").GetInt32());
        });
    }
}
