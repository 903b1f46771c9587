using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Application.Core.Comm.Abstractions;
using Application.Core.Comm.Aggregates;
using Application.Core.Comm.Contracts.DeviceConnect;
using Application.Core.Comm.Contracts.DeviceMux;
using Backend.Tests.CommConnections;
using Backend.Tests.SelfHost;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Integration.AgentService;
using Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.Integration.DorriRo.RPC;
using Ida.Server;
using Ida.Server.Common;
using Ida.Server.InsightDB.Interfaces;
using Ida.Server.Logging;
using Ida.Server.McMessages;
using Ida.Server.Services;
using Ida.Server.Services.Chat;
using Ida.Server.Services.FindDevice;
using Ida.Server.Utils;
using Landanix.Contracts;
using Landanix.Shared;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Xunit;
using CommNotifyMsg = Dratavo.Comm.Protocol.CommNotifyMsg;

namespace Backend.Tests.IdaServer;

// The server keeps its services, device list and message handlers in statics, so its tests share
// one server and run alone.
[CollectionDefinition(nameof(IdaServerCollection), DisableParallelization = true)]
public class IdaServerCollection : ICollectionFixture<IdaServerFixture>;

/// <summary>
/// One Ida server on a free loopback port, started by its own Start with the services its
/// ContainerExtensions.Register joins for these jobs. Register itself loads the system database's
/// keys, so the SQL Server data interfaces are fakes here and the connection strings are empty:
/// every step that needs SQL Server fails at once (Start ends after listening, at
/// landanix_StartService).
/// </summary>
public sealed class IdaServerFixture : IAsyncLifetime
{
    public const int AgentBuild = 260000000;

    private readonly string _dir = Directory.CreateTempSubdirectory("ida-server-").FullName;
    private Ida.Server.Server _server;

    /// <summary>Links the server opened whose closing it has not yet finished processing.</summary>
    private int _serverLinks;

    public int Port { get; } = CommPeers.FreePort();
    public IConfigurationRoot AppConfiguration { get; private set; }
    public ServiceProvider Services { get; private set; }

    /// <summary>Devices the landanix_GetLvSession procedure returns for a live view session.</summary>
    public List<string> SessionDevices { get; } = new();

    /// <summary>External ids the chat participant service was asked for.</summary>
    public ConcurrentQueue<string> Participants { get; } = new();

    /// <summary>Texts the signalling handler received from devices.</summary>
    public ConcurrentQueue<string> ChatTexts { get; } = new();

