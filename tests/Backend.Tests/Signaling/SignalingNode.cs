using System.Net.WebSockets;
using System.Reflection;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Models;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Mapper.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Host.Common;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.FileTransfer;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Route;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Backend.Tests.Signaling;

/// <summary>SignalingRoutingMap_* procedures in memory, one table shared by every node as the database is.</summary>
public class FakeRouteDataProvider : IRouteDataProvider
{
    private readonly List<RouteMapModel> rows = new();

    private Task<T> Locked<T>(Func<T> f)
    {
        lock (rows) return Task.FromResult(f());
    }

    public Task UpsertAsync(RouteMapModel data, bool isDevice, CancellationToken ct) =>
        Locked(() => { rows.RemoveAll(r => r.ConnectionId == data.ConnectionId); rows.Add(data); return 0; });
    public Task DeleteAsync(Guid cid, string serverId, CancellationToken ct) =>
        Locked(() => rows.RemoveAll(r => r.ConnectionId == cid && r.ServerId == serverId));
    public Task<IEnumerable<RouteMapModel>> GetDataAsync(RouteMapModel filter, CancellationToken ct) => Locked(() => (IEnumerable<RouteMapModel>)rows.ToList());
    public Task<List<RouteMapModel>> GetByCidAsync(Guid cid, CancellationToken ct) => Locked(() => rows.Where(r => r.ConnectionId == cid).ToList());
    public Task<RouteMapModel> GetDeviceByPidAsync(Guid pid, CancellationToken ct) => Locked(() => rows.LastOrDefault(r => r.ParticipantId == pid));
    public Task<List<RouteMapModel>> GetUserByPidAsync(Guid pid, CancellationToken ct) => Locked(() => rows.Where(r => r.ParticipantId == pid).ToList());
    public Task<int> BatchDeleteByServerIdAsync(string serverId, CancellationToken ct) => Locked(() => rows.RemoveAll(r => r.ServerId == serverId));
}

/// <summary>Stands in for an interface of another part: answers each call from a function of its name and arguments.</summary>
public class Stub : DispatchProxy
{
    private Func<string, object[], object> answer;

    public static T Of<T>(Func<string, object[], object> answer = null) where T : class
    {
        var proxy = Create<T, Stub>();
        ((Stub)(object)proxy).answer = answer ?? ((_, _) => null);
        return proxy;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        var value = answer(method.Name, args);
        var type = method.ReturnType;
        if (type == typeof(Task)) return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = value ?? (type.GenericTypeArguments[0].IsValueType ? Activator.CreateInstance(type.GenericTypeArguments[0]) : null);
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GenericTypeArguments[0]).Invoke(null, [result]);
        }
        return value ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
    }
}

/// <summary>
/// One signalling server on 127.0.0.1 set up by 058's AddSignalingDependency and ConfigureSignaling;
/// the participant, room, configuration and storage services of other parts are stubs, the SQL providers are fakes.
/// </summary>
public sealed class SignalingNode : IAsyncDisposable
{
    public const string Channel = "/signaling/api/v1/signaling/channel";

    private readonly WebApplication app;

    public string ServerId { get; }
    public Uri Uri { get; private set; }
    public string StorageFolder { get; }
    public IServiceProvider Services => app.Services;

