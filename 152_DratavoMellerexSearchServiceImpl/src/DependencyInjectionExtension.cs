/*
 * Registers the search dependencies: MediatR handlers found in this assembly, options support, a
 * transient ISearchService bound to SearchService, and SearchMessageHandler as a hosted background
 * service.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Mellerex.SearchService.Implementation.Services;
using Dratavo.Mellerex.SearchService.Interfaces;
using Dratavo.Mellerex.Share.Services;
using Dratavo.Mellerex.Share.Services.Implementation;

namespace Dratavo.Mellerex.SearchService.Implementation;

public static class DependencyInjectionExtension
{
    public static void AddSearchDependency(this IServiceCollection services,
        string? dbConnectionString)
    {
        services.AddMediatR(config =>
            config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));
        services.AddOptions();
        // Transient, but SearchMessageHandler receives a single instance through its constructor
        // and keeps it.
        services.AddTransient<ISearchService, Services.SearchService>();
        services.AddHostedService<SearchMessageHandler>();
    }
}
