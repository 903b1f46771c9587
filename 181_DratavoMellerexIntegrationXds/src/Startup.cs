/*
 * Sets up the XDS chat integration host. It registers chat services in the ASP.NET Core collection
 * and types in the Unity container, adds middleware after authentication, and subscribes to
 * license messages. ConfigureServicesWithUnity stores the Unity parent container, and
 * ConfigurePostAuthenticationMiddleware later uses that field to register factories that pull
 * selected services from the ASP.NET Core provider, so the field must be set first. Both license
 * notifications are passed to the chat integration service, and each handler reports success or
 * error back to the messenger.
 */
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Configuration.Database.Models.Settings;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.Mellerex.AccessControl.Configurations;
using Dratavo.Mellerex.AccessControl.Implementation;
using Dratavo.Mellerex.Share;
using Dratavo.Mellerex.Share.Settings;
using Dratavo.Mellerex.Integration.Common;
using Dratavo.Mellerex.Integration.Xds.Controllers;
using Dratavo.Mellerex.Integration.Xds.Interfaces;
using Dratavo.Mellerex.Integration.Xds.Middlewares;
using Dratavo.Mellerex.Integration.Xds.Providers;
using Dratavo.Mellerex.Integration.Xds.Services;
using Dratavo.Mellerex.Mellerex.Host.Common;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.Chat.InterServerMessaging;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Dratavo.Mellerex.ParticipantService.Interfaces;

namespace Dratavo.Mellerex.Integration.Xds;

public class Startup : ServiceStartup
{
    public override string ConfigSectionName => "chat";

    public override bool UseDependencyResolver => true;

    private static readonly ILog Logger = LogManager.GetLogger(typeof(Startup));

    //It is to hold the parent container and . Which is required to register api service. Accessing parent contrainer will enable to check and configure that feature
    private IUnityContainer _unityParentContainer;

    public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
    {
        // The bridged registrations in ConfigurePostAuthenticationMiddleware go into this parent,
        // not into the container passed here.
        _unityParentContainer = unityContainer.Parent;

        var configurationManager = unityContainer.Resolve<IConfigurationManager>();
        // One connection string feeds both the maintenance data provider in AddChatServices and
        // AddChatDependencies.
        string connectionString = configurationManager.GetConnectionString("ChatDatabaseConnection");

        // MediatR scans this assembly for its handlers.
        services.AddMediatR(config => { config.RegisterServicesFromAssembly(typeof(Startup).Assembly); });

        // Each time the delegate is invoked, it builds a new ChatConfiguration from
        // ChatIntegrationConfig. It copies only the ad hoc and support request flags, and the work
        // is synchronous, so it is returned as a completed task.
        services.AddChatAccessControlService<XdsChatAccessControlService>(() =>
        {
            var chatConfig = ChatIntegrationConfig.GetConfiguration(true);
            var configuration = new Dratavo.Mellerex.AccessControl.Configurations.ChatConfiguration
            {
                IsAdhocEnabled = chatConfig.IsAdhocEnabled,
                IsSupportRequestEnabled = chatConfig.IsSupportRequestEnabled,
            };
            return Task.FromResult(configuration);
        });

        AddChatServices(services, connectionString);

        // Register provider delegate to get XDS Host Provider details
        services.AddSingleton(_ => unityContainer.Resolve<IReadOnlyHostProvider>());

        // Register provider delegate to validate XDS DB connections.
        services.AddSingleton(_ => unityContainer.Resolve<IConnectionValidator>());

        services.AddChatDependencies(connectionString);

        // Scoped, so each request scope gets its own search service.
        services.AddScoped<IExternalParticipantSearchService, XdsParticipantSearchService>();

        // The base registrations run only after the chat-specific ones above.
        base.ConfigureServicesWithUnity(services, unityContainer);
    }

    protected override void RegisterTypes(IUnityContainer container)
    {
        // This named factory yields the current identity's public id, or null when that claim is
        // absent. The configuration provider registration below depends on it by name.
        container.RegisterFactory<Guid?>("UserInfoPublicId", identity =>
        {
            var claimsIdentity = identity.Resolve<ClaimsIdentity>();
            return claimsIdentity.HasUserInfoPublicId() ? claimsIdentity.GetUserInfoPublicId() : (Guid?)null;
        });

        // A new provider is created for each resolve. It receives the resolved settings data
        // provider, a null encryption key, the int? registered under the settings group name, and
        // the optional user id.
        container.RegisterType<IConfigurationProvider, DefaultConfigurationProvider>(new PerResolveLifetimeManager(),
            new InjectionConstructor(
                new ResolvedParameter<ISettingsDataProvider>(),
                new InjectionParameter<IEncryptionKey>(null),
                new ResolvedParameter<int?>(SettingsGroups.Groups.ToString()),
                new ResolvedParameter<Guid?>("UserInfoPublicId")));

        // Null-conditional access makes this yield null when there is no accessor or no current
        // HttpContext, for example outside a request.
        container.RegisterFactory<IPrincipal>(c =>
            c.Resolve<IHttpContextAccessor>()?.HttpContext?.User);

        // Register controllers here
        container.RegisterMellerexControllers();

        container.RegisterType<ChatIntegrationController>();
        container.RegisterType<ChatConfigurationController>();
        base.RegisterTypes(container);
    }

