/*
 * Registers the position-processing services: a filtering pipeline fed by DeviceArrivedEvent, a
 * processing pipeline fed by DeviceFilteredEvent, handlers for processed, CRUD and location
 * events, telemetry, and hosted services for floor statistics and exit events.
 * AddPositionProcessing is the entry point and calls the private helpers.
 * AddPositionEventValidation is separate and adds the validators only when called. Settings come
 * from the EventProcessingSettings and ExitEventGeneratorSettings sections. A named in-memory
 * EasyCaching provider is registered under FilteringDeviceCacheProviderName and fetched with
 * GetFilteringDeviceCacheProvider.
 */
using EasyCaching.Core;
using EasyCaching.Core.Configurations;
using EasyCaching.InMemory;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing.Telemetry;
using Dratavo.DorriRo.LocationService.Database.Access.Settings;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;

public static class PositionProcessingDependencies
{
    /// <summary>
    /// The single name shared by the cache registration and GetFilteringDeviceCacheProvider;
    /// internal so other types in the assembly can look up the same provider.
    /// </summary>
    internal const string FilteringDeviceCacheProviderName = "FilteringDeviceCache";

    public static void AddPositionProcessing(this IServiceCollection services, IConfiguration config, IList<Action<IServiceProvider>> commRegistrations)
    {
        // Only config and commRegistrations are checked; services is used without a null check.
        ArgumentNullException.ThrowIfNull(config, nameof(config));
        ArgumentNullException.ThrowIfNull(commRegistrations, nameof(commRegistrations));
        services.AddSingleton<IDevicePositionCache, DevicePositionCache>();
        AddFilterPipelineDependencies(services, config);
        AddProcessingPipelineDependencies(services, commRegistrations, config);
        AddCrudEventHandlers(services);
        // Two handlers share this service type. Resolving IEnumerable yields both in registration
        // order, while a single resolution returns only the last one, LastKnownPositionHandler.
        services.AddSingleton<IEventHandler<DeviceProcessedEvent>, RawPositionHandler>();
        services.AddSingleton<IEventHandler<DeviceProcessedEvent>, LastKnownPositionHandler>();
        services.AddSingleton<IFilterTelemetry, FilterTelemetry>();
        services.AddSingleton<IExitEventGenerator, CacheCleanupExitEventGenerator>();
        services.AddSingleton<IFloorStatisticsProvider, FloorStatisticsProvider>();
        services.AddSingleton<IFloorStatisticsMeterItem, FloorStatisticsMeterItem>();
        services.AddHostedService<FloorStatisticsService>();
        // Binds lazily when the options are first read; a missing section leaves
        // ExitEventGeneratorConfig at its defaults rather than failing.
        services.Configure<ExitEventGeneratorConfig>(config.GetSection("ExitEventGeneratorSettings"));
        services.AddHostedService<ExitEventService>();
    }

    public static void AddPositionEventValidation(this IServiceCollection services)
    {
        services.AddSingleton<IValidFloorEventFilter, ValidFloorEventFilter>();
        services.AddSingleton<IEventTimeValidator, EventTimeValidator>();
    }

    private static void AddCrudEventHandlers(this IServiceCollection services)
    {
        services.AddSingleton<IEventHandler<DataProviderEvent>, DataProviderCrudEventHandler>();
        services.AddSingleton<IEventHandler<LocationEvent>, LocationCacheHandler>();
    }

