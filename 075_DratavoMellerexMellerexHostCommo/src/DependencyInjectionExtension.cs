/*
 * Wires up the host by registering the services behind chat, signaling, rooms, calls, search and
 * support requests, along with the MVC stack, health checks, MediatR and the settings provider.
 * AddChatDependencies is the registration entry point. It calls AddMellerexDependency before the
 * other services' registrations and can add presence and an OTLP metrics exporter.
 * ConfigureChatService runs once the application or provider exists and sets up signaling, chat
 * and support request handlers. AddMellerexConfigurations loads JSON from a Config folder beside
 * the assembly, then environment variables.
 */
using MediatR;
using MediatR.NotificationPublishers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using Dratavo.Mellerex.AccessControl.Implementation;
using Dratavo.Mellerex.CallService.Host.Common;
using Dratavo.Mellerex.CallService.Host.Common.BackgroundServices;
using Dratavo.Mellerex.Configuration.Implementation.Extensions;
using Dratavo.Mellerex.ChatService.Host.Common;
using Dratavo.Mellerex.ParticipantService.Implementation;
using Dratavo.Mellerex.PresenceService.Host.Common;
using Dratavo.Mellerex.RoomService.Host.Common;
using Dratavo.Mellerex.SearchService.Implementation;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Metrics;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Properties;
using Dratavo.Mellerex.Share.Services;
using Dratavo.Mellerex.Share.Settings;
using Dratavo.Mellerex.Share.Settings.DataAccess;
using Dratavo.Mellerex.Share.Utils.Settings;
using Dratavo.Mellerex.SignalingService.Host.Common;
using Dratavo.Mellerex.SupportRequestService.Host.Common;
using Dratavo.DorriRo.Chat.InterServerMessaging;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Unity;

namespace Dratavo.Mellerex.Mellerex.Host.Common;

[ExcludeFromCodeCoverage]
public static class DependencyInjectionExtension
{
    /// <summary>
    /// Registers all chat service dependencies in the service collection.
    /// </summary>
    /// <param name="services"></param>
    /// <param name="dbConnectionString"></param>
    /// <param name="signalingServerType"></param>
    /// <param name="registerMVC"> Whether to configure MVC related services </param>
    public static void AddChatDependencies(this IServiceCollection services, string dbConnectionString, SignalingServerType signalingServerType, bool registerMVC = true)
    {
        // Runs first, so the MVC parts, settings provider and shared singletons are registered
        // before the other service registrations.
        services.AddMellerexDependency(dbConnectionString, registerMVC);
        services.AddSignalingDependency(dbConnectionString, registerMVC);
        services.AddAuthDependency(dbConnectionString, registerMVC);
        services.AddRoomDependency(dbConnectionString, registerMVC);
        services.AddCallDependency(dbConnectionString, registerMVC);
        services.AddChatDependency(dbConnectionString, registerMVC);
        services.AddSupportRequestDependency(dbConnectionString);
        services.AddSearchDependency(dbConnectionString);

        // The server type picks which feature toggle is checked, and presence services are
        // registered only when that toggle is enabled.
        if (signalingServerType == SignalingServerType.Tech
                ? FeatureToggles.IsEnabled("MellerexPresenceTech")
                : FeatureToggles.IsEnabled("MellerexPresenceDev"))
        {
            services.AddPresenceDependencies(dbConnectionString);
        }

        var otlpEndpoint = Environment.GetEnvironmentVariable("XTS_OTLP");

        // If the variable is unset or is not an absolute URI, no metrics exporter is set up.
        if (otlpEndpoint is not null
            && Uri.TryCreate(otlpEndpoint, UriKind.Absolute, out var otlpEndpointUri))
        {
            Sdk.CreateMeterProviderBuilder()
                .SetResourceBuilder(ResourceBuilder
                    .CreateDefault()
                    .AddService("CommTracerDebugger"))
                .AddMeter(ChatMetrics.MeterName)
                .AddOtlpExporter((configure, options) =>
                {
                    options.PeriodicExportingMetricReaderOptions.ExportIntervalMilliseconds = 5000; // Force 5s export interval
                    configure.Endpoint = otlpEndpointUri;
                })
                .Build();
        }
    }

