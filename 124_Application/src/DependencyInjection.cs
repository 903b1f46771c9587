/*
 * Registers the application layer's services into a Microsoft.Extensions.DependencyInjection
 * container through one public extension method, which fans out to private extension methods, one
 * per feature area. AddApplicationServices sets up MediatR with a logging pipeline behavior and
 * registers the shared communication, routing, config and log-export services. It then calls the
 * groups for operation intelligence, live view, VPN, DDS and find-my-device, and finally
 * AddXtSockConsumerServices. Nothing is resolved here; the chosen lifetime decides sharing.
 * Singletons are one instance per provider, transients are new on every resolution, and scoped
 * services live once per scope.
 */
using Dratavo.Comm;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MediatR;
using Application.Behaviours;
using Application.Core.Vpn;
using Application.Abstractions;
using Application.Core.Comm;
using Application.Core.DDS;
using Application.Core.DDS.Services;
using Application.Features.FMD;
using Application.Core.Comm.Abstractions;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.Options.ServerConfigs;
using Application.Core.XacBus;
using Application.Core.PridaraBus;
using Application.Features.FMD.AbstractionLayer;
using Application.Features.FMD.Controllers;
using Application.Features.FMD.FindMonitors;
using Application.Features.FMD.Interfaces;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Incoming;
using Application.Features.FMD.Contracts.Outgoing;
using Application.Features.FMD.Helpers;
using Application.Features.FMD.Services;
using Application.Features.FMD.Strategies.Bluetooth;
using Application.Features.FMD.Strategies.GPS;
using Application.Features.LiveView;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Monitors.CustomMonitors;
using Application.Features.LiveView.Monitors.StandardMonitors;
using Application.Features.LiveView.Monitors.StandardEventMonitors;
using Application.Features.LiveView.Monitors;
using Application.Features.LiveView.Services;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Collection.EventCollectors;
using Application.Features.OI.Collection.PeriodicCollectors;
using Application.Features.OI.Collection.Services;
using Application.Features.OI.Cook.Cookers.DataUsed;
using Application.Features.OI.Cook.Cookers.DeviceData;
using Application.Features.OI.Cook.Cookers.Location;
using Application.Features.OI.Cook.Cookers.SmartBattery;
using Application.Features.OI.Cook.Cookers.Wifi;
using Application.Features.OI.Cook.Cookers.Application;
using Application.Features.OI.Cook.Services;
using Application.Features.OI.Watchlist.Evaluators;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Application.Services;
using Dratavo.Comm.Protocol;
using Dratavo.XTSocket;

namespace Application;

