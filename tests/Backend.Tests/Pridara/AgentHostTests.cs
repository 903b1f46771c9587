using System.Collections.Concurrent;
using System.Text.Json;
using Application.Abstractions;
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.Options.ServerConfigs;
using Application.Core.PridaraBus.Models;
using Application.Core.XWinTrayBus;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.Models;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Collection.Services;
using Application.Features.OI.Cook.Services;
using Application.Features.OI.Watchlist.Services;
using Domain.Entities;
using Domain.Extensions;
using Domain.ValueObjects;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Infrastructure.Database;
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Xunit;

namespace Backend.Tests.Pridara;

[CollectionDefinition(nameof(AgentHostTests), DisableParallelization = true)]
public class AgentHostCollection;

/// <summary>
/// The agent's host as its Program builds it on Linux, with a database of its own in the test's
/// folder (the command line's connection string over the Linux defaults). Program sets the static
/// ServiceLocator, so these tests run alone, one after another.
/// </summary>
[Collection(nameof(AgentHostTests))]
public class AgentHostTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("pridara-").FullName;
    private string Database => Path.Combine(_dir, "db", "DorriRoDB.db");
    private readonly FakeComm _comm = new();
    private readonly FakeTray _tray = new();

    public AgentHostTests()
    {
        File.WriteAllText(Path.Combine(_dir, "pdb.ini"), "[Device]\nDeviceID=DEV-1\n");
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(_dir, true);
    }

    private IHost Build(Action<IServiceCollection> configure = null, params string[] args) =>
        PRIDARA.Service.Program.Build([
            $"--AgentArgs:Pdb0={Path.Combine(_dir, "pdb.ini")}",
            $"--ConnectionStrings:DefaultConnection=Data Source={Database}",
            "--Serilog:Using:0=Serilog.Sinks.File",
            "--Serilog:MinimumLevel:Default=Debug",
            "--Serilog:WriteTo:0:Name=File",
            $"--Serilog:WriteTo:0:Args:path={Path.Combine(_dir, "agent.log")}",
            .. args], services =>
        {
            services.Replace(ServiceDescriptor.Singleton<ICommManagerService>(_comm));
            services.Replace(ServiceDescriptor.Singleton<IWinTrayConnection>(_tray));
            configure?.Invoke(services);
        });

    private static Task ReceiveConfig(IHost host, params object[] diffs) =>
        host.Services.GetRequiredService<ISender>().Send(new DeviceMuxMessageReceivedCommand(new DeviceMuxMessage
        {
            MessageType = DeviceMuxMessageKind.CONFIG_SYNC_MSG,
            Payload = new DeviceMuxPayload(JsonSerializer.Serialize(new { dId = "DEV-1", cDiff = diffs }))
        }));

    private static object Diff(string type, string json) =>
        new { cId = Guid.NewGuid(), type, op = "add", obj = JsonDocument.Parse(json).RootElement };

    private const string OiProfile = """[{"profileName":"p","cookMask":1,"config":{"collectorsPeriod":15}}]""";
    private const string BatteryWatchlist = """[{"wId":3,"Name":"w","efr":5,"tLst":[{"tId":40,"notify":true,"cfg":{"values":[20]}}]}]""";

    private string Log()
    {
        var file = Directory.GetFiles(_dir, "agent*.log").FirstOrDefault();
        if (file is null) return "";
        using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        return new StreamReader(stream).ReadToEnd();
    }

    private static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(100);
        Assert.True(condition());
    }

    [Fact]
    public async Task AgentStarts_CreatesItsDatabase_AndSchedulesTheOiJobsOnceProfilesArrive()
    {
        using var host = Build();
        await host.StartAsync();
        try
        {
            await Until(() => Log().Contains("Migrations done"));
            Assert.True(File.Exists(Database));

            await ReceiveConfig(host, Diff("profOI", OiProfile), Diff("profWL", BatteryWatchlist));

            await Until(() => Log().Contains("CollectionJob scheduled") && Log().Contains("CookJob scheduled")
                && Log().Contains("WatchlistEvaluationJob scheduled"));
        }
        finally
        {
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task ScheduledJob_IsResolvedInTheScopeOfItsRun_AndDisposedWithIt()
    {
        var disposed = new ConcurrentQueue<DisposableJob>();
        using var host = Build(s => s.AddTransient(_ => new DisposableJob(disposed)));
        var scheduler = host.Services.GetRequiredService<ITaskScheduler>();
        using var cts = new CancellationTokenSource();
        var loop = scheduler.Execute(cts.Token);
        try
        {
            scheduler.ScheduleJob<DisposableJob>(TimeSpan.FromMilliseconds(100), takeWholeTime: false);

            await Until(() => !disposed.IsEmpty);
        }
        finally
        {
            await scheduler.RemoveJob<DisposableJob>();
            cts.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => loop);
        }
    }

    [Fact]
    public async Task ConfigSync_StoresTheConfigInSqlite_ReloadsOptions_AndAnswersTheServer()
    {
        using var host = Build();
        host.Services.GetRequiredService<DorriRoDbContext>().Database.Migrate();
        var cook = host.Services.GetRequiredService<IOptionsMonitor<CookConfig>>();
        Assert.Equal(180, cook.CurrentValue.CookerPeriod);

        await ReceiveConfig(host, Diff("cookCfg", """[{"name":"cookersPeriod","value":60}]"""));

        var stored = await host.Services.GetRequiredService<IGenericRepository<ConfigEntity>>().GetAll();
        Assert.Contains(stored, c => c.Type == "cookCfg" && c.Payload.Contains("cookersPeriod"));
        Assert.Equal(60, cook.CurrentValue.CookerPeriod);
        Assert.Contains(_comm.Mux, m => m.MessageType == DeviceMuxMessageKind.CONFIG_SYNC_MSG);
    }

    [Fact]
    public async Task ConfigSync_ReloadsOptions_WhateverTheCaseOfTheStoredNames()
    {
        using var host = Build();
        host.Services.GetRequiredService<DorriRoDbContext>().Database.Migrate();
        var cook = host.Services.GetRequiredService<IOptionsMonitor<CookConfig>>();

        await ReceiveConfig(host, Diff("cookCfg", """[{"name":"CookersPeriod","value":60}]"""));

        Assert.Equal(60, cook.CurrentValue.CookerPeriod);
    }

    [Fact]
    public async Task ConfigSync_TakesEmptySystemLiveViewSettings_AndAnswersTheServer()
    {
        using var host = Build();
        host.Services.GetRequiredService<DorriRoDbContext>().Database.Migrate();

        await ReceiveConfig(host, Diff("sysLVCfg", "[]"));

        Assert.Contains(_comm.Mux, m => m.MessageType == DeviceMuxMessageKind.CONFIG_SYNC_MSG);
    }

    [Fact]
    public async Task BatteryBelowWatchlistThreshold_IsCollectedCooked_AndReportedToServerAndTray()
    {
        using var host = Build(s => s.Replace(ServiceDescriptor.Transient<IExternalApi<BatteryInfo>, LowBattery>()));
        host.Services.GetRequiredService<DorriRoDbContext>().Database.Migrate();
        await ReceiveConfig(host, Diff("profOI", OiProfile), Diff("profWL", BatteryWatchlist));
        // The cook covers whole past periods: one earlier reading lies in the window since the last cook.
        var (_, periodStart) = DateTimeOffset.Now.LeftPeriod(TimeSpan.FromMinutes(180));
        await host.Services.GetRequiredService<IKeyValueStore>().Set("last_cook_time", periodStart.AddHours(-3));
        await host.Services.GetRequiredService<IGenericRepository<BatteryEntity>>().Insert(new BatteryEntity
            { Level = 50, Health = 100, Plugged = 0, Temperature = 0, CreatedAt = periodStart.AddHours(-2) });

        foreach (var job in new IJob[] { host.Services.GetRequiredService<CollectionJob>(),
                     host.Services.GetRequiredService<CookJob>(), host.Services.GetRequiredService<WatchlistEvaluationJob>() })
        {
            await job.PreRun();
            await job.Run();
            await job.PostRun();
        }

        var battery = await host.Services.GetRequiredService<IGenericRepository<BatteryEntity>>().GetAll();
        Assert.Contains(battery, b => b.Level == 10);
        Assert.NotEmpty(_comm.Cooked);
        var watchlist = Assert.Single(_comm.Mux, m => m.MessageType == DeviceMuxMessageKind.WATCHLIST_MSG);
        Assert.Contains("\"tId\":40", watchlist.Payload.Value);
        var notice = Assert.Single(_tray.Writes.OfType<IpcMessage>());
        Assert.Equal(WinTrayXmsgKind.WATCHLIST_NOTIFY, notice.Kind);
    }

    [Fact]
    public async Task RebootCollection_StoresOnlyTheRebootsAfterTheLastStoredOne()
    {
        using var host = Build(s => s.Replace(ServiceDescriptor.Transient<IExternalApi<RebootInfo>, TwoReboots>()));
        host.Services.GetRequiredService<DorriRoDbContext>().Database.Migrate();
        var reboots = host.Services.GetRequiredService<IGenericRepository<RebootEntity>>();
        // The earlier reboot was stored by the collection that ran an hour after it.
        await reboots.Insert(new RebootEntity { InstanceId = 6005, RebootTime = TwoReboots.Earlier, CreatedAt = TwoReboots.Earlier.AddHours(1) });

        await host.Services.GetRequiredService<ICollector<RebootEntity>>().Collect(CancellationToken.None);

        var stored = await reboots.GetAll();
        Assert.Equal(2, stored.Count);
        Assert.Contains(stored, r => r.RebootTime == TwoReboots.Later);
    }

    [Fact]
    public async Task TrayStop_AfterSeveralNotifications_StopsTheActionsOnce()
    {
        var actions = new FakeActions();
        using var host = Build(s => s.Replace(ServiceDescriptor.Singleton<IActionDispatcher>(actions)));
        var sender = host.Services.GetRequiredService<ISender>();
        await sender.Send(new SendNotifyUserActions(new NotifyConfig(0)));
        await sender.Send(new SendNotifyUserActions(new NotifyConfig(0)));

        _tray.Receive("""{"kind":"stop_actions","data":{}}""");

        Assert.Equal(2, _tray.Writes.OfType<IpcMessage>().Count(m => m.Kind == "notify_user"));
        Assert.Equal(LostDeviceAction.StopAll, Assert.Single(actions.Commands));
    }

    private sealed class FakeActions : IActionDispatcher
    {
        public readonly ConcurrentQueue<LostDeviceAction> Commands = new();
        public void ProcessCommand(LostDeviceAction actions) => Commands.Enqueue(actions);
    }

    private sealed class DisposableJob(ConcurrentQueue<DisposableJob> disposed) : IJob, IDisposable
    {
        public Task PreRun() => Task.CompletedTask;
        public Task Run() => Task.CompletedTask;
        public Task PostRun() => Task.CompletedTask;
        public void Dispose() => disposed.Enqueue(this);
    }

    private sealed class LowBattery : IExternalApi<BatteryInfo>
    {
        public async IAsyncEnumerable<BatteryInfo> Fetch()
        {
            await Task.Yield();
            yield return new BatteryInfo { Level = 10, Health = 100, Plugged = default, DesignCapacity = 100 };
        }
    }

    private sealed class TwoReboots : IExternalApi<RebootInfo>
    {
        public static readonly DateTimeOffset Earlier = DateTimeOffset.Now.AddHours(-3);
        public static readonly DateTimeOffset Later = DateTimeOffset.Now.AddMinutes(-30);

        public async IAsyncEnumerable<RebootInfo> Fetch()
        {
            await Task.Yield();
            yield return new RebootInfo { InstanceId = 6005, RebootTime = Earlier };
            yield return new RebootInfo { InstanceId = 6005, RebootTime = Later };
        }
    }

    private sealed class FakeTray : IWinTrayConnection
    {
        public readonly ConcurrentQueue<object> Writes = new();
        public event EventHandler<string> DataReceived;
        public Task BeginRead(CancellationToken token) => Task.CompletedTask;
        public Task StartAsync(CancellationToken token) => Task.CompletedTask;
        public Task StopAsync(CancellationToken token) => Task.CompletedTask;
        public Task Write<T>(T payload, CancellationToken token) { Writes.Enqueue(payload); return Task.CompletedTask; }
        public void Receive(string data) => DataReceived?.Invoke(this, data);
    }

    /// <summary>The Ida server's side of the comm link: records what the agent sends.</summary>
    private sealed class FakeComm : ICommManagerService
    {
        public readonly ConcurrentQueue<DeviceMuxMessage> Mux = new();
        public int ReconnectionCount { get; set; }
        public bool IsConnected => true;
        public bool IsAuthenticated { get; set; } = true;
        public AgentStatusKind AgentStatus { get; set; } = AgentStatusKind.COMPATIBLE;
        public string CurrentlyConnectedTo => "127.0.0.1:5493";
        public Task Start() => Task.CompletedTask;
        public Task Stop() => Task.CompletedTask;
        public Task ConnectAsync() => Task.CompletedTask;
        public Task SendPulse() => Task.CompletedTask;
        public Task SendDeviceConnect() => Task.CompletedTask;
        public Task SendMuxMessage(DeviceMuxMessage message) { Mux.Enqueue(message); return Task.CompletedTask; }
        public readonly ConcurrentQueue<CookedDataMessage> Cooked = new();
        public Task<CookedDataMessage> SendCookedDataMessage(CookedDataMessage message) { Cooked.Enqueue(message); return Task.FromResult(message); }
        public Task<CommTestMsg> SendCommTestMsg(CommTestMsg msg) => throw new NotSupportedException();
        public Task<DeviceMuxMessage> SendVpnMessage(DeviceMuxMessage message) => throw new NotSupportedException();
        public Task<DeviceMuxMessage> WaitDeviceMuxMessageWithType(DeviceMuxMessageKind kind, int timeout) => throw new NotSupportedException();
        public Task SendMellerexMux(MuxMsg message) => throw new NotSupportedException();
        public Task SendSmartInfoMsg(SmartInfoMessage message) => throw new NotSupportedException();
        public void RegisterPriorityServer(string server, int priority) { }
        public Task StockServerInfos() => Task.CompletedTask;
    }
}
