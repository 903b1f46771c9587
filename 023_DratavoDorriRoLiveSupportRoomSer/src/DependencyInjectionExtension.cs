/*
 * Registers the room service's configuration, MediatR handlers, optional MVC and Swagger pieces,
 * database providers and hosted background services on a service collection. A separate Unity hook
 * registers the controller. Setting enableMVC to false leaves out the controllers, MVC parts and
 * Swagger while keeping the rest. Data providers are built from the given connection string and
 * share singleton query executors.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Services;
using Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.RoomService.Host.Common.Controllers;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Settings;
using System.Reflection;
using Unity;
using Unity.Lifetime;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Host.Common
{
    public static class DependencyInjectionExtension
    {
        public static void AddRoomDependency(this IServiceCollection services, string dbConnectionString, bool enableMVC = true)
        {
            // Builds a temporary provider from the registrations made so far only to read
            // configuration, so nothing registered later is visible to it.
            var configurations = AppSettingUtil.GetConfigurations(services.BuildServiceProvider());
            
            // Scans this assembly and picks up the notification and request handlers it contains.
            services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));
            
            services.Configure<RoomConfiguration>(configurations.GetSection(nameof(RoomConfiguration)));
            // The section name comes from ProfileExtension for RoomProfile rather than from the
            // type name.
            services.Configure<ProfileConfiguration<RoomProfile>>(configurations.GetSection(ProfileExtension.GetConfigurationName<RoomProfile>()));

            if (enableMVC)
            {
                services.AddMvc().AddApplicationPart(typeof(DependencyInjectionExtension).GetTypeInfo().Assembly).AddControllersAsServices();
            }

            DbConfigurations(services, dbConnectionString);
            
            services.AddServiceProfile<RoomProfile>();
            if (enableMVC)
            {
                services.AddControllers();
            }
            // The room service is a singleton, so the hosted services, the event listener and the
            // request handlers all share one instance.
            services.AddSingleton<IRoomService, Implementation.Services.RoomService>();
            services.AddSingleton<IRoomSettingsService, RoomSettingsService>();
            services.AddTransient<IMessagingService, MessagingService>();
            if (enableMVC)
            {
                services.AddSwaggerGen();
            }
            
            // Three hosted services start with the host; RoomActivityService is the periodic
            // activity loop.
            services.AddHostedService<RoomTimeoutBackgroundService>();
            services.AddHostedService<RoomMessagesBackgroundService>();
            services.AddHostedService<RoomActivityService>();
        }
        
        private static void DbConfigurations(IServiceCollection serviceCollection, string dbConnStr)
        {
            serviceCollection.AddTransient<IProfileRepository<RoomProfile>, Implementation.DataAccess.RoomProfileRepository>();
            
            // The factory lambdas capture the connection string. Transient providers are rebuilt
            // on each resolution, while the executors they receive stay singletons shared across
            // them.
            serviceCollection.AddTransient<IRoomProfileDataProvider>(sp => new RoomProfileDataProvider(dbConnStr));
            serviceCollection.AddSingleton(sp => new GetRoomByRoomIdsExecutor(dbConnStr, sp.GetService<IOptions<ConcurrencyConfiguration>>()));
            serviceCollection.AddTransient<IRoomDataProvider>(sp => new RoomDataProvider(dbConnStr, sp.GetService<GetRoomByRoomIdsExecutor>()));
            serviceCollection.AddSingleton(sp => new GetRoomParticipantsByRoomIdsExecutor(dbConnStr, sp.GetService<IOptions<ConcurrencyConfiguration>>()));
            serviceCollection.AddTransient<IRoomParticipantDataProvider>(sp => new RoomParticipantDataProvider(dbConnStr, sp.GetService<GetRoomParticipantsByRoomIdsExecutor>()));
        }

        public static void RegisterRoomControllers(this IUnityContainer container)
        {
            // Registers the controller on a Unity container, since the MVC registration above
            // targets only IServiceCollection.
            container.RegisterType<RoomsController>();
        }
    }

}
