/*
 * Registers the presence service's dependencies in one call: configuration is loaded first, then
 * MediatR handlers from this assembly, the presence services and a hosted message handler.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LiveSupport.PresenceService.Host.Common.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Settings;

namespace Dratavo.DorriRo.LiveSupport.PresenceService.Host.Common
{
    public static class DependencyInjectionExtension
    {
        public static void AddPresenceDependencies(this IServiceCollection services, string dbConnectionString)
        {
            // Builds a throwaway provider from only the services registered before this call, so
            // any configuration it reads must already be registered by then.
            AppSettingUtil.GetConfigurations(services.BuildServiceProvider());

            services.AddMediatR(config =>
            {
                // Every notification handler found in this assembly is registered by this scan.
                config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly);
            });

            services.AddTransient<IMessagingService, MessagingService>();
            services.AddSingleton<IPresenceSubscriptionManager, PresenceSubscriptionManager>();
            services.AddSingleton<IPresenceService, Implementation.Services.PresenceService>();
            // The factory captures the connection string, and because this is a singleton, one
            // PresenceDataProvider is created on first resolution and then shared.
            services.AddSingleton<IPresenceDataProvider>(sp => new PresenceDataProvider(dbConnectionString));
            services.AddHostedService<PresenceMessageHandler>();
        }
    }
}
