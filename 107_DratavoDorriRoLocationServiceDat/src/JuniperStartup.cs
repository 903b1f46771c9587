/*
 * Sets up the Juniper host's web pipeline and its services: database access, event validation,
 * controllers from this assembly, Juniper adapters and telemetry, the exit event generator with
 * its hosted service, an authorisation filter, and the settings sections they read.
 */
using System.Diagnostics.CodeAnalysis;
using EasyCaching.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Database.Access;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Generators;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position;

public sealed class JuniperStartup(IConfiguration configuration)
{
    [ExcludeFromCodeCoverage(Justification = "This code is tested in BDD")]
    public static void Configure(IApplicationBuilder app)
        => app.UseHttpLogging().UseRouting().UseEndpoints(endpoints => endpoints.MapControllers());

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddDatabaseAccess();

        services.AddPositionEventValidation();

        // Adding this assembly as an application part lets its controllers be discovered, and
        // AddControllersAsServices has them resolved from the container.
        services.AddControllers().AddApplicationPart(GetType().Assembly).AddControllersAsServices();

        services.AddLocationDataAdapters();
        services.AddJuniperLocationDataAdapters();

        // One shared instance, and the one the authorisation filter below receives as
        // IDataAdapterTelemetry.
        services.AddSingleton<IDataAdapterTelemetry, JuniperTelemetry>();

        services.AddTransient<IExitEventGenerator, JuniperExitEventGenerator>();

        // A factory is used because CredentialType.Juniper is a plain value the container cannot
        // supply. A new filter is built on each resolve.
        services.AddTransient(provider => new JuniperAuthorizationFilter(
            provider.GetRequiredService<IEasyCachingProviderFactory>(),
            provider.GetRequiredService<IDataProviderRepository>(),
            provider.GetRequiredService<ILogger<JuniperAuthorizationFilter>>(),
            provider.GetRequiredService<IDataAdapterTelemetry>(),
            CredentialType.Juniper,
            provider.GetRequiredService<IOptionsMonitor<SigningKeySettings>>()
        ));

        services.AddHostedService<ExitEventService>();

        // Binds the generator settings from the ExitEventGeneratorSettings section.
        services.AddSafeNamedOptionsBinder<ExitEventGeneratorConfig>(
            configuration.GetSection("ExitEventGeneratorSettings"));

        // The filter reads these through IOptionsMonitor, so it sees reloaded values.
        services.Configure<SigningKeySettings>(configuration.GetSection("SigningKeySettings"));
    }
}
