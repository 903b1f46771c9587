/*
 * Registers this service's database access with dependency injection: a context factory, data
 * providers bound to named connection strings, transient repositories, uniqueness and mapping
 * validators, and one health checker per database. Most providers are created by factory lambdas
 * that call BuildDatabase or RegisterConditionalProvider, so configuration is read and each
 * IDatabase is built when the service is first resolved, not when AddDatabaseAccess runs. Three
 * providers fall back to null-provider implementations when their connection string is empty or
 * missing, while BuildDatabase logs and rethrows any failure.
 */
using FluentValidation;
using FluentValidation.Validators;
using Dratavo.Data.SqlClient;
using Dratavo.Data.SqlClient.TypeGuards;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.Cameras;
using Dratavo.DorriRo.LocationService.Database.Access.Core;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;
using Dratavo.DorriRo.LocationService.Database.Access.DbVersions;
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Database.Access.GpsZones;
using Dratavo.DorriRo.LocationService.Database.Access.HealthChecking;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Database.Access.Settings;
using Dratavo.DorriRo.LocationService.Database.Access.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Database.Access.Statistics;
using Dratavo.DorriRo.LocationService.Database.Access.System;
using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Database.Access.LocationImages;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;

namespace Dratavo.DorriRo.LocationService.Database.Access;

public static class DataAccessDependencies
{
    /// <summary>
    /// Names looked up with IConfiguration.GetConnectionString; the cook name feeds both
    /// BuildDatabase and the conditional path, the warehouse name only the conditional path.
    /// </summary>
    internal const string SystemDatabaseConnection = "SystemDatabaseConnection";
    internal const string CookDatabaseConnection = "InsightCookDatabaseConnection";
    internal const string DwDatabaseConnection = "InsightDwDatabaseConnection";
    /// <summary>
    /// Connection for the service's own database, used by the default IDatabase, the webhook
    /// reference repository and the location health checker.
    /// </summary>
    internal const string LocationConnectionName = "LocationService";

    /// <summary>
    ///     Add database access to a given service collection.
    /// </summary>
    /// <param name="services">The service collection to add database access to.</param>
    public static void AddDatabaseAccess(this IServiceCollection services)
    {
        // Singleton, so one factory instance serves every consumer for the application's lifetime.
        services.AddSingleton<IDbContextFactory, LocationServiceContextFactory>();

        services.RegisterDataProviders();
        // Repositories are registered as transient, while the data providers registered just
        // before are singletons.
        services.RegisterRepositories();
        services.AddSingleton<IBulkCopyWrapper, BulkCopyWrapper>();

        // validators
        services.AddSingleton<IAsyncPropertyValidator<DataProvider, string>,
            UniqueNameValidator<DataProvider, DataProviderDataModel>>();
        // IAsyncPropertyValidator<Floor, string> is registered twice, also for
        // LocationFloorMappingValidator; resolving it singly yields the last registration, while
        // resolving IEnumerable yields both in this order.
        services.AddSingleton<IAsyncPropertyValidator<Floor, string>, LocationUniqueNameValidator>();
        services.AddSingleton<IAsyncPropertyValidator<Floor, int>, FloorUniqueLevelValidator>();
        services.AddSingleton<IAsyncPropertyValidator<Building, string>, BuildingUniqueNameValidator>();
        services.AddSingleton<IAsyncPropertyValidator<GpsZone, string>, GpsZoneUniqueNameValidator>();
        services.AddSingleton<IAsyncPropertyValidator<LocationImage, string>, UniqueNameValidator<LocationImage, LocationImageSource>>();
        services.AddSingleton<IAsyncPropertyValidator<Floor, Guid>, LocationImageIdUniqueValidator>();
        services.AddSingleton<IAsyncPropertyValidator<Floor, string>, LocationFloorMappingValidator>();
        services.AddSingleton<IAsyncPropertyValidator<AccessPointValidationModel, string>, AccessPointNameValidator>();
        services.AddSingleton<IAsyncPropertyValidator<BssIdInfoValidationModel, string>, BssIdUniqueValidator>();
        services.AddSingleton<IAsyncPropertyValidator<Camera, string>, CamerasUniqueNameValidator>();
        services.AddSingleton<IAsyncPropertyValidator<BulkAccessPointValidationModel, IList<BulkAccessPointRowModel>>, BulkAccessPointsValidator>();

        // Contract-level validators go into the same collection after the data-access ones.
        ContractDependencies.AddValidators(services);
    }

