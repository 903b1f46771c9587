/*
 * Registers the presence host's services in one extension call, taking the database connection
 * string from the caller. It also initialises a static settings utility and sets up MediatR
 * scanning of this assembly, which includes the event listener handlers.
 */
using Microsoft.Extensions.DependencyInjection;

using Dratavo.Mellerex.PresenceService.Host.Common.BackgroundServices;
using Dratavo.Mellerex.PresenceService.Implementation.DataAccess;
using Dratavo.Mellerex.PresenceService.Implementation.Interfaces;
using Dratavo.Mellerex.PresenceService.Implementation.Services;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Services;
using Dratavo.Mellerex.Share.Utils.Settings;

namespace Dratavo.Mellerex.PresenceService.Host.Common;

public static class DependencyInjectionExtension
{
    public static void AddPresenceDependencies(this IServiceCollection services, string dbConnectionString)
    {
        // Initialize static instance of utility class
        AppSettingUtil.GetConfigurations(services.BuildServiceProvider());

        // Register MediatR from the entire host assembly
        services.AddMediatR(config => { config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly); });

        // Register the services and the background service
        services.AddTransient<IMessagingService, MessagingService>();
        // Singletons share a single instance across the whole application lifetime.
        services.AddSingleton<IPresenceSubscriptionManager, PresenceSubscriptionManager>();
        services.AddSingleton<IPresenceService, Implementation.Services.PresenceService>();
        // The factory lambda captures the connection string and creates the provider on first
        // resolve.
        services.AddSingleton<IPresenceDataProvider>(sp => new PresenceDataProvider(dbConnectionString));
        services.AddHostedService<PresenceMessageHandler>();
    }
}
