/*
 * Builds the generic host for the Aruba position adapter: Create registers its services, hosted
 * listeners, options, config file and Serilog logging on top of the main host's services, and
 * Build just builds that. AddArubaEventHandlers registers the event proxies for the listener and
 * preload service, plus one connection-checker proxy instance. When the listener is constructed,
 * the callback in Create fetches that proxy from the main host's provider and points it at the
 * listener. AddArubaEventHandlers must therefore have run on the main host's services first, or
 * GetRequiredService throws.
 */
using System;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;

using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Connections;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Generators;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Database.Access;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;
using Dratavo.DorriRo.LocationService.Framework.Core.EventProcessing;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;

public static class ArubaHostBuilder
{
    public static IHostBuilder Create(string[] args, IServiceProvider mainHostServiceProvider)
    {
        var builder = Host.CreateDefaultBuilder(args);

        builder.ConfigureServices((context, services) =>
        {
            services.Configure<ConnectionSettings>(context.Configuration.GetSection("ConnectionSettings"));
            // Setup the Main Host dependencies here and call DataProviderHostBuilder.AddMainHostServices
            DataProviderHostBuilder.AddMainHostServices(services, mainHostServiceProvider);

            // Add data adapter services
            services.AddLocationDataAdapters();
            services.AddArubaLocationDataAdapters();
            services.AddDatabaseAccess();
            services.AddPositionEventValidation();
            services.AddSingleton(TimeProvider.System);
            services.AddSingleton<IDataAdapterTelemetry, ArubaTelemetry>();
            services.AddSingleton<IArubaConnectionFactory, ArubaConnectionFactory>();
            services.AddSingleton<IArubaMessageConverter, ArubaMessageConverter>();
            services.AddSingleton<IExitEventGenerator, ArubaExitEventGenerator>();
            services.AddSingleton<IHealthChecker, ArubaListenerHealthChecker>();

            services.AddHostedService<ExitEventService>();
            services.AddHostedServiceWithEventProxy<ArubaPositionListener, Framework.Contracts.EventRouting.DataProviderEvent>(
                mainHostServiceProvider,
                (container, _, listener) =>
                {
                    // Connect the dependencies together. See the class comments here for why this is necessary
                    var checker = mainHostServiceProvider.GetRequiredService<ArubaDataProviderConnectionCheckerProxy>();
                    // The proxy is one shared instance, also registered as IConnectionChecker, so
                    // after this assignment every IConnectionChecker consumer in the main host
                    // forwards to this listener; until then the proxy answers
                    // ConnectionStatus.Unknown.
                    checker.RealChecker = listener;
                });
            services.AddHostedServiceWithEventProxy<ArubaPositionPreloadService, Framework.Contracts.EventRouting.LocationEvent>(mainHostServiceProvider);

            // Add Options Configuration
            services.AddSafeNamedOptionsBinder<ExitEventGeneratorConfig>(context.Configuration.GetSection("ExitEventGeneratorSettings"));
            // These sections are read from the configuration assembled below, which includes
            // arubaSettings.json.
            services.Configure<PositionPreloadSettings>(context.Configuration.GetSection("PositionPreloadSettings"));
        });
        // The builder parameter shadows the outer host builder; here it is the configuration
        // builder that receives the adapter's own settings file.
        builder.ConfigureAppConfiguration((context, builder) => 
            DataProviderHostBuilder.AddConfigFiles(builder, context.HostingEnvironment, "arubaSettings.json")
        );

        builder.UseSerilog();

        return builder;
    }

    public static IHost Build(string[] args, IServiceProvider mainHostServiceProvider)
    {
        return Create(args, mainHostServiceProvider).Build();
    }

    public static void AddArubaEventHandlers(this IServiceCollection services)
    {
        services.AddArubaLocationDataAdapters();

        services.AddEventProxySingleton<ArubaPositionListener, Framework.Contracts.EventRouting.DataProviderEvent>();
        services.AddEventProxySingleton<ArubaPositionPreloadService, Framework.Contracts.EventRouting.LocationEvent>();

        // See class comments
        var proxy = new ArubaDataProviderConnectionCheckerProxy();
        // The same instance is registered under both its concrete type and IConnectionChecker, so
        // both resolve to one object and setting RealChecker on the concrete type in Create
        // changes what IConnectionChecker consumers see.
        services.AddSingleton(proxy);
        services.AddSingleton<IConnectionChecker>(proxy);
    }
}
