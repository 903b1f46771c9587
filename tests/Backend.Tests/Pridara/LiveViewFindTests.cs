using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Application;
using Application.Abstractions;
using Application.Core.Comm;
using Application.Core.Comm.Abstractions;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.Options.ServerConfigs;
using Application.Core.PridaraBus;
using Application.Features.FMD;
using Application.Features.FMD.Strategies.Bluetooth;
using Application.Features.FMD.Strategies.Bluetooth.Abstractions;
using Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Contracts.Primitives;
using Application.Features.LiveView.Monitors.StandardMonitors;
using Application.Features.LiveView.Services;
using Domain.ValueObjects;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Transform.Models;
using Infrastructure.Linux;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.Pridara;

/// <summary>
/// Live view and find-my-device through the application layer as its DI registers it, with the
/// Linux data sources; the Ida server link, the desktop UI pipe and the SQLite stores are fakes.
/// </summary>
// ServiceLocator is static: tests that inject their agent run one after another.
[Collection("PridaraAgent")]
public class LiveViewFindTests : IDisposable
{
    private readonly string _pdb = Path.Combine(Path.GetTempPath(), $"pdb-{Guid.NewGuid():N}.ini");
    private readonly FakeComm _comm = new();
    private readonly FakeUiPipe _ui = new();
    private readonly FakeScheduler _scheduler = new();
    private readonly ServiceProvider _agent;

    public LiveViewFindTests()
    {
        File.WriteAllText(_pdb, "[Device]\nDeviceID=dev-42\nDeviceName=agent\n");
        var services = new ServiceCollection();
        services.AddLogging();
        services.Configure<StartupArgs>(o => { o.Pdb0 = _pdb; o.Pdb1 = ""; });
        services.AddApplicationServices();
        services.AddLinuxInfrastructureServices();
        services.AddSingleton<ICommManagerService>(_comm);
        services.AddSingleton<IPridaraConnection>(_ui);
        services.AddSingleton<ITaskScheduler>(_scheduler);
        services.AddSingleton<IKeyValueStore, FakeKeyValueStore>();
        _agent = services.BuildServiceProvider();
        ServiceLocator.Inject(_agent.GetRequiredService<ISender>(), _agent.GetRequiredService<IPublisher>());
    }

    public void Dispose()
    {
        _agent.Dispose();
        File.Delete(_pdb);
    }

    [Fact]
    public async Task LiveViewStart_FromServer_SchedulesCollectionAndFeedsCpuMonitor()
    {
        var start = """{"typ":"Start","mode":"req","status":"ok","sId":7,"state":"live","vId":1,"vName":"cpu","tLst":[{"tId":1,"dTyp":1,"fr":1,"disp":1}]}""";

        // The handler the agent's DeviceMux dispatch hands LIVE_VIEW_MSG payloads to.
        await _agent.GetRequiredService<ILiveViewMessageHandler>().HandleMessage(new DeviceMuxPayload(start));

        Assert.Equal((typeof(LiveViewCollectionJob), TimeSpan.FromSeconds(1)), Assert.Single(_scheduler.Jobs));

        // One run of the scheduled job, a period after the start, as the job scheduler runs it.
        await Task.Delay(TimeSpan.FromSeconds(1.1));
        var job = _agent.GetRequiredService<LiveViewCollectionJob>();
        await job.PreRun();
        await job.Run();
        await job.PostRun();

        var feed = Assert.Single(_comm.Sent, m => m.MessageType == DeviceMuxMessageKind.LIVE_VIEW_MSG);
        using var json = JsonDocument.Parse(feed.Payload.Value);
        Assert.Equal("Feed", json.RootElement.GetProperty("typ").GetString());
        Assert.Equal(7, json.RootElement.GetProperty("sId").GetInt32());
        var device = json.RootElement.GetProperty("devLst")[0];
        Assert.Equal("dev-42", device.GetProperty("dId").GetString());
        var topic = device.GetProperty("tLst")[0];
        Assert.Equal(1, topic.GetProperty("tId").GetInt32());
        // The CPU use read from /proc/stat.
        var value = topic.GetProperty("vLst")[0].GetProperty("v").GetInt32();
        Assert.InRange(value, 0, 100);
    }