    /// <summary>
    /// Initialize all chat services required to run the service
    /// </summary>
    /// <param name="appBuilder"></param>
    public static void ConfigureChatService(this IApplicationBuilder appBuilder)
    {
        // Handlers are resolved from a newly created scope, so scoped services can be obtained
        // outside any request.
        var serviceProvider = appBuilder.ApplicationServices.GetRequiredService<IServiceScopeFactory>().CreateScope().ServiceProvider;
        appBuilder.ConfigureSignaling(serviceProvider);
        serviceProvider.ConfigureChatHandlers();
        serviceProvider.ConfigureSupportRequestService();
    }

    /// <summary>
    /// Overload for hosts without an application builder; it sets up signaling handlers from the
    /// provider instead of calling ConfigureSignaling.
    /// </summary>
    public static void ConfigureChatService(this IServiceProvider serviceProvider)
    {
        serviceProvider.ConfigureSignalingHandlers();
        serviceProvider.ConfigureChatHandlers();
        serviceProvider.ConfigureSupportRequestService();
    }

    /// <summary>
    /// Add Mellerex configuration files to the builder
    /// </summary>
    /// <param name="configurationBuilder"></param>
    public static void AddMellerexConfigurations(this IConfigurationBuilder configurationBuilder)
    {
        var configPath = GetConfigPath();

        foreach (var jsonConfiguration in JsonConfigurations)
        {
            // Each file is looked up in the Config folder; a file marked not optional makes
            // configuration building fail when it is missing.
            configurationBuilder.AddJsonFile(Path.Combine(configPath, jsonConfiguration.FileName), jsonConfiguration.Optional);
        }

        // Added last, so environment variables override values from the JSON files.
        configurationBuilder.AddEnvironmentVariables();
    }

    /// <summary>
    /// Register all dependencies in the service collection.
    /// </summary>
    /// <param name="services"></param>
    /// <param name="dbConnectionString">Database connection string</param>
    /// <param name="registerMvc"> Whether to configure MVC related services </param>
    /// <returns>Service Collection</returns>
    public static void AddMellerexDependency(
        this IServiceCollection services,
        string dbConnectionString,
        bool registerMvc = true)
    {
        // This provider holds only the registrations made before this call, so IConfiguration must
        // already be registered by the host.
        var serviceProvider = services.BuildServiceProvider();
        AppDomain.CurrentDomain.UnhandledException += UnhandledException;
        RegisterMvcFrameComponents(services, registerMvc);
        var configuration = serviceProvider.GetRequiredService<IConfiguration>();

        if (registerMvc)
        {
            services.AddCors();
            services.AddAuthorization();
        }

        // RegisterMvcFrameComponents has already cleared the application parts, so this call adds
        // the executing assembly back as a part. Controllers are also registered as services so
        // the container creates them.
        if (registerMvc)
        {
            services.AddMvc(x =>
                x.EnableEndpointRouting = false)
                .AddApplicationPart(Assembly.GetExecutingAssembly())
                .AddControllersAsServices();
        }

        services.AddSingleton<IAsyncGranularLock, AsyncGranularLock>();
        services.AddSingleton<IMemoryCacheWrapper, MemoryCacheWrapper>();
        services.AddAccessControl();
        services.AddConfiguration();
        
        if (registerMvc)
        {
            // The Common check always reports healthy. CoturnConfig mirrors the static Success
            // flag of the ICE background service, and Database probes SQL Server with the given
            // connection string.
            services.AddHealthChecks()
                .AddCheck("Common", () => HealthCheckResult.Healthy())
                .AddCheck("CoturnConfig", () => ICEConfigurationUpdaterBackgroundService.Success 
                    ? HealthCheckResult.Healthy() 
                    : HealthCheckResult.Unhealthy())
                .AddSqlServer(dbConnectionString, name: "Database", failureStatus: HealthStatus.Unhealthy);
        }

        // A singleton that wraps the raw settings data provider in the SQL provider. GetService
        // passes null as the logger when none is registered.
        services.AddSingleton<ISettingsDataProvider>(sp => new SqlSettingsDataProvider(new SettingsDataProvider(dbConnectionString), sp.GetService<Microsoft.Extensions.Logging.ILogger<SqlSettingsDataProvider>>()));
        // A second provider is built just to resolve the settings provider now; its singleton
        // instance is separate from the one in any provider built later.
        var settingsDbProvider = services.BuildServiceProvider().GetService<ISettingsDataProvider>()!;

        // Starts reading the license details on the thread pool, and this method returns without
        // waiting for the read to finish.
        Task.Run(() =>
        {
            return settingsDbProvider?.GetMcLicenseDetails();
        });
    }