    private static void RegisterDataProviders(this IServiceCollection services)
    {
        // Default IDatabase on the service connection; each BuildDatabase call creates a separate
        // Database object, so this singleton is not shared with the factory-built providers below.
        services.AddSingleton<IDatabase>(p => BuildDatabase(p, LocationConnectionName));
        // Gets its own IDatabase on the cook connection, and its logger is resolved from the
        // container at the same time.
        services.AddSingleton<IMcDeviceDataProvider>(p =>
            new McDeviceDataProvider(BuildDatabase(p, CookDatabaseConnection), p.GetRequiredService<ILogger<McDeviceDataProvider>>()));
        services.AddSingleton<IMcConnectionDataProvider>(p =>
            new McConnectionDataProvider(BuildDatabase(p, CookDatabaseConnection)));
        services.AddSingleton<IXSightSystemDataProvider>(p =>
            new DorriRoSystemDataProvider(BuildDatabase(p, SystemDatabaseConnection)));
        // A repository registered here as a singleton, unlike those in RegisterRepositories, with
        // its own IDatabase on the service connection.
        services.AddSingleton<IMcWebhookReferenceRepository>(p => new McWebhookReferenceRepository(BuildDatabase(p, LocationConnectionName), p.GetRequiredService<ILogger<McWebhookReferenceRepository>>()));
        // With no warehouse connection configured, consumers get LiveViewPositionNullDataProvider
        // instead of an error.
        services.AddSingleton<ILiveViewPositionDataProvider>(p => RegisterConditionalProvider<ILiveViewPositionDataProvider>(p, DwDatabaseConnection,
            db => new LiveViewPositionDataProvider(db),
            () => new LiveViewPositionNullDataProvider()));
        // Same cook connection name as the Mc providers above, but here an empty or missing value
        // selects CookXvaNullDataProvider.
        services.AddSingleton<ICookXvaDataProvider>(p => RegisterConditionalProvider<ICookXvaDataProvider>(p, CookDatabaseConnection,
            db => new CookXvaDataProvider(db),
            () => new CookXvaNullDataProvider()));
        services.AddSingleton<IBssIdDataProvider>(p => RegisterConditionalProvider<IBssIdDataProvider>(p, DwDatabaseConnection,
            db => new BssIdDataProvider(db),
            () => new BssIdNullDataProvider()));
        // Type registrations: the container builds these from their constructors instead of a
        // connection being chosen here.
        services.AddSingleton<IAccessPointDataProvider, AccessPointDataProvider>();
        services.AddSingleton<IFloorStatisticsDataProvider, FloorStatisticsDataProvider>();
        services.AddSingleton<IRawPositionDataProvider, RawPositionDataProvider>();
        services.AddSingleton<ILastKnownPositionDataProvider, LastKnownPositionDataProvider>();
    }

    /// <summary>
    /// Builds the real provider when the named connection string is non-empty, otherwise the
    /// fallback; for example, with InsightDwDatabaseConnection unset, IBssIdDataProvider resolves
    /// to BssIdNullDataProvider and only a Debug message records it.
    /// </summary>
    private static TProvider RegisterConditionalProvider<TProvider>(
        IServiceProvider services,
        string connectionStringName,
        Func<IDatabase, TProvider> createProvider,
        Func<TProvider> createFallbackProvider)
    {
        // IConfiguration is required and throws if unregistered, while the logger factory is
        // optional, hence the null-conditional logging calls.
        var configuration = services.GetRequiredService<IConfiguration>();
        var connectionString = configuration.GetConnectionString(connectionStringName);
        var logger = services.GetService<ILoggerFactory>()?.CreateLogger("DataAccessDependencies");

        if (!string.IsNullOrEmpty(connectionString))
        {
            // The {ConnectionString} placeholder receives the connection string name, not its
            // value, so the value itself never reaches the log.
            logger?.LogDebug(
                "Building {Provider} with connection string {ConnectionString} succeeded as connection string does exist.",
                typeof(TProvider).Name, connectionStringName);
            // Calls CreateDatabase directly rather than BuildDatabase, so no error logging wraps
            // this construction.
            return createProvider(CreateDatabase(connectionString));
        }

        logger?.LogDebug(
            "Building {Provider} with connection string {ConnectionString} failed as connection string doesn't exist, Null Provider used",
            typeof(TProvider).Name, connectionStringName);
        return createFallbackProvider();
    }