    private static void AddFilterPipelineDependencies(this IServiceCollection services, IConfiguration config)
    {
        services.AddSingleton<IEventHandler<DeviceArrivedEvent>, DeviceArrivedEventHandler>();
        // The steps registered below are the IPipelineStep<DeviceFilteringContext> services
        // available to this pipeline; the container enumerates them in registration order.
        services.AddSingleton<IPipeline<DeviceFilteringContext>, OrderedPipeline<DeviceFilteringContext>>();

        // All three strategies stay registered; consumers resolving
        // IEnumerable<IDeviceDetailsCacheStrategy> receive each of them.
        services.AddSingleton<IDeviceDetailsCacheStrategy, DeviceDetailsDeviceIdCacheStrategy>();
        services.AddSingleton<IDeviceDetailsCacheStrategy, DeviceDetailsMacAddressCacheStrategy>();
        services.AddSingleton<IDeviceDetailsCacheStrategy, DeviceDetailsMcDeviceIdCacheStrategy>();
        // DeviceDetailsCache is registered once as a concrete singleton. The hosted service and
        // IDeviceDetailsCache both forward to it, so the background loop and consumers share one
        // instance. Registering the type directly in each place would create separate instances.
        services.AddHostedService(provider => provider.GetRequiredService<DeviceDetailsCache>())
            .AddSingleton<DeviceDetailsCache>()
            .AddSingleton<IDeviceDetailsCache>(provider => provider.GetRequiredService<DeviceDetailsCache>());

        services.AddSingleton<IPipelineStep<DeviceFilteringContext>, UpdateManagedDeviceStep>();
        services.AddSingleton<IPipelineStep<DeviceFilteringContext>, FilterSettingsStep>();

        // Path is EventProcessingSettings:DeviceArrivedEvent, with FilteringPipelineCachingConfig
        // nested beneath it.
        IConfigurationSection deviceArrivedEventSection = config.GetSection("EventProcessingSettings").GetSection("DeviceArrivedEvent");
        services.AddSafeNamedOptionsBinder<FilterSettingsCacheConfig>(deviceArrivedEventSection);
        IConfigurationSection cachingSection = deviceArrivedEventSection.GetSection("FilteringPipelineCachingConfig");
        services.AddSafeNamedOptionsBinder<FilteringPipelineCachingConfig>(cachingSection);

        // The offset is read eagerly because the cache options below need it at registration time.
        // "30" gives 30, while an absent, empty or non-integer value such as "30.5" throws during
        // startup.
        string? cacheExpirationRandomOffsetSecondsConfigValue = cachingSection.GetSection("CacheExpirationRandomOffsetSeconds").Value;
        if (!int.TryParse(cacheExpirationRandomOffsetSecondsConfigValue, System.Globalization.CultureInfo.InvariantCulture, out int cacheExpirationRandomOffsetSeconds))
        {
            throw new InvalidOperationException($"{nameof(FilteringPipelineCachingConfig.CacheExpirationRandomOffsetSeconds)} configuration has not been set correctly");
        }

        // The size limit caps the number of entries. MaxRdSecond adds up to that many random
        // seconds to each expiration, which spreads out expiries. With deep cloning off, callers
        // get and store object references, so mutating a cached object changes the cached entry.
        services.RegisterCache(options => options.UseInMemory(o =>
        {
            // Use high size limit
            o.DBConfig.SizeLimit = 500_000;
            o.MaxRdSecond = cacheExpirationRandomOffsetSeconds;
            o.DBConfig.EnableReadDeepClone = false;
            o.DBConfig.EnableWriteDeepClone = false;
        }, name: FilteringDeviceCacheProviderName));
    }

    private static void AddProcessingPipelineDependencies(this IServiceCollection services, IList<Action<IServiceProvider>> commRegistrations, IConfiguration config)
    {
        // Deferred into a callback because the router can only be resolved from a built provider;
        // the callback passes it to ServiceChannelFactory.RegisterService when invoked.
        commRegistrations.Add(provider => ServiceChannelFactory.RegisterService(provider.GetRequiredService<IEventRouter<DeviceFilteredEvent>>()));
        services.AddSingleton<IEventHandler<DeviceFilteredEvent>, DeviceFilteredEventHandler>();
        // Processing steps are registered in the order DynamicSmoothing, MapCache,
        // GetGeoCoordinate, which is the order the container enumerates them.
        services.AddSingleton<IPipeline<DeviceProcessingContext>, OrderedPipeline<DeviceProcessingContext>>();
        services.AddSingleton<IPipelineStep<DeviceProcessingContext>, DynamicSmoothingStep>();
        services.AddSingleton<IPipelineStep<DeviceProcessingContext>, MapCacheStep>();
        services.AddSingleton<IPipelineStep<DeviceProcessingContext>, GetGeoCoordinateStep>();

        IConfigurationSection dynamicSmoothingSection = config.GetSection("EventProcessingSettings").GetSection("DeviceFilteredEvent").GetSection("DynamicSmoothing");
        services.AddSafeNamedOptionsBinder<DynamicSmoothingOptions>(dynamicSmoothingSection);
    }

    /// <summary>
    /// Returns the in-memory provider registered in AddFilterPipelineDependencies; the lookup works
    /// only if that registration ran on the same container.
    /// </summary>
    public static IEasyCachingProvider GetFilteringDeviceCacheProvider(this IEasyCachingProviderFactory cachingProviderFactory)
    {
        return cachingProviderFactory.GetCachingProvider(FilteringDeviceCacheProviderName);
    }
}