    /// <summary>
    /// Registration path for Unity-based hosts, covering both controllers in this assembly plus the
    /// room controllers.
    /// </summary>
    public static void RegisterMellerexControllers(this IUnityContainer container)
    {
        container.RegisterType<Controllers.ConfigController>();
        container.RegisterType<Controllers.DbConnectionCheckController>();
        container.RegisterRoomControllers();
    }

    /// <summary>
    /// Configures the chat service to work after authentication and authorization.
    /// </summary>
    /// <param name="appBuilder"></param>
    public static void MellerexConfigurePostAuthenticationMiddleware(this IApplicationBuilder appBuilder)
    {
        appBuilder.ConfigureChatService();
    }

    /// <summary>
    /// Registers mvc core components like mediator, controllers.
    /// </summary>
    /// <param name="services"></param>
    /// /// <param name="registerMvc"> Whether to configure MVC related services </param>
    private static void RegisterMvcFrameComponents(this IServiceCollection services, bool registerMvc)
    {
        // The MVC, controller and JSON setup happens only when registerMvc is true; MediatR below
        // is registered either way.
        if (registerMvc)
        {
            services.AddControllers()
                .ConfigureApplicationPartManager(manager =>
                {
                    manager.ApplicationParts.Clear();
                    // Together with the cleared part list, this lets internal controller classes
                    // be discovered as well as public ones.
                    manager.FeatureProviders.Add(new InternalControllerFeatureProvider());
                });
            services.AddMvcCore()
                .AddJsonOptions(o =>
                {
                    // Output is indented, property names are read case-insensitively and written
                    // camelCase, and null properties are left out; for example, RegCode is written
                    // as "regCode" and omitted when null.
                    o.JsonSerializerOptions.WriteIndented = true;
                    o.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
                    o.JsonSerializerOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase;
                    o.JsonSerializerOptions.DefaultIgnoreCondition =
                        System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
                });
        }

        services.AddMediatR(config =>
        {
            config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly);
            // Notification handlers from this assembly run concurrently, and publishing completes
            // when all of them have finished.
            config.NotificationPublisher = new TaskWhenAllPublisher();
        });
    }

    private static Assembly GetAssembly(Type type) => type.GetTypeInfo().Assembly;

    private static void UnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
        var e = (Exception)args.ExceptionObject;
    }

    private static string GetConfigPath()
    {
        // Fails fast when the assembly location has no directory, instead of building a relative
        // path.
        var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                        ?? throw new InvalidOperationException("Couldn't find directory location");
        return Path.Combine(directory, "Config");
    }

    /// <summary>
    /// Each access builds a new sequence; the single entry, chat.settings.json, is required.
    /// </summary>
    private static IEnumerable<JsonSetting> JsonConfigurations =>
    [
        new("chat.settings.json", false)
    ];
}
