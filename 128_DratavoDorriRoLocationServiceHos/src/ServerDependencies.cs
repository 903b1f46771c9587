/*
 * Builds the dependency-injection setup for the location server: options bound from configuration
 * sections, comm services, per-event processing queues, telemetry, the client, database access and
 * the hosted LocationServer. A static list of comm registrations links setup to startup.
 * AddCommHandler only appends an action, and RegisterCommHandlers, which LocationServer calls once
 * the provider exists, runs each action to resolve a service and hand it to ServiceChannelFactory.
 * Each queued event type gets one bounded Channel singleton; its writer backs an IEventPublisher
 * and its reader is consumed by a hosted processor. Because the list is static and only grows,
 * every call to AddLocationServer appends its handlers again.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.LocationService.Database.Access;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using Dratavo.DorriRo.LocationService.Hosting.Client;
using Dratavo.DorriRo.LocationService.Hosting.Client.Comm;
using Dratavo.DorriRo.LocationService.Hosting.Server.Cleanup;
using Dratavo.DorriRo.LocationService.Hosting.Server.Comm;
using Dratavo.DorriRo.LocationService.Hosting.Server.Comm.Telemetry;
using Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing;
using Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing.Telemetry;
using Dratavo.DorriRo.LocationService.Hosting.Server.EventRouting.Telemetry;
using Dratavo.DorriRo.LocationService.Hosting.Server.FindDevice;
using Dratavo.DorriRo.LocationService.Hosting.Server.LiveView;
using Dratavo.DorriRo.LocationService.Hosting.Server.Services.EventProcessing;
using System.Threading.Channels;

namespace Dratavo.DorriRo.LocationService.Hosting.Server
{
    public static class ServerDependencies
    {
        /// <summary>
        /// Static, so it is shared by every service collection in the process and lives for the
        /// whole process.
        /// </summary>
        private static readonly IList<Action<IServiceProvider>> CommRegistrations = [];

        public static void AddLocationServer(this IServiceCollection services, IConfiguration config)
        {
            ArgumentNullException.ThrowIfNull(config);

            // A single process-wide TimeProvider is registered, backed by the system clock.
            services.AddSingleton(TimeProvider.System);

            services.AddSafeNamedOptionsBinder<CommConfiguration>(config.GetSection("CommConfiguration"));
            // Position processing is handed the same registration list that RegisterCommHandlers
            // later replays.
            services.AddPositionProcessing(config, CommRegistrations);
            services.AddComm();
            services.AddCleanupService(config);

            IConfigurationSection eventsConfiguration = config.GetSection("EventProcessingSettings");
            services.AddSafeNamedOptionsBinder<EventProcessingSettings>(eventsConfiguration);
            // FloorStatisticsSettings is bound from the nested section
            // EventProcessingSettings:DeviceProcessedEvent, inside the section bound just above.
            services.AddSafeNamedOptionsBinder<FloorStatisticsSettings>(eventsConfiguration.GetSection("DeviceProcessedEvent"));

            services.AddProcessingQueue<DeviceArrivedEvent>();
            services.AddProcessingQueue<DeviceFilteredEvent>();
            // DeviceProcessedEvent is consumed by BatchProcessor; every other queue here uses the
            // default QueueProcessor.
            services.AddProcessingQueue<DeviceProcessedEvent, BatchProcessor<DeviceProcessedEvent>>();

            services.AddProcessingQueue<LocationEvent>();
            services.AddProcessingQueue<DataProviderEvent>();

            services.AddLocationServiceClient(config);
            services.AddDatabaseAccess();
            services.AddLocationManagerIntegration();

            services.AddMetrics();
            services.AddTelemetryCounters();
            services.AddTelemetryPublisher("Dratavo.LocationService");
            services.AddAccessPointsUpdateService(config);

            services.AddHostedService<LocationServer>();

            services.AddInMemoryCache();
        }

        /// <summary>
        /// Runs the actions in the order they were added. Each one resolves its service at this
        /// point, so a service that was never registered makes GetRequiredService throw and stops
        /// the remaining registrations.
        /// </summary>
        internal static void RegisterCommHandlers(this IServiceProvider serviceProvider)
        {
            foreach (Action<IServiceProvider> registration in CommRegistrations)
            {
                registration(serviceProvider);
            }
        }

        private static void AddComm(this IServiceCollection services)
        {
            services.AddSingleton<IServerDiscoverer, LocationServerDiscoverer>();
            services.AddSingleton<IConnectionStorage, ConnectionStorage>();
            services.AddSingleton<ICommServer, CommServerWrapper>();

            services.AddSingleton<ChannelManager>();
            // The forwarding factories make both interfaces return the one ChannelManager
            // singleton; registering each interface against the type directly would create
            // separate instances.
            services.AddSingleton<IChannelManager>(p => p.GetRequiredService<ChannelManager>());
            services.AddSingleton<IServerChannelManager>(p => p.GetRequiredService<ChannelManager>());
            // Only queues the registration; the ChannelManager is not resolved until
            // RegisterCommHandlers runs.
            AddCommHandler<IChannelManager>();

            // An open generic registration, so every IEventRouter<T> resolves to one
            // EventRouter<T> singleton for each event type.
            services.AddSingleton(typeof(IEventRouter<>), typeof(EventRouting.EventRouter<>));
        }

        public static void AddCommHandler<TService>() where TService : class
        {
            // The lambda holds only the service type; the instance is resolved from whichever
            // provider RegisterCommHandlers is given.
            CommRegistrations.Add(p => ServiceChannelFactory.RegisterService(p.GetRequiredService<TService>(), false));
        }

        public static void AddLocationManagerIntegration(this IServiceCollection services)
        {
            // These routers are satisfied by the open generic IEventRouter<> registered in
            // AddComm, so both must be added to the same collection.
            AddCommHandler<IEventRouter<LocationEvent>>();
            AddCommHandler<IEventRouter<DataProviderEvent>>();

            services.AddSingleton<IIndoorPositionProvider, IndoorPositionProvider>();
            AddCommHandler<IIndoorPositionProvider>();

            services.AddSingleton<LiveViewSessionTracker>();
            // The tracker is shared behind two interfaces in the same way as the ChannelManager
            // above.
            services.AddSingleton<ILiveViewSessionTracker>(p => p.GetRequiredService<LiveViewSessionTracker>());
            services.AddSingleton<ILiveViewSessionProvider>(p => p.GetRequiredService<LiveViewSessionTracker>());
            AddCommHandler<ILiveViewSessionTracker>();
            services.AddSingleton<IEventHandler<DeviceProcessedEvent>, LiveViewEventHandler>();

            // A second handler for the same event; both remain registered. Resolving an enumerable
            // returns both, while resolving a single IEventHandler<DeviceProcessedEvent> returns
            // this last one.
            services.AddSingleton<IEventHandler<DeviceProcessedEvent>, FindDeviceEventHandler>();
        }

        private static void AddProcessingQueue<TEvent>(this IServiceCollection services) =>
            AddProcessingQueue<TEvent, QueueProcessor<TEvent>>(services);

        internal static void AddProcessingQueue<TEvent, TProcessor>(this IServiceCollection services) where TProcessor : class, IHostedService
        {
            // The channel is a singleton, so the publisher and the reader registered next share
            // the same queue.
            services.AddSingleton(CreateProcessingQueue<TEvent>);

            services.AddSingleton<IEventPublisher<TEvent>>(sp => new EventPublisher<TEvent>(sp.GetRequiredService<Channel<TEvent>>().Writer));
            services.AddSingleton(sp => sp.GetRequiredService<Channel<TEvent>>().Reader);

            services.AddHostedService<TProcessor>();
        }

        private static void AddCleanupService(this IServiceCollection services, IConfiguration configuration)
        {
            services.AddSafeNamedOptionsBinder<CleanupConfiguration>(configuration.GetSection("CleanupConfiguration"));
            services.AddHostedService<CleanupService>();
        }

        private static void AddTelemetryCounters(this IServiceCollection services)
        {
            services.AddSingleton<IQueueProcessorTotalMeterItem, QueueProcessorTotalMeterItem>();
            services.AddSingleton(typeof(IQueueProcessorMeterItem<>), typeof(QueueProcessorMeterItem<>));

            services.AddSingleton<IEventRouterTotalMeterItem, EventRouterTotalMeterItem>();
            services.AddSingleton(typeof(IEventRouterMeterItem<>), typeof(EventRouterMeterItem<>));

            services.AddSingleton<ICommConnectionMeterItem, CommConnectionMeterItem>();
        }

        /// <summary>
        /// Capacity and overflow mode come from EventProcessingSettings. When ThrowOnOverflow is
        /// true the channel drops its oldest item to make room; when it is false writers wait for
        /// space and the drop callback is never called. For example, with a capacity of 1000 and
        /// ThrowOnOverflow true, the 1001st write drops the oldest event and calls the callback
        /// once.
        /// </summary>
        private static Channel<TEvent> CreateProcessingQueue<TEvent>(IServiceProvider serviceProvider)
        {
            EventProcessingSettings settings = serviceProvider.GetRequiredService<IOptions<EventProcessingSettings>>().Value;
            ILogger<QueueProcessor<TEvent>> logger = serviceProvider.GetRequiredService<ILogger<QueueProcessor<TEvent>>>();
            IQueueProcessorMeterItem<TEvent> meter = serviceProvider.GetRequiredService<IQueueProcessorMeterItem<TEvent>>();
            // Captured by this channel's callback only, and never reset, so the warning is logged
            // at most once per queue for the life of the process.
            bool queueOverflown = false;

            logger.LogDebug("Creating processing queue for {EventType} with {Capacity} capacity and ThrowOnOverflow={ThrowOnOverflow}", typeof(TEvent), settings.ChannelCapacity, settings.ThrowOnOverflow);
            return Channel.CreateBounded<TEvent>(
                new BoundedChannelOptions(settings.ChannelCapacity)
                {
                    FullMode = settings.ThrowOnOverflow ? BoundedChannelFullMode.DropOldest : BoundedChannelFullMode.Wait,
                },
                item =>
                {
                    if (!queueOverflown)
                    {
                        logger.LogWarning("Queue capacity reached, will start dropping oder events to meet the demands");
                        queueOverflown = true;
                    }

                    // Each dropped item is still traced and recorded on the meter with success
                    // false and a count of 1.
                    logger.LogTrace("Dropping {@OldEvent} due to the queue overflow", item);
                    meter.Update(success: false, 1);
                });
        }
    }
}