    private SignalingNode(string serverId, FakeRouteDataProvider routes, Action<IServiceCollection> addServices)
    {
        ServerId = serverId;
        StorageFolder = Directory.CreateTempSubdirectory("signaling").FullName;
        UnifiedMessageContentRegistrar.RegisterUnifiedMessages();

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        var services = builder.Services;

        // 058's registrations; the SQL providers are replaced by fakes (no SQL Server here, the executor is never reached).
        services.AddSignalingDependency("Server=127.0.0.1,1;Connect Timeout=1");
        services.Configure<FileTransferSettings>(s => { s.MinChunkSize = 100; s.MaxChunkSize = 1000; s.AcknowledgementWindow = 4; });
        services.AddSingleton<IRouteDataProvider>(routes);
        services.AddSingleton(Stub.Of<IFileTransferDataProvider>());

        // What the other live-support parts register (113/061/021/015).
        services.AddAutoMapper(typeof(UnifiedMessageProfile).Assembly);
        services.AddTransient<IMessagingService, MessagingService>();
        services.AddMemoryCache();
        services.AddSingleton<IMemoryCacheWrapper, MemoryCacheWrapper>();
        services.AddSingleton(Stub.Of<ISignalingServerInfoProvider>((m, _) => m == "GetServerId" ? (object)serverId : SignalingServerType.OS1));
        services.AddSingleton(Stub.Of<IParticipantService>((m, a) => m switch
        {
            "GetOrCreateParticipantIdByExternalId" => new CommonUserEntity { UserId = Guid.Parse((string)a[0]), ExternalId = (string)a[0], UserName = (string)a[1], Type = ParticipantType.User },
            "GetByIds" => ((IEnumerable<Guid>)a[0]).Select(id => new MellerexParticipant { Id = id, ExternalId = id.ToString(), Type = ParticipantType.User }).ToList(),
            _ => null
        }));
        services.AddSingleton(Stub.Of<IRoomSettingsService>((_, _) => new RoomSettings { ParticipantLimitPerRoom = 5 }));
        services.AddSingleton(Stub.Of<IRoomServiceClient>((m, _) => m == "GetRoomParticipants" ? new List<Guid>() : null));
        services.AddSingleton(Stub.Of<IAccessControlService>());
        services.AddSingleton(Stub.Of<IMcDsServiceClient>());
        services.AddSingleton(Stub.Of<IConfigurationService>((m, _) => m == "GetAttachmentsConfigurationAsync" ? new AttachmentsConfiguration { Enabled = true, MaximumSizeBytes = 1_000_000 } : null));
        services.AddSingleton(Stub.Of<IDirectoryAccessorService>((m, _) => m == "GetAttachmentServiceConfig" ? new AttachmentServiceConfig { StorageFolder = StorageFolder } : null));
        addServices?.Invoke(services);

        app = builder.Build();
        // 058's ConfigureSignaling, behind an authentication that names the user by the "u" query value.
        app.Use((context, next) =>
        {
            context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("UserId", context.Request.Query["u"]), new Claim("FirstName", "Test")], "test"));
            return next(context);
        });
        app.ConfigureSignaling(app.Services);
    }

    /// <param name="addServices">Further registrations, e.g. another service host's dependencies.</param>
    public static async Task<SignalingNode> StartAsync(string serverId, FakeRouteDataProvider routes, Action<IServiceCollection> addServices = null)
    {
        var node = new SignalingNode(serverId, routes, addServices);
        await node.app.StartAsync();
        node.Uri = new Uri(node.app.Urls.First().Replace("http", "ws") + Channel);
        return node;
    }

    /// <summary>Makes the other node reachable from this one, as the host does with its peers' handlers.</summary>
    public void AddPeer(SignalingNode peer) =>
        Services.GetRequiredService<IInterMellerexServerManager>().AddServer(peer.ServerId, SignalingServerType.OS1, peer.Services.GetRequiredService<IInterMellerexMessageHandler>());

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
        // The folder stays: an upload session's timer may still remove its temporary file after the node stops.
    }
}

/// <summary>A client of the channel: JSON text messages and binary file-transfer frames.</summary>
public sealed class SignalingClient : IDisposable
{
    private readonly ClientWebSocket socket = new();
    private int nextId;

    public Guid UserId { get; } = Guid.NewGuid();
    public Guid ConnectionId { get; private set; }

    /// <summary>Called with each binary frame that <see cref="ReceiveAsync"/> passes over.</summary>
    public Func<byte[], Task> OnBinary { get; set; }

    public static Task<SignalingClient> ConnectAsync(SignalingNode node) => ConnectAsync(node.Uri);

    public static async Task<SignalingClient> ConnectAsync(Uri channel)
    {
        var client = new SignalingClient();
        await client.socket.ConnectAsync(new Uri($"{channel}?u={client.UserId}"), CancellationToken.None);
        await client.SendAsync("SETUP", 0, new { });
        var setup = await client.ReceiveAsync("SETUP");
        client.ConnectionId = setup.GetProperty("body").GetProperty("ep").GetProperty("cid").GetGuid();
        return client;
    }

    public Task SendAsync(string name, int kind, object body, object dst = null) =>
        socket.SendAsync(Encoding.UTF8.GetBytes(JsonHelper.Serialize(new { id = ++nextId, typ = name, knd = kind, dst, body })),
            WebSocketMessageType.Text, true, CancellationToken.None);

    public Task SendAsync(byte[] frame) => socket.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None);

    /// <summary>Next text message of that name; other messages are skipped, binary frames go to <see cref="OnBinary"/>.</summary>
    public async Task<JsonElement> ReceiveAsync(string name)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var buffer = new byte[64 * 1024];
        while (true)
        {
            var result = await socket.ReceiveAsync(buffer, timeout.Token);
            if (result.MessageType != WebSocketMessageType.Text)
            {
                if (OnBinary != null) await OnBinary(buffer[..result.Count]);
                continue;
            }
            var message = JsonDocument.Parse(buffer.AsMemory(0, result.Count)).RootElement.Clone();
            if (message.GetProperty("typ").GetString() == name) return message;
        }
    }

    public void Dispose() => socket.Dispose();
}