    protected override void ConfigurePostAuthenticationMiddleware(IApplicationBuilder appBuilder)
    {
        // Calling the base first puts its middleware ahead of the Mellerex and chat-start
        // middleware.
        base.ConfigurePostAuthenticationMiddleware(appBuilder);

        appBuilder.MellerexConfigurePostAuthenticationMiddleware();
        appBuilder.UseMiddleware<StartChatMiddleware>();

        //Begin: Register services from dependency injection (MS container) to Unity container.
        var serviceProvider = appBuilder.ApplicationServices.CreateScope().ServiceProvider;
        // Each factory calls GetService only when Unity resolves T. GetService returns null when
        // the provider has no registration. Scoped services come from the single scope created
        // above at startup, not from a per-request scope.
        RegisterService<IMellerexServerIdProvider>(serviceProvider, _unityParentContainer);
        RegisterService<IInterMellerexServerManager>(serviceProvider, _unityParentContainer);
        RegisterService<IInterMellerexMessageHandler>(serviceProvider, _unityParentContainer);
        RegisterService<IChatIntegrationService>(serviceProvider, _unityParentContainer);
        RegisterService<IParticipantAnonymizationService>(serviceProvider, _unityParentContainer);
        RegisterService<IParticipantService>(serviceProvider, _unityParentContainer);
        RegisterService<IChatConfigurationService>(serviceProvider, _unityParentContainer);
        // Unity consumers get the Lazy wrapper, so the configuration handler is created only on
        // first Value access.
        RegisterService<Lazy<IChatConfigurationHandler>>(serviceProvider, _unityParentContainer);
        //End.
    }

    protected override void ConfigureMessaging()
    {
        IMessenger messenger = Container.Resolve<IMessenger>();

        //Subscribe to MC license update notification.
        messenger.Subscribe<LicenseUpdateNotification>("Account.License.Activated", notification =>
        {
            // Any exception from resolving or configuring becomes ResponseStatus.Error, and the
            // exception itself is not logged.
            try
            {
                var chatIntegrationService = Container.Resolve<IChatIntegrationService>();
                chatIntegrationService.ConfigureMcLicense(notification.TypedContent);

                return ResponseStatus.Succeeded;
            }
            catch
            {
                return ResponseStatus.Error;
            }
        });

        // The update notification is handled exactly like activation.
        messenger.Subscribe<LicenseUpdateNotification>("Account.License.Updated", notification =>
        {
            try
            {
                var chatIntegrationService = Container.Resolve<IChatIntegrationService>();
                chatIntegrationService.ConfigureMcLicense(notification.TypedContent);

                return ResponseStatus.Succeeded;
            }
            catch
            {
                return ResponseStatus.Error;
            }
        });

        // This is logged only after both subscriptions are in place.
        Logger.Info("Mellerex Startup: Registered message notification handlers");
    }

    /// <summary>
    /// Register XDS integration services
    /// </summary>
    private static void AddChatServices(IServiceCollection services, string connectionString)
    {
        // Singletons: one integration service and one configuration handler for the application's
        // lifetime.
        services.AddSingleton<IChatIntegrationService, ChatIntegrationService>();
        services.AddSingleton<IChatConfigurationHandler, ChatConfigurationHandler>();

        // The Lazy resolves ISupportRequestService only on first Value access, from the provider
        // that built it. Because it is transient, each consumer gets its own Lazy.
        services.AddTransient<Lazy<ISupportRequestService>>(provider => new Lazy<ISupportRequestService>(() => provider.GetService<ISupportRequestService>()));
        // As a singleton Lazy, its Value is computed once and then cached, so every consumer
        // shares the same handler instance.
        services.AddSingleton<Lazy<IChatConfigurationHandler>>(provider => new Lazy<IChatConfigurationHandler>(() => provider.GetService<IChatConfigurationHandler>()));

        services.AddSingleton<ISignalingServerInfoProvider, SignalingServerIdProvider>();
        // Each instance captures the connection string read in ConfigureServicesWithUnity.
        services.AddTransient<IMaintenanceDataProvider>(_ => new MaintenanceDataProvider(connectionString));
        services.AddTransient<IMaintenanceService, MaintenanceService>();

        services.AddTransient<IEventDispatcher, EventDispatcher>();
        services.AddTransient<IParticipantPreferenceService, XdsParticipantPreferenceService>();

        // The host starts this background service with the application and stops it on shutdown.
        services.AddHostedService<MaintenanceBackgroundService>();
    }

    /// <summary>
    /// Registers unity container dependency from asp net container (services provider)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="serviceProvider"></param>
    /// <param name="unityContainer"></param>
    private static void RegisterService<T>(IServiceProvider serviceProvider, IUnityContainer unityContainer)
    {
        // https://learn.microsoft.com/en-us/aspnet/core/fundamentals/dependency-injection?view=aspnetcore-8.0#resolve-a-service-at-app-start-up
        unityContainer.RegisterFactory<T>(_ => serviceProvider.GetService<T>());
    }
}
