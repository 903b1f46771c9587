/*
 * Registers what the call service host needs in a dependency injection container, through one
 * public entry point. AddCallDependency adds mediator handlers, optional MVC controllers, caching,
 * HTTP clients, option binding and object mapping. It then hands off to ConfigureServices for the
 * Coturn options, call services, background services and room client. ConfigureServices in turn
 * calls AddDataDependency to register the data providers. Every data provider receives the
 * connection string passed to the entry point.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Mellerex.CallService.Host.Common.BackgroundServices;
using Dratavo.Mellerex.CallService.Implementation.DataAccess;
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.CallService.Implementation.Interfaces;
using Dratavo.Mellerex.CallService.Implementation.Services;
using Dratavo.Mellerex.CallService.Implementation.Utils.Mapper;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Client.Interfaces;
using Dratavo.Mellerex.RoomService.Client.Services;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Profiles;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Helpers;
using Dratavo.Mellerex.Share.Services;
using Dratavo.Mellerex.Share.DorroRia;
using Dratavo.Mellerex.Share.Utils.Mapper.Interfaces;
using Dratavo.Mellerex.Share.Utils.Mapper.Profiles;
using Dratavo.Mellerex.Share.Utils.Mapper.Services;
using Dratavo.Mellerex.Share.Utils.Settings;
using System.Reflection;

namespace Dratavo.Mellerex.CallService.Host.Common
{
    public static class DependencyInjectionExtension
    {
        /// <summary>
        /// When enableMVC is false, both the controllers from this assembly and directory browsing
        /// are left out; everything else is registered either way.
        /// </summary>
        public static void AddCallDependency(this IServiceCollection services, string dbConnectionString, bool enableMVC = true)
        {
            // Configuration is read through a provider built from the registrations present at
            // this moment, so nothing added later in this method is visible to it.
            var configuration = AppSettingUtil.GetConfigurations(services.BuildServiceProvider());
            // Handlers are found by scanning this assembly only.
            services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));
            if (enableMVC)
            {
                services.AddMvc()
                .AddApplicationPart(typeof(DependencyInjectionExtension).GetTypeInfo().Assembly)
                .AddControllersAsServices();
            }
            services.AddMemoryCache();
            services.AddHttpClient();
            if (enableMVC)
            {
                services.AddDirectoryBrowser();
            }
            // The section name comes from ProfileExtension for CallProfile, so it follows whatever
            // name that helper produces.
            services.Configure<ProfileConfiguration<CallProfile>>(configuration.GetSection(ProfileExtension.GetConfigurationName<CallProfile>()));
            // Mapping profiles are found by scanning the two assemblies that contain these profile
            // types.
            services.AddAutoMapper(typeof(ConnectionMessageProfile).Assembly, typeof(UnifiedMessageProfile).Assembly);
            ConfigureServices(services, configuration, dbConnectionString);
        }

        private static void ConfigureServices(IServiceCollection services, IConfiguration configuration, string dbConnectionString)
        {
            // The four Coturn option types bind to subsections under this one section; a missing
            // subsection leaves those options at their defaults.
            var coturnconfigurationSection = configuration.GetSection("CoturnConfiguration");
            services.Configure<MellerexServiceConfiguration>(coturnconfigurationSection.GetSection("MellerexServiceConfiguration"));
            services.Configure<RandomizationConfiguration>(coturnconfigurationSection.GetSection("RandomizationConfiguration"));
            services.Configure<CoturnConfigLifeTimeConfiguration>(coturnconfigurationSection.GetSection("CoturnConfigLifeTimeConfiguration"));
            services.Configure<FetchCoturnInfoRetryConfiguration>(coturnconfigurationSection.GetSection("FetchCoturnInfoRetryConfiguration"));
            services.AddTransient<IMessagingService, MessagingService>();
            services.AddSingleton<ICallParticipantService, CallParticipantService>();
            services.AddSingleton<ICallContextService, CallContextService>();
            // These are two separate singleton registrations, so the container creates two
            // CoturnConfigurationService instances that share no instance state.
            services.AddSingleton<ICoturnConfigurationProviderService, CoturnConfigurationService>();
            services.AddSingleton<ICoturnConfigurationFetcherService, CoturnConfigurationService>();
            // Transient: each time any of these three interfaces is resolved, a new
            // MeshCallMessageHandler is created.
            services.AddTransient<ICallContextManager, MeshCallMessageHandler>();
            services.AddTransient<ICallParticipantManager, MeshCallMessageHandler>();
            services.AddTransient<ICallMessageHandler, MeshCallMessageHandler>();
            // Both hosted services start and stop with the host.
            services.AddHostedService<CallMessagesBackgroundService>();
            services.AddHostedService<ICEConfigurationUpdaterBackgroundService>();
            AddDataDependency(services, dbConnectionString);
            Dratavo.Mellerex.Share.Extensions.ServiceCollectionExtensions.AddServiceProfile<CallProfile>(services);
            services.AddTransient<IRoomServiceClient, RoomServiceClient>();
            UnifiedMessageAssigner.RegisterAssigners();
        }

        private static void AddDataDependency(IServiceCollection services, string dbConnectionString)
        {
            // Profile data providers are transient and are built with the captured connection
            // string on each resolve; the call data providers below are singletons, created on
            // first resolve and then reused.
            services.AddTransient<ICallProfileDataProvider>(sp => new CallProfileDataProvider(dbConnectionString));
            services.AddTransient<IProfileRepository<CallProfile>, CallProfileRepository>();
            services.AddSingleton<ICallDataProvider>(_ => new CallDataProvider(dbConnectionString));
            services.AddSingleton<ICallParticipantDataProvider>(_ => new CallParticipantDataProvider(dbConnectionString));
            services.AddSingleton<ICallParticipantMediaStateDataProvider>(_ => new CallParticipantMediaStateDataProvider(dbConnectionString));
        }
    }
}
