using Application.Common;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Models;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Contracts.Primitives;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;

namespace Application.Core.PridaraBus
{
    /// <summary>The pipe to the agent's desktop UI (134).</summary>
    public interface IPridaraConnection
    {
        event EventHandler<string> DataReceived;
        Task StartAsync(CancellationToken token);
        Task Write<T>(T payload, CancellationToken token);
        Task StopAsync(CancellationToken token);
    }
}

namespace Application.Core.Vpn
{
    public interface IVpnConnection
    {
        Task<Ipc> StartAsync(CancellationToken token);
        Task Write<T>(T payload, CancellationToken token);
        Task StopAsync(CancellationToken token);
    }
}

namespace Application.Core.Comm.Abstractions
{
    /// <summary>Reloads one config category after a config sync (091 ReloadOptionsHook).</summary>
    public interface IReloadOptionsHook
    {
        Task Trigger(string config);
    }

    public interface IConfigSyncMessageHandler
    {
        Task HandleMessage(DeviceMuxMessage mux);
    }

    public interface ILiveViewMessageHandler
    {
        Task HandleMessage(DeviceMuxPayload mux);
    }

    public interface IFmdMessageHandler
    {
        Task HandleMessage(DeviceMuxPayload mux);
    }
}

namespace Application.Features.LiveView.Abstractions
{
    public interface IPeriodicMonitor
    {
        void Initialize(TopicIdentifier topic);
        Task<LiveViewResult> Monitor();
        Task Flush();
    }

    public interface IPeriodicMonitor<T> : IPeriodicMonitor
    {
    }

    public interface IEventMonitor
    {
        void Subscribe(CancellationToken token);
        void UnSubscribe(CancellationToken token);
    }

    public interface IEventMonitor<T> : IEventMonitor
    {
        void OnEvent(T args);
    }

    public interface ILiveViewDataStore
    {
        void ToggleState(SessionId id);
        void PushResult(TopicIdentifier id, LiveViewResult result);
        List<LvFeed> GetDisplayFeed(SessionId id);
        List<LvFeed> PokeSessions(List<(TopicIdentifier, LiveViewResult)> results);
        void Register(LvSession session);
        void UnRegister(SessionId id);
        void UnRegisterAll();
        void Register(LvStart start);
        LiveViewResult GetResult(TopicIn topic);
        LiveViewResult GetResult(TopicIdentifier topic);
        List<LiveViewResult> GetResults(TopicIdentifier topic);
        List<TopicOut> GetTopicsLatest(SessionId id);
        List<TopicOut> GetTopics(SessionId id, bool displayOnly = false, bool includeEvents = false, bool onlySessionEvents = false);
        IEnumerable<TopicIdentifier> GetDisplayTopics(SessionId id);
        IEnumerable<TopicIdentifier> GetTopicsForCollection(bool includePassive);
        IEnumerable<TopicIdentifier> GetXtsTopics();
        IEnumerable<TopicIdentifier> GetEventTopics();
        int SessionCount();
        void InjectDisplayTopic(SessionId id, StandardMonitorKind kind);
        void EjectDisplayTopic(SessionId id, StandardMonitorKind kind);
        string GetHoverResult(SessionId sessionId, string value);
        IReadOnlyList<LvStart> GetActiveSessionInfos();
        IReadOnlyList<LvSession> GetActiveSessions();
        void UpdateDisplayTopics(SessionId id, DeviceListFeed feeds);
        FenceStatus CheckFenceStatus(SessionId sessionId);
        FenceStatus CheckFenceStatus(SessionId sessionId, LiveViewResult result);
        void UpdateFenceCache(SessionId sessionId, FenceStatus fenceStatus);
        bool IsSessionOutsideFence(SessionId id);
    }

    public interface ILiveViewStateMachine
    {
        bool HasSessions();
        void AddSession(LvStart start);
        void RemoveSession(SessionId id);
        void ToggleSession(SessionId id);
    }

    public interface IXtSockService
    {
        Task<List<Socket>> DiscoverSockets();
        Task AddOrRemoveSocket();
        Task Connect(Dictionary<string, List<TopicIdentifier>> topicDict);
        Task<Ipc> GetXtSock(TopicIdentifier identifier);
        void RemoveSocket(IEnumerable<string> keyIdentifiers);
        LiveViewError GetXtSError(TopicIdentifier topic);
    }
}

namespace Application.Features.LiveView
{
    public interface ILiveViewFeeder
    {
        Task SendLiveViewMessage<T>(T feed) where T : LvFeed;
        Task SendLiveViewMessage(LvGetHover feed);
        Task SendLiveViewMessage(LvNetTestFeed feed);
        Task SendLiveViewMessage(LvGetSchemaFeed feed);
    }

    public interface ILiveViewNetworkService
    {
        Task<SpeedTestResult> GetResult(SpeedTestMessage msg);
    }

    public interface ISignificantChangeComparer
    {
        bool Compare(LiveViewResult curr, LiveViewResult prev);
    }
}

namespace Application.Features.LiveView.Services
{
    public interface ILiveViewPeriodicCollectionService
    {
        void LoadTopics(MonitorContext context);
        void LoadDisplayTopics(SessionId id);
        Task Collect();
        Task Stop();
    }
}

namespace Application.Features.OI.Collection.Abstractions
{
    public interface ICollector
    {
        Task Collect(CancellationToken token);
    }

    public interface ICollector<T> : ICollector
    {
    }

    public interface IEventCollector<T>
    {
        void OnEvent(object sender, EventDataArgs<T> args);
        bool IsActive();
    }
}

namespace Application.Features.OI.Collection.Abstractions
{
    using static Application.Core.Options.ServerConfigs.WatchListProfile;
    using Application.Features.OI.Watchlist.Services;
    using Application.Features.OI.Watchlist.Evaluators.Abstractions;

    public interface IWatchlist
    {
        Task Start(Topic watchlistArgs);
        Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token);
        string WatchlistThresholdString();
        Task Stop();
    }
}

namespace Application.Features.FMD.Strategies.Bluetooth.Abstractions
{
    public interface IBluetoothLEScanner
    {
        event EventHandler<Device> DataReceived;
        Task StartScan(string deviceID);
        Task StopScan();
    }
}

namespace Application.Features.FMD.AbstractionLayer.Abstractions
{
    public interface IFinderListener
    {
        Task StartFinder(Device device);
        Task OnReceive(FinderData data);
        void StopFinder(CancellationToken token = default);
        void UpdateHuntingDeviceLocation(Coordinate latestLocation);
        Task UpdateDeviceLocation(Coordinate currentLocation);
    }

    public interface IActionDispatcher
    {
        void ProcessCommand(LostDeviceAction actions);
    }

    /// <summary>One lost-device action (flash, vibrate, beep): true starts it, false stops it.</summary>
    public interface IAction
    {
        void Execute(bool Enable);
    }
}
