/*
 * Registers the search feature with the container: MediatR handlers found in this assembly, the
 * options system, a new ISearchService each time one is resolved, and SearchMessageHandler as a
 * hosted service that the host starts and stops.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.SearchService.Implementation.Services;

namespace Dratavo.DorriRo.LiveSupport.SearchService.Implementation;

public static class DependencyInjectionExtension
{
    public static void AddSearchDependency(this IServiceCollection services, string dbConnectionString)
    {
        services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));

        services.AddOptions();

        services.AddTransient<ISearchService, Services.SearchService>();
        services.AddHostedService<SearchMessageHandler>();
    }
}
