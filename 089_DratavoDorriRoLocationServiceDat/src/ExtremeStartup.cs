/*
 * Configures the Extreme position adapter host. It registers database access, position event
 * validation, MVC controllers from this assembly, the shared and Extreme location adapters, and
 * this adapter's own services, then maps controller routes. Most adapter services are singletons,
 * so the ExtremeClientUtil cache and timeout are shared by every request. The exit event generator
 * is transient, and ExitEventService runs as a hosted background service.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Controllers;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.ExitEvents;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Database.Access;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

public class ExtremeStartup {
    private readonly IConfiguration _configuration;

    public ExtremeStartup(IConfiguration configuration) {
        _configuration = configuration;
    }

    // This method gets called by the runtime. Use this method to add services to the container
    public void ConfigureServices(IServiceCollection services) {
        DataAccessDependencies.AddDatabaseAccess(services);
        PositionProcessingDependencies.AddPositionEventValidation(services);
        services.AddControllers()
            .AddApplicationPart(GetType().Assembly)
            .AddControllersAsServices();
        DataAdapterCommonDependencies.AddLocationDataAdapters(services);
        ExtremeLocationDependencies.AddExtremeLocationDataAdapters(services);

        services.AddSingleton<IDataAdapterTelemetry, ExtremeTelemetry>();
        services.AddSingleton<IExtremeEventFactory, ExtremeEventFactory>();
        services.AddSingleton<IExtremeUpdateService, ExtremeUpdateService>();
        services.AddTransient<IExitEventGenerator, ExtremeExitEventGenerator>();
        services.AddSingleton<IExtremeClientUtil, ExtremeClientUtil>();
        services.AddSingleton(TimeProvider.System);
        services.AddHostedService<ExitEventService>();
        services.AddSafeNamedOptionsBinder<ExitEventGeneratorConfig>(_configuration.GetSection("ExitEventGeneratorSettings"));
        
        // Extreme Positions Caching config
        services.Configure<ExtremePositionCachingConfig>(_configuration.GetSection(nameof(ExtremePositionCachingConfig)));
    }

    public static void Configure(IApplicationBuilder app) {
        app.UseHttpLogging();
        // Routing has to be added before UseEndpoints so that controller routes can be matched.
        app.UseRouting();
        app.UseEndpoints(endpoints => { endpoints.MapControllers(); });
    }
}