    [Fact]
    public void LiveViewPush_LocationOutsideTheFence_SendsTheOutsideNotice()
    {
        var location = new TopicIn { TopicId = new TopicId((int)StandardMonitorKind.LOCATION), Display = 1, Fence = [44000000, -80000000, 43000000, -79000000] };
        var store = _agent.GetRequiredService<ILiveViewDataStore>();
        store.Register(LvSession.FromLvStart(new LvStart { SessionId = new SessionId(9), Topics = [location] }));

        var feeds = store.PokeSessions([(location.ToTopicIdentifier(), new LiveViewResult("45.0,-79.5"))]);

        // Only the notice goes out: topic 0 with no results.
        var topic = Assert.Single(Assert.Single(Assert.Single(feeds).DeviceLists).Data);
        Assert.Equal(0, topic.TopicId.Value);
        Assert.Empty(topic.Results);
    }

    [Fact]
    public async Task NetTrackStop_FromServer_RemovesTheAccessPointTopicThatNetTrackStartAdded()
    {
        var store = _agent.GetRequiredService<ILiveViewDataStore>();
        store.Register(LvSession.FromLvStart(new LvStart { SessionId = new SessionId(9), Topics = [] }));
        var handler = _agent.GetRequiredService<ILiveViewMessageHandler>();

        await handler.HandleMessage(new DeviceMuxPayload("""{"typ":"NetTrkStart","mode":"req","status":"ok","sId":9}"""));
        await handler.HandleMessage(new DeviceMuxPayload("""{"typ":"NetTrkStop","mode":"req","status":"ok","sId":9}"""));

        Assert.Empty(store.GetDisplayTopics(new SessionId(9)));
    }

    [Fact]
    public async Task BatteryTemperatureMonitors_BelowZero_ReportTheReading()
    {
        var battery = new ColdBattery();

        Assert.Equal(-20f, (await new BatteryTemperatureCMonitor(battery).Monitor()).Value.AsT3);
        Assert.Equal(-4f, (await new BatteryTemperatureFMonitor(battery).Monitor()).Value.AsT3, 0.001f);
    }

    [Fact]
    public void LinuxBattery_StatusFiles_GiveTheChargingStateAndFullCapacity()
    {
        var read = typeof(LinuxBatteryApi).GetMethod("GetBatteryInfo", BindingFlags.NonPublic | BindingFlags.Static);
        BatteryInfo Read(string status) => (BatteryInfo)read.Invoke(null, [new List<Dictionary<string, string>> { new() { ["status"] = status, ["energy_now"] = "30000000\n", ["energy_full"] = "60000000\n" } }]);

        // The files under /sys/class/power_supply/BAT0 end in a line break.
        Assert.Equal(BatteryInfo.BatteryStatus.Discharging, Read("Discharging\n").Plugged);
        Assert.Equal(BatteryInfo.BatteryStatus.Charging, Read("Charging\n").Plugged);
        // A 60 Wh battery (energy_full in µWh) has a full charge capacity of 60000 mWh.
        Assert.Equal(60000, Read("Full\n").Health);
    }

    [Fact]
    public void LinuxBattery_ChargeFilesInsteadOfEnergy_GiveTheLevelAndFullCapacity()
    {
        var read = typeof(LinuxBatteryApi).GetMethod("GetBatteryInfo", BindingFlags.NonPublic | BindingFlags.Static);
        // charge_* in µAh with the design voltage in µV: 2.6 of 5.2 Ah at 11.4 V.
        var info = (BatteryInfo)read.Invoke(null, [new List<Dictionary<string, string>> { new() { ["status"] = "Discharging\n", ["charge_now"] = "2600000\n", ["charge_full"] = "5200000\n", ["voltage_min_design"] = "11400000\n" } }]);

        Assert.Equal(50, info.Level);
        // 5.2 Ah at 11.4 V hold 59.28 Wh.
        Assert.Equal(59280, info.Health);
    }