    public async Task InitializeAsync()
    {
        var certificate = Path.Combine(_dir, "servercert.pfx");
        File.WriteAllBytes(certificate, CommPeers.Certificate.Export(X509ContentType.Pfx));
        AppConfiguration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["landanix_instance_id"] = "1",
            ["agent_server:port"] = Port.ToString(),
            ["agent_server:url"] = $"127.0.0.1:{Port}",
            ["agent_server:auth_timeout"] = "1000",
            ["agent_server:server_cert_file"] = certificate,
            ["agent_server:device_config_update_check_period"] = "01:00:00",
            ["agent_server:device_inactivity_threshold_minutes"] = "60",
            ["mc_client:mc_server_cert_file"] = certificate,
        }).Build();
        var configuration = new Configuration
        {
            AppConfiguration = AppConfiguration,
            GlobalConfiguration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["sqlConnectionString"] = "",
                ["im_sqlConnectionString"] = "",
                ["chat_sqlConnectionString"] = "",
            }).Build()
        };
        // The key the service secret (landanix_GetServiceSecret) would give.
        JwtSecurityTokenHelpers.JwtSigningKey = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(CommPeers.SigningKey));

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfigurationService>(new FixedConfiguration(configuration));
        services.AddSingleton<IDeviceContextManager>(sp => new InMemoryDeviceStatus(new DeviceContextManager(sp.GetRequiredService<IConfigurationService>()), () => Interlocked.Decrement(ref _serverLinks)));
        services.AddSingleton<IDeviceBalancingService, DeviceBalancingService>();
        services.AddSingleton<IDeviceConfigurationRepository, NoConfigurations>();
        services.AddSingleton<IDeviceConfigurationService, DeviceConfigurationService>();
        services.AddSingleton<IConnectionValidator, Ida.Server.Chat.CommConnectionValidator>();
        services.AddSingleton(FakeOf.Create<IMellerexServerIdProvider>());
        services.AddSingleton(FakeOf.Create<IInterMellerexServerManager>());
        services.AddSingleton<IXASServerCommands, LANDANIXServerCommandsHandler>();
        services.AddSingleton(FakeOf.Create<IXSightCommands>());
        services.AddSingleton<IInterMellerexMessageHandler, DummyInterMellerexMessageHandler>();

        services.AddSingleton<LiveViewSaveSession>();
        services.AddSingleton<LiveViewService>();
        services.AddSingleton<ILiveViewIndoorService>(p => p.GetRequiredService<LiveViewService>());
        services.AddSingleton<ILiveViewLandanixService>(p => p.GetRequiredService<LiveViewService>());
        services.AddSingleton(FakeOf.Create<IDratavoSearchService>(("GetDevices", (_, _) => (IReadOnlyCollection<string>)SessionDevices.ToList())));
        // Without a LocationService connection string the location part adds its pass-through inspector.
        services.AddLocationInspectors(new ConfigurationBuilder().Build());

        services.AddSingleton<IFindDeviceLandanixService, FindDeviceService>();
        services.AddSingleton<IFindDeviceXdsServiceFactory, FindDeviceXdsServiceFactory>();
        services.AddSingleton<FindDeviceXdsServiceWrapper>();
        services.AddSingleton<IFindDeviceXdsServiceWrapper>(sp => sp.GetRequiredService<FindDeviceXdsServiceWrapper>());
        services.AddSingleton<IFindDeviceXdsService>(sp => sp.GetRequiredService<FindDeviceXdsServiceWrapper>());
        services.AddKeyedSingleton<IFindDeviceMessageDispatcher, FindFeedDispatcher>("FindFeed");
        services.AddSingleton<IFindDeviceIndoorService, FindDeviceIndoorService>();
        services.AddSingleton<IFindDeviceMessageProcessor, DeviceSearchProcessor>();
        services.AddSingleton<IFindDeviceLandanixMessageHandler, FindDeviceLandanixMessageHandler>();
        // landanix_SearchDevice: the devices whose name holds the search text.
        services.AddSingleton(FakeOf.Create<IFindDeviceData>(("SearchDevice", (_, a) => Task.FromResult(
            JsonSerializer.Serialize(new[] { new { dId = "near-1", dName = $"{a[1]} printer" } })))));
        services.AddSingleton(FakeOf.Create<IDataDeliveryEventStorage>());
        services.AddSingleton(FakeOf.Create<IFindDeviceInspector>());
        services.AddSingleton<IDataDeliveryService, DataDeliveryService>();

        services.AddSingleton<IChatMuxMessageService, ChatMuxMessageService>();
        services.AddSingleton<IParticipantService>(FakeOf.Create<IParticipantService>(("GetOrCreateParticipantIdByExternalId", (_, a) =>
        {
            Participants.Enqueue((string)a[0]);
            return Task.FromResult(new CommonUserEntity { UserId = Guid.NewGuid(), ExternalId = (string)a[0] });
        })));
        services.AddSingleton<ISocketMessageHandler>(new RefusingSignaling(ChatTexts));

        Services = services.BuildServiceProvider();
        // ContainerExtensions.Init without its chat-service configuration (signalling host handlers).
        Container.Init(Services);
        ApplicationLogging.LoggerFactory = Services.GetRequiredService<Microsoft.Extensions.Logging.ILoggerFactory>();

        // The first deployment server made becomes Server.Instance, whose device pool the server's
        // code uses; one that another test left there (the location server's, which nothing
        // disposes) would take the place of this one.
        Dratavo.MobiControl.DeploymentServer.Server.Instance = null;
        _server = new Ida.Server.Server();
        try
        {
            await _server.Start();
        }
        catch (InvalidOperationException e) when (e.Message.Contains("ConnectionString", StringComparison.Ordinal))
        {
            // landanix_StartService, after the server listens, needs SQL Server.
        }

        // The queue is told of each link as it opens and as it closes; a link the peer closed is
        // cleaned up (DeviceContextManager.Cleanup), and the others need nothing more.
        Dratavo.MobiControl.DeploymentServer.Server.Instance.Protocol.Queue.Preprocessor += message =>
        {
            if (message is CommNotifyMsg notify && notify.NotifyType != CommNotifyMsg.NotifyTypes.SocketDisconnected)
            {
                Interlocked.Add(ref _serverLinks, notify.NotifyType == CommNotifyMsg.NotifyTypes.Connected ? 1 : -1);
            }
        };
    }

    public async Task DisposeAsync()
    {
        // A cleanup still to run when Stop disposes the device pool throws out of its async void
        // method and ends the test host, so the server first finishes with the links the tests
        // closed.
        await CommPeers.WaitFor(() => Volatile.Read(ref _serverLinks), links => links == 0);
        _server?.Stop();
        Services?.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>A token as the console issues it to a device (IssueTokenAsync).</summary>
    public static string TokenFor(string deviceId) =>
        JwtSecurityTokenHelpers.JwtSign(new JwtPayload("landanix", "landanix", [new Claim("sub", deviceId)], DateTime.Now, DateTime.Now.AddDays(1), DateTime.Now));

    /// <summary>Connects a device agent with the agent's comm client, checked in when a token is given.</summary>
    public async Task<Agent> ConnectAgent(string deviceId, string token = null, int build = AgentBuild)
    {
        var agent = new Agent(deviceId);
        Assert.True(await agent.Client.ConnectAsync("127.0.0.1", Port));
        if (token != null)
        {
            agent.Reply = await agent.CheckIn(token, build);
        }

        return agent;
    }

    /// <summary>
    /// Connects as a back-end server does and registers with IXASServerCommands (as 059 does).
    /// </summary>
    public async Task<(CommEnvironment Environment, ICommConnection Connection)> ConnectBackEnd()
    {
        var environment = new CommEnvironment();
        environment.Configuration.Ssl = true;
        var connection = await environment.ConnectAsync("127.0.0.1", Port, null, true, 5000);
        var hostId = Guid.NewGuid();
        var token = await connection.CreateChannel<IXASServerCommands>().RegisterClient(hostId.ToString(), 1, CommConnectionsHelper.GenerateToken(hostId));
        Assert.True(CommConnectionsHelper.ValidateToken(Guid.Empty, token));
        return (environment, connection);
    }

    /// <summary>
    /// Sets an agent_server value and reloads the configuration, as the server re-reads it on change.
    /// </summary>
    public void SetServerSetting(string key, string value)
    {
        AppConfiguration["agent_server:" + key] = value;
        AppConfiguration.Reload();
    }

    /// <summary>
    /// A device agent: the agent's comm client (src/Dratavo.Comm) sending the agent's own messages
    /// (124). The server's message classes are the ones registered in this process, so what arrives
    /// here is read back into the agent's classes and not processed by the server's code.
    /// </summary>
    public sealed class Agent : IDisposable
    {
        public Agent(string deviceId)
        {
            DeviceId = deviceId;
            Client.Queue.Preprocessor += _ => throw new OperationCanceledException("the agent only reads what arrives");
        }

        public string DeviceId { get; }
        public CommClient Client { get; } = new() { CommVersion = CommVersion.V2_08 };
        public AuthReply Reply { get; set; }
        public bool IsConnected => Client.DataLink?.IsConnected == true;

        public async Task<AuthReply> CheckIn(string token, int build = AgentBuild)
        {
            var payload = new DeviceConnectPayload
            {
                Build = build,
                Token = token,
                DeviceInfoData = new DeviceConnectPayload.DeviceInfo
                {
                    DeviceId = DeviceId, Model = "m", Manufacturer = "x", Carrier = "", InternalStorage = 1, SystemStorage = 1, OsVersion = "1", BatterySize = 1
                },
                HasDevInfo = false,
                Offset = 0,
                OsId = 2,
                TimeStart = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            return await Connect(JsonSerializer.Serialize(payload));
        }

        /// <summary>Sends a connect message with the given payload and reads the server's reply.</summary>
        public async Task<AuthReply> Connect(string payload)
        {
            var reply = Client.WaitMessageAsync((int)BaseDorriRoMsgKind.DEVICE_CONNECT_MSG, 5000);
            Client.Send(new DeviceConnectMessage { Id = 1, DeviceId = DeviceId, JsonString = payload });
            var message = AsAgent<DeviceConnectMessage>(await reply);
            return message == null ? null : JsonSerializer.Deserialize<AuthReply>(message.JsonString);
        }

        public Task<DeviceMuxMessage> NextMux(int timeoutMilliseconds = 5000) =>
            Client.WaitMessageAsync((int)BaseDorriRoMsgKind.DEVICE_MUX_MSG, timeoutMilliseconds).ContinueWith(t => AsAgent<DeviceMuxMessage>(t.Result));

        public void SendMux(DeviceMuxMessageKind kind, string payload) =>
            Client.Send(new DeviceMuxMessage { Id = 1, MessageType = kind, Payload = new DeviceMuxPayload(payload) });

        public void Dispose()
        {
            Client.Disconnect();
            Client.Dispose();
        }

        private static T AsAgent<T>(Message message) where T : Message, new()
        {
            if (message == null)
            {
                return null;
            }

            using var frame = new MemoryStream();
            message.Serialize(frame);
            frame.Position = 0;
            var agentMessage = new T();
            agentMessage.Deserialize(frame);
            return agentMessage;
        }
    }

    private sealed class FixedConfiguration(Configuration configuration) : IConfigurationService
    {
        public Configuration Get() => configuration;
    }

    /// <summary>
    /// DeviceContextManager whose landanix_DeviceConnect procedure (RegisterDevice) succeeds with no
    /// configurations or live view sessions for the device, and that tells when a cleanup has run.
    /// </summary>
    private sealed class InMemoryDeviceStatus(DeviceContextManager manager, Action cleanedUp) : IDeviceContextManager
    {
        public void Cleanup(ICommConnection connection)
        {
            manager.Cleanup(connection);
            cleanedUp();
        }

        public Task RegisterDevice(DeviceContext context, bool configRequest = false, int? timeZone = null) => Task.CompletedTask;

        public DeviceContext GetContext(string deviceId) => manager.GetContext(deviceId);

        public DeviceContext GetContext(ICommConnection connection) => manager.GetContext(connection);
    }

    /// <summary>The cook database's device configurations: none.</summary>
    private sealed class NoConfigurations : IDeviceConfigurationRepository
    {
        public Task<IReadOnlyDictionary<string, BatteryDecommissionStatus>> GetBatteryDecomissionStatus(IEnumerable<string> batteryIds) =>
            Task.FromResult<IReadOnlyDictionary<string, BatteryDecommissionStatus>>(new Dictionary<string, BatteryDecommissionStatus>());

        public IAsyncEnumerable<DeviceConfig> GetConfigs() => AsyncEnumerable.Empty<DeviceConfig>();

        public IAsyncEnumerable<DeviceMapEntry> GetDeviceConfigMap(byte landanixId) => AsyncEnumerable.Empty<DeviceMapEntry>();

        public Task<DateTime> GetDeviceMapLastUpdateTime() => Task.FromResult(DateTime.MinValue);
    }

    /// <summary>
    /// The signalling handler's side of a chat text: it resolves the device's participant through
    /// the setup callback and refuses the text, which the server sends back to the device.
    /// </summary>
    private sealed class RefusingSignaling(ConcurrentQueue<string> texts) : ISocketMessageHandler
    {
        public IEnumerable<ISignalingConnection> GetConnectionsByParticipantId(Guid participantId) => [];

        public async Task<IEnumerable<ISignalingConnection>> GetConnectionsByParticipantId(Func<Task<Guid>> getParticipantIdFunc)
        {
            await getParticipantIdFunc();
            return [];
        }

        public Task OnDisconnected(ISignalingConnection connection, bool normalClosure = false) => Task.CompletedTask;

        public async Task<Result<ISignalingConnection, string>> OnReceive(ISignalingConnection connection, string message, Func<bool, Task<SetupRequest>> onSetup)
        {
            texts.Enqueue(message);
            await onSetup(false);
            return new Result<ISignalingConnection, string>(null, "refused: " + message, true);
        }

        public Task OnReceive(ISignalingConnection connection, byte[] message, int offset, int size) => Task.CompletedTask;

        public string GetSupportedSubProtocol() => "test";
    }
}