/// <summary>
/// Every method here only appends service descriptors, so the container is only usable after the
/// host builds it from this collection.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Call this once per collection, because each Add call appends rather than replaces. A second
    /// call would register every type twice, and enumerable resolutions such as
    /// IEnumerable&lt;IFindMonitor&gt; would then return each implementation twice.
    /// </summary>
    public static void AddApplicationServices(this IServiceCollection services)
    {
        services.AddMediatR(x =>
        {
            // With a transient lifetime, MediatR registers the mediator and the handlers it finds
            // as transient, so each resolution builds fresh instances and no handler state
            // outlives a request.
            x.Lifetime = ServiceLifetime.Transient;
            // The scan covers only the assembly holding this class, so request handlers in other
            // assemblies are not picked up by this call.
            x.RegisterServicesFromAssembly(Assembly.GetExecutingAssembly());
            // The open generic behavior wraps every request/response pair, so LoggingBehavior runs
            // around each handler MediatR invokes from this registration.
            x.AddBehavior(typeof(IPipelineBehavior<,>), typeof(LoggingBehavior<,>), ServiceLifetime.Transient);
        });
        // As a singleton, GlobalLocks is one instance for the whole provider, so every service
        // that takes it shares the same locks.
        services.AddSingleton<GlobalLocks>();
        
        // A transient that is injected into a singleton lives as long as that singleton, so
        // CommClient is new per resolution only for transient or scoped consumers.
        services.AddTransient<CommClient>();
        services.AddSingleton<ICommManagerService, CommManagerService>();
        services.AddSingleton<HeartBeatService>(); 
        services.AddTransient<IConfigSyncMessageHandler, ConfigSyncMessageHandler>();
        // Registered by concrete type only, so consumers must ask for MellerexStatusHandler
        // itself.
        services.AddSingleton<MellerexStatusHandler>();
        
        // The Pridara and Xac routers are transient and rebuilt on each resolution, while the VPN
        // router below is a singleton that keeps one instance and its fields for the provider's
        // life.
        services.AddTransient<PridaraMessageRouter>();
        services.AddTransient<XacMessageRouter>();
        services.AddSingleton<VpnMessageRouter>();
        
        services.AddTransient<ConfigWatcher>();
        
        services.AddTransient<ILogExporter, LogExporter>();
        
        // The feature groups are called after the core services, but registration order inside a
        // container does not change resolution here, because each type in these groups is
        // registered once, except IFindMonitor.
        services.AddOperationIntelligenceServices();
        services.AddLiveView();
        services.AddVpnService();
        services.AddDdsService();
        services.AddFindMyDeviceServices();
        
        services.AddXtSockConsumerServices();
    }

    /// <summary>
    /// Builds the operation intelligence pipeline: cookers, collectors and watchlist evaluators
    /// first, then the collection, cook and evaluation jobs and services that use them.
    /// </summary>
    private static void AddOperationIntelligenceServices(this IServiceCollection services)
    {
        services.AddCookers();
        services.AddCollectors();
        services.AddWatchListEvaluators();
        
        services.AddTransient<CollectionJob>();
        services.AddTransient<CollectionService>();
        services.AddTransient<CookJob>();
        services.AddTransient<CookerService>();
        services.AddTransient<WatchlistEvaluationService>();
        services.AddTransient<WatchlistEvaluationJob>();
        // The factory is a single shared instance, while the evaluators it serves are registered
        // as transient concrete classes in AddWatchListEvaluators.
        services.AddSingleton<EvaluatorFactory>();
    }

    private static void AddCookers(this IServiceCollection services)
    {
        
        // Cookers are scoped, one per scope. Resolving them from the root provider keeps one
        // instance for the provider's life, and with scope validation enabled, resolving them from
        // the root or injecting them into a singleton throws.
        services.AddScoped<DeviceDataCooker>();
        services.AddScoped<LocationCooker>();
        services.AddScoped<AppDataUsageCooker>();
        services.AddScoped<SmartBatteryCooker>();
        services.AddScoped<WifiCooker>();
        
        
        // Seven sub-cookers are bound to interfaces. WifiDuration, AppDataUsage, BatteryAppDrain,
        // VpnUsage and AppStorageChange below are bound only by class, so consumers must request
        // those concrete types.
        services.AddTransient<IBatteryHealthSubCooker, BatteryHealthSubCooker>();
        services.AddTransient<IBatteryLevelSubCooker, BatteryLevelSubCooker>();
        services.AddTransient<IBatteryChargePatternSubCooker, BatteryChargePatternSubCooker>();
        services.AddTransient<IBatteryChargeTypeSubCooker, BatteryChargeTypeSubCooker>();
        services.AddTransient<IBatteryChargeCycleSubCooker, BatteryChargeCycleSubCooker>();
        services.AddTransient<IFreeStorageSubCooker, FreeStorageSubCooker>();
        services.AddTransient<ICellularDurationSubCooker, CellularDurationSubCooker>();
        services.AddTransient<WifiDurationSubCooker>();
        services.AddTransient<AppDataUsageSubCooker>();
        services.AddTransient<BatteryAppDrainSubCooker>();
        services.AddTransient<VpnUsageSubCooker>();
        services.AddTransient<AppStorageChangeSubCooker>();
    }
    
    /// <summary>
    /// Each standard monitor is a transient concrete class, so every resolution gives a separate
    /// monitor instance with its own state.
    /// </summary>
    private static void AddStandardMonitors(this IServiceCollection services)
    {
        services.AddTransient<BatteryCurrentCapacityMonitor>();
        services.AddTransient<BatteryTemperatureCMonitor>();
        services.AddTransient<BatteryTemperatureFMonitor>();
        services.AddTransient<BatteryDropChangeMonitor>();
        services.AddTransient<BatteryGainChangeMonitor>();
        services.AddTransient<BatteryHealthMonitor>();
        services.AddTransient<BatteryLevelMonitor>();
        services.AddTransient<BatteryNetChangeMonitor>();
        services.AddTransient<CpuMonitor>();
        services.AddTransient<HourlyDropMonitor>();
        services.AddTransient<LocationMonitor>();
        services.AddTransient<NetworkSwitchMonitor>();
        services.AddTransient<RebootCountMonitor>();
        services.AddTransient<SpeedMonitorKph>();
        services.AddTransient<SpeedMonitorMph>();
        services.AddTransient<TotalDropMonitor>();
        services.AddTransient<UsedMemoryMonitor>();
        services.AddTransient<UsedStorageMonitor>();
        services.AddTransient<VirusScanMonitor>();
        services.AddTransient<WifiSignalMonitor>();
        services.AddTransient<CellSignalMonitor>();
        services.AddTransient<CellSinrMonitor>();
        services.AddTransient<CellRsRpMonitor>();
        services.AddTransient<CellRsRqMonitor>();
        services.AddTransient<CellNetTypeMonitor>();
        services.AddTransient<CellBandMonitor>();
        services.AddTransient<CellCarrierMonitor>();
        services.AddTransient<CellTowerConnectedMonitor>();
        services.AddTransient<CellTowerListMonitor>();
        services.AddTransient<WifiBssidMonitor>();
        services.AddTransient<WifiSsidMonitor>();
        services.AddTransient<WifiDisconnectsMonitor>();
        services.AddTransient<WifiAvailableAccessPointsMonitor>();
        services.AddTransient<WifiChannelMonitor>();
        services.AddTransient<BluetoothMonitor>();
    }

    private static void AddStandardEventMonitors(this IServiceCollection services)
    {
        // Each event payload type maps to one singleton monitor, so all consumers of
        // IEventMonitor<BatteryInfo> share the same instance.
        services.AddSingleton<IEventMonitor<Domain.ValueObjects.BatteryInfo>, BatteryEventMonitor>();
        services.AddSingleton<IEventMonitor<Domain.ValueObjects.DeviceDropInfo>, DeviceDropEventMonitor>();
        // The drop monitor takes its source under this key; it is the platform's registered source.
        services.AddKeyedTransient<IEventApi<Domain.ValueObjects.DeviceDropInfo>>(ModuleMonitorKind.DeviceDropEntryProd,
            (sp, _) => sp.GetRequiredService<IEventApi<Domain.ValueObjects.DeviceDropInfo>>());
        // As with the battery and drop monitors, the foreground monitor is a single shared
        // instance for its payload type.
        services.AddSingleton<IEventMonitor<Domain.ValueObjects.ForegroundAppInfo>, ForegroundEventMonitor>();
    }

    private static void AddCollectors(this IServiceCollection services)
    {
        // Each entity type has exactly one ICollector<T> binding, so asking for
        // ICollector<BatteryEntity>, for example, always yields BatteryCollector.
        services.AddTransient<ICollector<Domain.Entities.AppDataUsageEntity>, AppDataUsageCollector>();
        services.AddTransient<ICollector<Domain.Entities.BatteryEntity>, BatteryCollector>();
        services.AddTransient<ICollector<Domain.Entities.CellularSignalEntity>, CellularSignalCollector>();
        services.AddTransient<ICollector<Domain.Entities.CpuUsageEntity>, CpuUsageCollector>();
        services.AddTransient<ICollector<Domain.Entities.InstalledAppEntity>, InstalledAppCollector>();
        services.AddTransient<ICollector<Domain.Entities.LocationEntity>, LocationCollector>();
        services.AddTransient<ICollector<Domain.Entities.RamUsageEntity>, RamUsageCollector>();
        services.AddTransient<ICollector<Domain.Entities.RebootEntity>, RebootCollector>();
        services.AddTransient<ICollector<Domain.Entities.SmartBatteryEntity>, SmartBatteryCollector>();
        services.AddTransient<ICollector<Domain.Entities.StorageUsageEntity>, StorageUsageCollector>();
        services.AddTransient<ICollector<Domain.Entities.VpnStatusEntity>, VpnStatusCollector>();
        services.AddTransient<ICollector<Domain.Entities.WifiEntity>, WifiSignalCollector>();
        services.AddTransient<ICollector<Domain.Entities.SharedTopicEntity>, SharedTopicCollector>();
        
        // Event collectors are keyed by value object type rather than entity type, and are
        // transient, unlike the singleton event monitors for the same payloads.
        services.AddTransient<IEventCollector<Domain.ValueObjects.BatteryInfo>, BatteryEventCollector>();
        services.AddTransient<IEventCollector<Domain.ValueObjects.DeviceDropInfo>, DeviceDropEventCollector>();
        services.AddTransient<IEventCollector<Domain.ValueObjects.ForegroundAppInfo>, ForegroundEventCollector>();
        services.AddTransient<IEventCollector<Domain.ValueObjects.NetworkInfo>, NetworkEventCollector>();
    }
    
    private static void AddWatchListEvaluators(this IServiceCollection services)
    {
        // Evaluators are registered only by concrete class, so nothing can resolve them through a
        // shared interface.
        services.AddTransient<BatteryCapacityEvaluator>();
        services.AddTransient<BatteryDischargeEvaluator>();
        services.AddTransient<BatteryEvaluator>();
        services.AddTransient<CellularSignalEvaluator>();
        services.AddTransient<CpuEvaluator>();
        services.AddTransient<DeviceRebootsEvaluator>();
        services.AddTransient<HourlyDeviceDropsEvaluator>();
        services.AddTransient<MemoryEvaluator>();
        services.AddTransient<NetworkSwitchesEvaluator>();
        services.AddTransient<StorageEvaluator>();
        services.AddTransient<TotalDeviceDropsEvaluator>();
        services.AddTransient<WifiSignalEvaluator>();
        services.AddTransient<SharedTopicEvaluator>();
    }
    
    /// <summary>
    /// Live view first registers the standard and event monitors, then the socket, session, state
    /// and data services that drive them.
    /// </summary>
    private static void AddLiveView(this IServiceCollection services)
    {
        services.AddStandardMonitors();
        services.AddStandardEventMonitors();
        
        // The socket service and its event listener are singletons, so one connection service and
        // one listener serve all transient live view consumers.
        services.AddSingleton<IXtSockService, XtSockService>();
        services.AddSingleton<XtSocketEventListener>();
        services.AddTransient<XtSocketMonitor>();
        services.AddTransient<JsonMonitor>();
        services.AddSingleton<LiveViewSessionController>();
        services.AddTransient<LiveViewService>();
        services.AddTransient<LiveViewEventCollectionService>();
        // The state machine is a singleton, so every transient LiveViewService or handler that
        // takes it sees the same live view state.
        services.AddSingleton<ILiveViewStateMachine, LiveViewStateMachine>();
        services.AddSingleton<ILiveViewNetworkService, LiveViewNetworkService>();
        services.AddTransient<LiveViewCollectionJob>();
        services.AddTransient<ILiveViewPeriodicCollectionService, LiveViewPeriodicCollectionService>();
        // The data store is a singleton, so data written by one transient job or feeder stays
        // visible to later instances.
        services.AddSingleton<ILiveViewDataStore, LiveViewDataStore>();
        // One MonitorFactory instance is shared, while the monitors it may hand out are transient
        // registrations.
        services.AddSingleton<MonitorFactory>();
        services.AddTransient<ILiveViewMessageHandler, LiveViewMessageHandler>();
        services.AddTransient<ILiveViewFeeder, LiveViewFeeder>();
    }
    
    private static void AddVpnService(this IServiceCollection services)
    {
        services.AddTransient<VpnCookJob>();
        services.AddTransient<VpnCookerService>();
        // IVpnConnection resolves to a single VpnServiceController, so all consumers share one VPN
        // controller.
        services.AddSingleton<IVpnConnection, VpnServiceController>();
    }
    
    private static void AddFindMyDeviceServices(this IServiceCollection services)
    {
        // The finders, controllers, strategies, caches, locator and notifier are singletons, while
        // jobs, monitors, messengers and the message handler are transient.
        services.AddSingleton<Finder>();
        services.AddSingleton<PridaraFinder>();
        services.AddTransient<FdMonitorJob>();
        services.AddTransient<FdCommConnectionLostJob>();
        services.AddTransient<FdCommConnectionAtRiskJob>();
        services.AddSingleton<FindController>();
        services.AddSingleton<MonitorController>();
        services.AddSingleton<StrategyController>();
        services.AddSingleton<BluetoothStrategy>();
        services.AddSingleton<GpsStrategy>();
        // Four implementations share IFindMonitor. IEnumerable<IFindMonitor> returns all four in
        // order (Battery, Location, Wifi, Cellular), while a single IFindMonitor resolves to
        // CellularFindMonitor, the last one registered.
        services.AddTransient<IFindMonitor, BatteryFindMonitor>();
        services.AddTransient<IFindMonitor, LocationFindMonitor>();
        services.AddTransient<IFindMonitor, WifiFindMonitor>();
        services.AddTransient<IFindMonitor, CellularFindMonitor>();
        // Both caches are singletons, so cached entries survive across the transient
        // FindMessageHandler instances that may use them.
        services.AddSingleton<FindSessionCache>();
        services.AddSingleton<FindProfileCache>();
        services.AddTransient<IFmdMessageHandler, FindMessageHandler>();
        services.AddTransient<FindCommMessenger>();
        services.AddTransient<FindDdsMessenger>();
        services.AddSingleton<MapLocator>();
        services.AddSingleton<RiskNotifier>();
    }

    private static void AddDdsService(this IServiceCollection services)
    {
        // Each DdsJob resolution is new, but the scheduler, message queue and delivery controller
        // are single instances, so all jobs share one queue.
        services.AddTransient<DdsJob>();
        services.AddSingleton<DdsScheduler>();
        services.AddSingleton<DDSMessageQueue>();
        services.AddSingleton<DataDeliveryController>();
    }
}