    [Fact]
    public async Task WifiAvailableAccessPointsMonitor_ReportsTheAccessPointListAsJson()
    {
        var value = (await new WifiAvailableAccessPointsMonitor(new NearbyWifi()).Monitor()).Value.AsT0;

        using var json = JsonDocument.Parse(value);
        Assert.Equal("aa:bb:cc:dd:ee:ff", Assert.Single(json.RootElement.EnumerateArray()).GetProperty("bssid").GetString());
    }

    [Fact]
    public void HoverResult_StorageUsedShortName_ShowsTheStorageReading()
    {
        var store = _agent.GetRequiredService<ILiveViewDataStore>();
        store.PushResult(new TopicIdentifier { Kind = StandardMonitorKind.USED_MEMORY }, new LiveViewResult(40));
        store.PushResult(new TopicIdentifier { Kind = StandardMonitorKind.USED_STORAGE }, new LiveViewResult(75));

        Assert.Equal("75", store.GetHoverResult(new SessionId(1), "storused"));
    }

    [Fact]
    public async Task CommConnect_ServerListedOnAnInterfaceWithNoProxyHost_ConnectsDirectly()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var address = $"127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}";
        File.WriteAllText(_pdb, $"[Device]\nDeviceID=dev-42\n[DorriRo]\nserveraddresses={address}\nEthernetProxyExclusions=[{{\"domainName\":\"{address}\"}}]\n");
        var comm = ActivatorUtilities.CreateInstance<CommManagerService>(_agent, new OnEthernet());

