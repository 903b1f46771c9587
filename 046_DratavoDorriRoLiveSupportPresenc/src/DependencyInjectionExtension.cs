/*
 * Registers the presence service's dependencies: it reads configuration through a provider built
 * from the registrations made so far, then adds MediatR handlers scanned from this assembly,
 * messaging, shared presence and subscription services, a database provider bound to the given
 * connection string, and a hosted message handler.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LiveSupport.PresenceService.Host.Common.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Settings;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common;
using PresenceServiceImplementation = Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Services.PresenceService;
using MessagingService = Dratavo.DorriRo.LiveSupport.Share.Services.MessagingService;
namespace Dratavo.DorriRo.LiveSupport.PresenceService.Host.Common;

public static class DependencyInjectionExtension
{
    public static void AddPresenceDependencies(this IServiceCollection services, string dbConnectionString)
    {
        // The provider sees only services registered before this call, so configuration sources
        // must already be in the collection.
        var provider = services.BuildServiceProvider();

        //  Fill appSettings static object 
        _ = provider.GetConfigurations();

        services.AddMediatR(config =>
                    config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));
        services.AddTransient<IMessagingService, MessagingService>();
        services.AddSingleton<IPresenceSubscriptionManager, PresenceSubscriptionManager>();
        services.AddSingleton<IPresenceService, PresenceServiceImplementation>();
        // The factory captures the connection string, so every resolution of this singleton uses
        // the value passed here.
        services.AddSingleton<IPresenceDataProvider>(sp => new PresenceDataProvider(dbConnectionString));
        services.AddHostedService<PresenceMessageHandler>();
    }
}
