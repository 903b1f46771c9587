/*
 * Wires the chat host together by registering configuration files, MVC, MediatR, health checks and
 * each service's dependencies into the service collection, then running setup of signaling, chat
 * handlers and support requests once the container exists. AddChatDependencies is the registration
 * entry point and calls AddMellerexDependency before the per-service extensions.
 * ConfigureChatService runs after the container is built. A SQL-backed settings provider is
 * registered as a singleton, and its license details are read once in the background during
 * registration. Controllers are found through a custom feature provider that also accepts internal
 * controller types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using HealthChecks.SqlServer;
using MediatR;
using MediatR.NotificationPublishers;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Logs;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using Dratavo.DorriRo.LiveSupport.AccessControl.Implementation;
using Dratavo.DorriRo.LiveSupport.CallService.Host.Common;
using Dratavo.DorriRo.LiveSupport.CallService.Host.Common.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.ChatService.Host.Common;
using Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Extensions;
using Dratavo.DorriRo.LiveSupport.Host.Common.Controllers;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation;
using Dratavo.DorriRo.LiveSupport.PresenceService.Host.Common;
using Dratavo.DorriRo.LiveSupport.RoomService.Host.Common;
using Dratavo.DorriRo.LiveSupport.SearchService.Implementation;
using Dratavo.DorriRo.LiveSupport.Share;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Metrics;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.Settings;
using Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess;
using Dratavo.DorriRo.LiveSupport.Share.Utils;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Settings;
using Dratavo.DorriRo.LiveSupport.SignalingService.Host.Common;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common;
using Unity;

#pragma warning disable CA1508 // Avoid dead conditional code

namespace Dratavo.DorriRo.LiveSupport.Host.Common
{
    [ExcludeFromCodeCoverage]
    public static class DependencyInjectionExtension
    {
        /// <summary>
        /// A new list is built on each access; the single file is required, so building the
        /// configuration fails if it is missing from the Config directory.
        /// </summary>
        private static IEnumerable<JsonSetting> JsonConfigurations => new List<JsonSetting>
        {
            new JsonSetting( "chat.settings.json", optional: false, reloadOnChange: true ),
        };

        /// <summary>
        /// Common registrations come first, then each service's own extension; registerMVC is
        /// passed only to the extensions that take it, and support request and search get the
        /// connection string alone.
        /// </summary>
        public static void AddChatDependencies(
            this IServiceCollection services,
            string dbConnectionString,
            SignalingServerType signalingServerType,
            bool registerMVC = true )
        {
            AddMellerexDependency( services, dbConnectionString, registerMVC );
            services.AddSignalingDependency( dbConnectionString, registerMVC );
            services.AddAuthDependency( dbConnectionString, registerMVC );
            services.AddRoomDependency( dbConnectionString, registerMVC );
            services.AddCallDependency( dbConnectionString, registerMVC );
            services.AddChatDependency( dbConnectionString, registerMVC );
            services.AddSupportRequestDependency( dbConnectionString );
            services.AddSearchDependency( dbConnectionString );

            // Presence is registered only when its feature toggle is on: Tech checks
            // MellerexPresenceTech, and any other server type checks MellerexPresenceDev.
            if ( signalingServerType == SignalingServerType.Tech
                ? FeatureToggles.IsEnabled( "MellerexPresenceTech" )
                : FeatureToggles.IsEnabled( "MellerexPresenceDev" ) )
            {
                services.AddPresenceDependencies( dbConnectionString );
            }

            // Metrics are exported only when XTS_OTLP holds an absolute URI; a relative or
            // malformed value skips the exporter without any error.
            var otlpEndpoint = Environment.GetEnvironmentVariable( "XTS_OTLP" );
            if ( otlpEndpoint != null && Uri.TryCreate( otlpEndpoint, UriKind.Absolute, out var uriResult ) )
            {
                Sdk.CreateMeterProviderBuilder()
                    .SetResourceBuilder( ResourceBuilder
                        .CreateDefault()
                        .AddService( serviceName: "CommTracerDebugger" ) )
                    .AddMeter( ChatMetrics.MeterName )
                    .AddOtlpExporter( ( exporterOptions, metricReaderOptions ) =>
                    {
                        // Chat meter readings are pushed to the endpoint every 5 seconds.
                        metricReaderOptions.PeriodicExportingMetricReaderOptions.ExportIntervalMilliseconds = 5000;
                        exporterOptions.Endpoint = uriResult;
                    } )
                    .Build();
            }
        }

        public static void ConfigureChatService(
            this IApplicationBuilder appBuilder )
        {
            // A new scope is created from the application services so that scoped services can be
            // resolved outside a request.
            var serviceProvider = appBuilder.ApplicationServices
                .GetRequiredService<IServiceScopeFactory>()
                .CreateScope()
                .ServiceProvider;

            // This differs from the IServiceProvider overload below only in the signaling step,
            // which here also receives the application builder.
            appBuilder.ConfigureSignaling( serviceProvider );
            serviceProvider.ConfigureChatHandlers();
            serviceProvider.ConfigureSupportRequestService();
        }

        public static void ConfigureChatService(
            this IServiceProvider serviceProvider )
        {
            serviceProvider.ConfigureSignalingHandlers();
            serviceProvider.ConfigureChatHandlers();
            serviceProvider.ConfigureSupportRequestService();
        }

        /// <summary>
        /// Environment variables are added after the JSON files, so a variable with the same key
        /// overrides the file value.
        /// </summary>
        public static void AddMellerexConfigurations( this IConfigurationBuilder configurationBuilder )
        {
            var configDirectory = GetConfigFileDirectory();

            foreach ( var configSetting in JsonConfigurations )
            {
                configurationBuilder.AddJsonFile( Path.Combine( configDirectory, configSetting.FileName ), configSetting.Optional, configSetting.ReloadOnChange );
            }

            configurationBuilder.AddEnvironmentVariables();
        }

        public static void AddMellerexDependency(
            this IServiceCollection services,
            string dbConnectionString,
            bool registerMvc = true )
        {
            // This provider holds only the registrations made so far; resolving IConfiguration
            // from it throws unless configuration was registered before this method runs.
            var partialServiceProvider = services.BuildServiceProvider();
            var domain = AppDomain.CurrentDomain;
            domain.UnhandledException += unhandledExceptionEventHandler;

            // MediatR is registered whatever registerMvc is set to; only the MVC parts inside
            // depend on the flag.
            services.RegisterControllersWithMediator( registerMvc );

            partialServiceProvider.GetRequiredService<IConfiguration>();

            if ( registerMvc )
            {
                services.AddCors();
                services.AddAuthorization();
            }

            if ( registerMvc )
            {
                // Endpoint routing is off, so controllers use the older MVC routing. Because
                // RegisterControllersWithMediator cleared the application parts, this assembly is
                // added back here so its controllers are found, and the container builds them as
                // services.
                services.AddMvc( x => x.EnableEndpointRouting = false )
                    .AddApplicationPart( Assembly.GetExecutingAssembly() )
                    .AddControllersAsServices();
            }

            services.AddSingleton<IAsyncGranularLock, AsyncGranularLock>();
            services.AddAccessControl();
            services.AddConfiguration();

            if ( registerMvc )
            {
                // Common always reports healthy, CoturnConfig follows the static success flag of
                // the ICE configuration updater, and Database runs a SQL Server check against the
                // same connection string.
                services.AddHealthChecks()
                    .AddCheck( "Common", () => HealthCheckResult.Healthy() )
                    .AddCheck( "CoturnConfig", () =>
                        ICEConfigurationUpdaterBackgroundService.Success
                            ? HealthCheckResult.Healthy()
                            : HealthCheckResult.Unhealthy() )
                    .AddSqlServer( dbConnectionString, name: "Database", failureStatus: HealthStatus.Unhealthy );
            }

            // The SQL provider wraps the plain settings provider; GetService yields a null logger
            // if logging is not registered.
            services.AddSingleton<ISettingsDataProvider>( sp =>
                new SqlSettingsDataProvider(
                    new SettingsDataProvider( dbConnectionString ),
                    sp.GetService<ILogger<SqlSettingsDataProvider>>() ) );

            // This second provider has its own singletons, so the settings provider resolved here
            // is a different instance from the one the final container creates.
            var services1 = services.BuildServiceProvider();
            var settingsDbProvider = services1.GetService<ISettingsDataProvider>();
            // The license read is started on the thread pool and not awaited, so registration does
            // not wait on the database.
            Task.Run( () => settingsDbProvider?.GetMcLicenseDetails() );
        }

        /// <summary>
        /// Used by hosts built on a Unity container: it registers the two controllers from this
        /// assembly and the room service's controllers.
        /// </summary>
        public static void RegisterMellerexControllers( this IUnityContainer container )
        {
            container.RegisterType<ConfigController>();
            container.RegisterType<DbConnectionCheckController>();

            container.RegisterRoomControllers();
        }

        /// <summary>
        /// Runs the post-build chat setup on the application builder, the same as calling
        /// ConfigureChatService directly.
        /// </summary>
        public static void MellerexConfigurePostAuthenticationMiddleware(
            this IApplicationBuilder appBuilder )
        {
            appBuilder.ConfigureChatService();
        }

        private static void RegisterControllersWithMediator( this IServiceCollection serviceCollection, bool registerMvc )
        {
            if ( registerMvc )
            {
                serviceCollection.AddControllers()
                    .ConfigureApplicationPartManager( manager =>
                    {
                        // Clearing the parts removes default assembly scanning, and the added
                        // provider also accepts internal controller types in the parts added
                        // later.
                        manager.ApplicationParts.Clear();
                        manager.FeatureProviders.Add( new InternalControllerFeatureProvider() );
                    } );

                serviceCollection.AddMvcCore()
                    .AddJsonOptions( o =>
                    {
                        // Responses are indented and camelCase with null properties left out, and
                        // request property names match regardless of case.
                        o.JsonSerializerOptions.WriteIndented = true;
                        o.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
                        o.JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
                        o.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
                    } );
            }

            serviceCollection.AddMediatR( config =>
            {
                config.RegisterServicesFromAssembly( typeof( DependencyInjectionExtension ).Assembly );
                // This publisher starts all handlers of a notification together and waits for all
                // of them, rather than running them one after another.
                config.NotificationPublisher = new TaskWhenAllPublisher();
            } );
        }

        private static Assembly GetAssemblyInfo( Type type )
        {
            var typeInfo = type.GetTypeInfo();

            return typeInfo.Assembly;
        }

        private static void unhandledExceptionEventHandler( object sender, UnhandledExceptionEventArgs e )
        {
            var rootException = (Exception)e.ExceptionObject;
        }

        private static string GetConfigFileDirectory()
        {
            // For an assembly in /app/bin this returns /app/bin/Config; it throws when the
            // assembly's directory cannot be found.
            var dll = Assembly.GetExecutingAssembly().Location;
            var path = Path.GetDirectoryName( dll );

            if ( path == null )
            {
                throw new InvalidOperationException( "Couldn't find directory location" );
            }

            return Path.Combine( path, "Config" );
        }
    }
}