        var connect = comm.ConnectAsync();
        try
        {
            // The agent's connection reaches the server itself.
            (await server.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10))).Dispose();
        }
        finally
        {
            server.Stop();
            await Record.ExceptionAsync(() => connect.WaitAsync(TimeSpan.FromSeconds(10)));
            await comm.Stop();
        }
    }

    [Fact]
    public async Task BluetoothStrategy_StoppedBeforeAnyScanResult_StopsTheScanAndUnsubscribes()
    {
        var scanner = new FakeScanner();
        var strategy = new BluetoothStrategy(scanner, NullLogger<BluetoothStrategy>.Instance);

        await strategy.Start("", default);
        await strategy.FindDevice(new Application.Features.FMD.AbstractionLayer.Models.Device { Id = "lost-1" });
        await strategy.Stop(default);

        Assert.False(scanner.Scanning);
        Assert.False(scanner.Subscribed);
    }

    [Fact]
    public async Task BluetoothSignal_BeforeTheBluetoothWatchdogExists_GoesToTheUi()
    {
        var signal = new Application.Features.FMD.AbstractionLayer.Models.FinderData { Type = "signal_strength", Data = new Dictionary<string, int> { ["RSSI"] = -60, ["Proximity"] = 1 } };

        await _agent.GetRequiredService<PridaraFinder>().OnReceive(signal);

        Assert.Contains("signal_strength", await _ui.FinderData.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    private sealed class FakeScanner : IBluetoothLEScanner
    {
        public event EventHandler<Application.Features.FMD.AbstractionLayer.Models.Device> DataReceived;
        public bool Scanning;
        public bool Subscribed => DataReceived is not null;
        public Task StartScan(string deviceID) => Task.FromResult(Scanning = true);
        public Task StopScan() => Task.FromResult(Scanning = false);
    }

    private sealed class OnEthernet : IExternalApi<ConnectedNetwork>
    {
        public async IAsyncEnumerable<ConnectedNetwork> Fetch()
        {
            await Task.Yield();
            yield return new ConnectedNetwork("Ethernet");
        }
    }

    private sealed class ColdBattery : IExternalApi<BatteryInfo>
    {
        public async IAsyncEnumerable<BatteryInfo> Fetch()
        {
            await Task.Yield();
            yield return new BatteryInfo { Level = 80, Health = 100, Plugged = default, DesignCapacity = 100, TemperatureC = -20 };
        }
    }

    private sealed class NearbyWifi : IExternalApi<WifiInfo>
    {
        public async IAsyncEnumerable<WifiInfo> Fetch()
        {
            await Task.Yield();
            yield return new WifiInfo { SignalStrength = -50, Ssid = "lobby", Bssid = Bssid.Empty, Frequency = 2412, IsMetered = false, Dns = "", SubnetMask = "", AvailableAccessPoints = [new BssidData { Bssid = "aa:bb:cc:dd:ee:ff", Level = -50 }], Channel = 1 };
        }
    }

    private sealed class LocationFeature : IFeature
    {
        public override object GetData(Request request) =>
            request.key == "location" ? "43.6532,-79.3832" : throw new Exception("not valid request");
    }

    [Fact]
    public async Task HuntStart_FromUi_RunsGpsStrategyWithLocationFromXtProducer()
    {
        var programId = "test.b18.location." + Guid.NewGuid().ToString("N");
        using var producer = new HostBuilder().ConfigureServices(services =>
            services.AddXtSockProducerServices(socket =>
            {
                socket.AddIFeature<LocationFeature>();
                socket.AdvertisePlugins([new Plugin(["GPS"], "TestLocation")]);
                socket.AddSocketDetails(new SocketConfig(programId, "linux", "location"));
            })).Build();
        await producer.StartAsync();
        // The producer binds and listens in a background run that goes on after StartAsync returns (late on a
        // loaded machine): wait until it answers the agent's discovery, which the hunt gives one second.
        var xt = _agent.GetRequiredService<IXtSocket>();
        for (var i = 0; i < 600 && !(await xt.DiscoverAsync("linux", "location")).Any(s => s.ProgramId == programId); i++)
            await Task.Delay(50);
        try
        {
            // The UI sends its arguments as a base64 JSON array.
            var device = Convert.ToBase64String(Encoding.UTF8.GetBytes("""{"id":"lost-1","location":"43.6500,-79.3800","isConnected":false}"""));
            await _agent.GetRequiredService<PridaraMessageRouter>().Route($$"""{"kind":"hunt_start","args":["{{device}}"]}""");

            var sent = await _ui.FinderData.Task.WaitAsync(TimeSpan.FromSeconds(10));
            using var json = JsonDocument.Parse(sent);
            var data = json.RootElement.GetProperty("data");
            Assert.Equal("location", data.GetProperty("Type").GetString());
            Assert.Equal(43.6532, data.GetProperty("Data").GetProperty("Latitude").GetDouble());
            Assert.Equal(-79.3832, data.GetProperty("Data").GetProperty("Longitude").GetDouble());
        }
        finally
        {
            // Stops the strategy's 60 s refresh timer.
            _agent.GetRequiredService<PridaraFinder>().StopFinder();
            await producer.StopAsync();
        }
    }

    [Fact]
    public async Task FindSearches_BeforeAnySessionIsStored_SendNoSessionDataAndDoNotFail()
    {
        // No "last_session_data" is stored yet: the device search has no session to search in,
        // and the group search goes out with an empty filter.
        var text = Convert.ToBase64String(Encoding.UTF8.GetBytes("phone"));
        await _agent.GetRequiredService<PridaraMessageRouter>().Route($$"""{"kind":"fd_device_search","args":["{{text}}"]}""");
        Assert.Empty(_comm.Sent);

        await _agent.GetRequiredService<ISender>().Send(new GroupSearchRequest("sales"));

        var sent = Assert.Single(_comm.Sent, m => m.MessageType == DeviceMuxMessageKind.FD_MSG);
        using var json = JsonDocument.Parse(sent.Payload.Value);
        Assert.Equal("GroupSearch", json.RootElement.GetProperty("typ").GetString());
        Assert.Equal("sales", json.RootElement.GetProperty("search").GetString());
        Assert.Equal(0, json.RootElement.GetProperty("filter").GetProperty("dgLst").GetArrayLength());
    }

    [Fact]
    public async Task LostDeviceList_FromUi_BeforeAnySessionIsStored_SendsTheEmptyListAndTheManualFlag()
    {
        await _agent.GetRequiredService<PridaraMessageRouter>().Route("""{"kind":"lost_device_list","args":[]}""");

        Assert.Empty(_comm.Sent);
        Assert.Contains(_ui.Written, json => json.Contains("\"kind\":\"fd_device_list\",\"data\":[]"));
        Assert.Contains(_ui.Written, json => json.Contains("\"kind\":\"manual_add_enable\",\"data\":false"));
    }

    [Fact]
    public void LiveViewWindow_WhenNoUserConfigSetsOne_FallsBackToTheDefault()
    {
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["user"] = """[{"tLst":[]},{"wind":0,"tLst":[]}]""" })
            .Build()
            .Get<LiveViewConfig>(o => o.BindNonPublicProperties = true);

        Assert.Equal(480, config.WindowSize);
    }

    private sealed class FakeComm : ICommManagerService
    {
        public readonly ConcurrentQueue<DeviceMuxMessage> Sent = new();
        public Task SendMuxMessage(DeviceMuxMessage message)
        {
            Sent.Enqueue(message);
            return Task.CompletedTask;
        }

        public int ReconnectionCount { get; set; }
        public bool IsConnected => true;
        public bool IsAuthenticated { get; set; } = true;
        public AgentStatusKind AgentStatus { get; set; }
        public string CurrentlyConnectedTo => "127.0.0.1";
        public Task Start() => Task.CompletedTask;
        public Task SendPulse() => Task.CompletedTask;
        public Task SendDeviceConnect() => Task.CompletedTask;
        public Task<CommTestMsg> SendCommTestMsg(CommTestMsg msg) => throw new NotSupportedException();
        public Task<DeviceMuxMessage> SendVpnMessage(DeviceMuxMessage message) => throw new NotSupportedException();
        public Task<DeviceMuxMessage> WaitDeviceMuxMessageWithType(DeviceMuxMessageKind kind, int timeout) => throw new NotSupportedException();
        public Task<CookedDataMessage> SendCookedDataMessage(CookedDataMessage message) => throw new NotSupportedException();
        public Task SendMellerexMux(MuxMsg message) => throw new NotSupportedException();
        public Task SendSmartInfoMsg(SmartInfoMessage message) => throw new NotSupportedException();
        public Task Stop() => Task.CompletedTask;
        public Task ConnectAsync() => Task.CompletedTask;
        public void RegisterPriorityServer(string server, int priority) { }
        public Task StockServerInfos() => Task.CompletedTask;
    }

    private sealed class FakeUiPipe : IPridaraConnection
    {
        public readonly TaskCompletionSource<string> FinderData = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly ConcurrentQueue<string> Written = new();
        public event EventHandler<string> DataReceived;
        public Task StartAsync(CancellationToken token) => Task.CompletedTask;
        public Task StopAsync(CancellationToken token) => Task.CompletedTask;
        public Task Write<T>(T payload, CancellationToken token)
        {
            var json = JsonSerializer.Serialize<object>(payload);
            Written.Enqueue(json);
            if (json.Contains("\"finder_data\""))
                FinderData.TrySetResult(json);
            return Task.CompletedTask;
        }
    }

    private sealed class FakeScheduler : ITaskScheduler
    {
        public readonly ConcurrentQueue<(Type, TimeSpan)> Jobs = new();
        public void ScheduleJob<T>(TimeSpan period, bool takeWholeTime = true) where T : IJob => Jobs.Enqueue((typeof(T), period));
        public Task RemoveJob<T>() where T : IJob => Task.CompletedTask;
        public Task Execute(CancellationToken token) => Task.CompletedTask;
    }

    private sealed class FakeKeyValueStore : IKeyValueStore
    {
        private readonly ConcurrentDictionary<string, string> _values = new();
        public Task<T?> Get<T>(string key, CancellationToken token = default) where T : struct =>
            Task.FromResult(_values.TryGetValue(key, out var v) ? JsonSerializer.Deserialize<T>(v) : (T?)null);
        public Task<int> Set<T>(string key, T value, CancellationToken token = default) where T : struct
        {
            _values[key] = JsonSerializer.Serialize(value);
            return Task.FromResult(1);
        }
        public Task<string> Get(string key, CancellationToken token = default) => Task.FromResult(_values.GetValueOrDefault(key));
        public Task<int> Set(string key, string value, CancellationToken token = default)
        {
            _values[key] = value;
            return Task.FromResult(1);
        }
    }
}
