/*
 * Wires the call service into a dependency injection container through one entry point,
 * AddCallDependency, which reads configuration and registers MediatR, optional MVC, caching, HTTP
 * clients, options and AutoMapper before handing off to private helpers.
 * RegisterCallServiceDependencies binds the TURN-related option sections and registers messaging,
 * the call state services, the mesh message handler and two hosted services. RegisterDataProviders
 * then adds the database providers, each built around the same connection string. Configuration
 * must already be resolvable from the collection when the entry point runs.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LiveSupport.CallService.Host.Common.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Utils.Mapper;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Services;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Helpers;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.DorroRia;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Mapper.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Settings;

namespace Dratavo.DorriRo.LiveSupport.CallService.Host.Common
{
    [ExcludeFromCodeCoverage]
    public static class DependencyInjectionExtension
    {
        /// <summary>
        /// Register all dependencies of the call service
        /// </summary>
        /// <param name="services"></param>
        /// <param name="dbConnectionString"></param>
        /// <param name="enableMVC"></param>
        public static void AddCallDependency(this IServiceCollection services, string dbConnectionString, bool enableMVC = true)
        {
            // A provider is built from the registrations made so far only to read configuration,
            // so IConfiguration has to be registered before this method is called.
            var config = AppSettingUtil.GetConfigurations(services.BuildServiceProvider());

            services.AddMediatR(config =>
            {
                // Handlers are found by scanning the assembly that holds this class, so handlers
                // defined in other assemblies are not picked up here.
                config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly);
            });

            // With enableMVC false, controllers and directory browsing are skipped and only the
            // service-level registrations below are made.
            if (enableMVC)
                services.AddMvc()
                    .AddApplicationPart(typeof(DependencyInjectionExtension).GetTypeInfo().Assembly)
                    .AddControllersAsServices();

            services.AddMemoryCache();

            services.AddHttpClient();

            if (enableMVC)
                services.AddDirectoryBrowser();

            // The section name comes from ProfileExtension for CallProfile, so the profile options
            // bind to whatever section that helper names.
            services.Configure<ProfileConfiguration<CallProfile>>(config.GetSection(ProfileExtension.GetConfigurationName<CallProfile>()));

            // AutoMapper scans the whole assemblies containing these two profile types, not just
            // those two profiles.
            services.AddAutoMapper(typeof(ConnectionMessageProfile).Assembly, typeof(UnifiedMessageProfile).Assembly);

            RegisterCallServiceDependencies(services, config, dbConnectionString);
        }

        private static void RegisterCallServiceDependencies(IServiceCollection services, IConfiguration configs, string dbConnectionString)
        {
            // All four option types below read subsections of the one CoturnConfiguration section.
            var turnConfig = configs.GetSection("CoturnConfiguration");

            services.Configure<MellerexServiceConfiguration>(turnConfig.GetSection("MellerexServiceConfiguration"));
            services.Configure<RandomizationConfiguration>(turnConfig.GetSection("RandomizationConfiguration"));
            services.Configure<CoturnConfigLifeTimeConfiguration>(turnConfig.GetSection("CoturnConfigLifeTimeConfiguration"));
            services.Configure<FetchCoturnInfoRetryConfiguration>(turnConfig.GetSection("FetchCoturnInfoRetryConfiguration"));

            services.AddTransient<IMessagingService, MessagingService>();

            // register call participant service
            services.AddSingleton<ICallParticipantService, CallParticipantService>();

            // register call context service
            services.AddSingleton<ICallContextService, CallContextService>();

            // The same implementation serves both the provider and fetcher interfaces; each
            // AddSingleton registration resolves its own singleton instance.
            services.AddSingleton<ICoturnConfigurationProviderService, CoturnConfigurationService>();
            services.AddSingleton<ICoturnConfigurationFetcherService, CoturnConfigurationService>();

            // MeshCallMessageHandler is transient under three interfaces, so every resolution of
            // any of them creates a new handler.
            services.AddTransient<ICallContextManager, MeshCallMessageHandler>();
            services.AddTransient<ICallParticipantManager, MeshCallMessageHandler>();

            services.AddTransient<ICallMessageHandler, MeshCallMessageHandler>();

            // Hosted services start and stop with the host, after the container is built.
            services.AddHostedService<CallMessagesBackgroundService>();
            services.AddHostedService<ICEConfigurationUpdaterBackgroundService>();

            // Runs after the services above, which may depend on the providers it adds; the
            // container resolves these at resolve time, not at registration, so the order does not
            // matter for them.
            RegisterDataProviders(services, dbConnectionString);

            // register call profile
            services.AddServiceProfile<CallProfile>();

            services.AddTransient<IRoomServiceClient, RoomServiceClient>();

            // A static registration step, run each time AddCallDependency is called.
            UnifiedMessageAssigner.RegisterAssigners();
        }

        /// <summary>
        /// The profile provider and repository are transient, while the three call data providers
        /// are singletons; each provider is constructed through a factory lambda because it takes
        /// the raw connection string rather than injected services.
        /// </summary>
        private static void RegisterDataProviders(IServiceCollection services, string dbConnectionString)
        {
            //register call profile ado provider
            services.AddTransient<ICallProfileDataProvider, CallProfileDataProvider>(_ => new CallProfileDataProvider(dbConnectionString));

            //register call profile repository
            services.AddTransient<IProfileRepository<CallProfile>, CallProfileRepository>();

            //register call ado provider
            services.AddSingleton<ICallDataProvider, CallDataProvider>(_ => new CallDataProvider(dbConnectionString));

            //register call participant ado provider
            services.AddSingleton<ICallParticipantDataProvider, CallParticipantDataProvider>(_ => new CallParticipantDataProvider(dbConnectionString));

            //register call media participant state ado provider
            services.AddSingleton<ICallParticipantMediaStateDataProvider, CallParticipantMediaStateDataProvider>(_ => new CallParticipantMediaStateDataProvider(dbConnectionString));
        }
    }
}