    /// <summary>
    /// Every IDatabase built in this class comes from here, with the same two type guards
    /// registered in this order.
    /// </summary>
    private static IDatabase CreateDatabase(string connectionString)
    {
        var options = new Options(connectionString);
        options.RegisterTypeGuard(new DBNullGuard());
        options.RegisterTypeGuard(new DateTimeGuard());

        return new Dratavo.Data.SqlClient.Database(options);
    }

    /// <summary>
    /// Looks up the named connection string and builds the database; any exception is logged with
    /// the connection name and rethrown, so resolving the dependent singleton fails. Unlike
    /// RegisterConditionalProvider, an empty or missing value is passed on to CreateDatabase
    /// unchecked.
    /// </summary>
    private static IDatabase BuildDatabase(IServiceProvider services, string connectionStringName)
    {
        try
        {
            var configuration = services.GetRequiredService<IConfiguration>();
            return CreateDatabase(configuration.GetConnectionString(connectionStringName));
        }
        catch (Exception e)
        {
            services.GetService<ILoggerFactory>()?.CreateLogger("DataAccessDependencies")?.LogError(e,
                "Building database with connection string {ConnectionStringName} failed.",
                connectionStringName);
            // A bare throw keeps the original exception and its stack trace.
            throw;
        }
    }

    private static void RegisterRepositories(this IServiceCollection services)
    {
        // Transient: each resolution creates a new repository instance.
        services.AddTransient<IServiceInstanceRepository, ServiceInstanceRepository>();
        services.AddTransient<ISchemaVersionRepository, SchemaVersionRepository>();
        services.AddTransient<IDataProviderRepository, DataProviderRepository>();
        services.AddTransient<IFilterSettingsRepository, FilterSettingsRepository>();
        services.AddTransient<ILocationRepository, LocationRepository>();
        services.AddTransient<IFloorStatisticsRepository, FloorStatisticsRepository>();
        services.AddTransient<IRawPositionRepository, RawPositionRepository>();
        services.AddTransient<IXSightCookRepository, DorriRoCookRepository>();
        services.AddTransient<IXSightSystemRepository, DorriRoSystemRepository>();
        services.AddTransient<ILocationImageRepository, LocationImageRepository>();
        services.AddTransient<IDataProviderEndpointsRepository, DataProviderEndpointsRepository>();
        services.AddTransient<IGpsZoneRepository, GpsZoneRepository>();
        services.AddTransient<ISmartObjectPlacementRepository, SmartObjectPlacementRepository>();
        services.AddTransient<ICameraRepository, CameraRepository>();
        services.AddTransient<IAccessPointRepository, AccessPointRepository>();
        services.AddTransient<ILastKnownPositionRepository, LastKnownPositionRepository>();
        services.AddTransient<ILiveViewPositionRepository, LiveViewPositionRepository>();
        services.AddTransient<IBssIdRepository, BssIdRepository>();

        // Three IHealthChecker registrations, one per database, each with its own IDatabase;
        // resolving IEnumerable<IHealthChecker> returns all three in this order.
        services.AddSingleton<IHealthChecker>(p => new LocationDatabaseHealthChecker(BuildDatabase(p, LocationConnectionName)));
        services.AddSingleton<IHealthChecker>(p => new CookDatabaseHealthChecker(BuildDatabase(p, CookDatabaseConnection)));
        services.AddSingleton<IHealthChecker>(p => new SystemDatabaseHealthChecker(BuildDatabase(p, SystemDatabaseConnection)));
    }
}
