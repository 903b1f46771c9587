/*
 * Registers the room service's dependencies in a service collection: options, MediatR handlers
 * from this assembly, data access, the room services, three hosted background services and, when
 * enabled, MVC with Swagger. The data layer shares one query executor of each kind across
 * transient providers, and all of them are built from one connection string. A separate method
 * registers the rooms controller with a Unity container for hosts that do not use the MVC path.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Common.Configurations;
using Dratavo.Mellerex.RoomService.Common.Services;
using Dratavo.Mellerex.RoomService.Host.Common.BackgroundServices;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.RoomService.Implementation.Services;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Profiles;
using Dratavo.Mellerex.Share.Services;
using Dratavo.Mellerex.Share.Utils.Settings;
using Unity;

namespace Dratavo.Mellerex.RoomService.Host.Common;

/// <summary>
/// Class DependencyInjectionExtension.
/// </summary>
public static class DependencyInjectionExtension
{
    /// <summary>
    /// Registers the room dependency.
    /// </summary>
    /// <param name="services">The services.</param>
    /// <param name="dbConnectionString">The database connection string.</param>
    /// <param name="enableMVC">if set to <c>true</c> [enable MVC].</param>
    public static void AddRoomDependency(this IServiceCollection services, string dbConnectionString,
        bool enableMVC = true)
    {
        // Configuration is read through a provider built from the registrations made so far, and
        // that provider is separate from the application's final provider.
        var configuration = AppSettingUtil.GetConfigurations(services.BuildServiceProvider());

        // Scanning this assembly is what registers RoomHandler and RoomEventListener with MediatR.
        services.AddMediatR(config => { config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly); });

        services.Configure<RoomConfiguration>(configuration.GetSection("RoomConfiguration"));
        services.Configure<ProfileConfiguration<RoomProfile>>(configuration.GetSection(ProfileExtension.GetConfigurationName<RoomProfile>()));
        
        if (enableMVC)
        {
            // Adding this assembly as an application part lets MVC find RoomsController, and
            // controllers are then resolved from the container.
            services.AddMvc().AddApplicationPart(typeof(DependencyInjectionExtension).GetTypeInfo().Assembly)
                .AddControllersAsServices();
        }

        RegisterDataAccess(services, dbConnectionString);
        services.AddServiceProfile<RoomProfile>();

        if (enableMVC)
            services.AddControllers();

        // One room service instance is shared by the hosted services, the MediatR handlers and the
        // controller, so any state it keeps is seen by all of them.
        services.AddSingleton<IRoomService, Implementation.Services.RoomService>();
        services.AddSingleton<IRoomSettingsService, RoomSettingsService>();
        services.AddTransient<IMessagingService, MessagingService>();

        if (enableMVC)
           services.AddSwaggerGen();

        // background services
        services.AddHostedService<RoomTimeoutBackgroundService>();
        // Hosted services start with the host; RoomActivityService is the five-second activity
        // loop.
        services.AddHostedService<RoomMessagesBackgroundService>();
        services.AddHostedService<RoomActivityService>();
    }

    /// <summary>
    ///     Register dependency for data access
    /// </summary>
    /// <param name="serviceCollection">Service collection</param>
    /// <param name="dbConnectionString">Data base connection string string.</param>
    private static void RegisterDataAccess(IServiceCollection serviceCollection, string dbConnectionString)
    {
        serviceCollection.AddTransient<IProfileRepository<RoomProfile>, RoomProfileRepository>();
        
        serviceCollection.AddTransient<IRoomProfileDataProvider>(sp => new RoomProfileDataProvider(dbConnectionString));
        
        // One executor per process, given the connection string and concurrency options. Configure
        // above has registered IOptions, so this resolves even if ConcurrencyConfiguration is
        // never configured, giving default values.
        serviceCollection.AddSingleton(sp => new GetRoomByRoomIdsExecutor(dbConnectionString, sp.GetService<Microsoft.Extensions.Options.IOptions<ConcurrencyConfiguration>>()));
        // Each provider is new on every resolution but reuses the single executor registered
        // above; the participant pair below follows the same pattern.
        serviceCollection.AddTransient<IRoomDataProvider>(sp => new RoomDataProvider(dbConnectionString, sp.GetService<GetRoomByRoomIdsExecutor>()));
        
        serviceCollection.AddSingleton(sp => new GetRoomParticipantsByRoomIdsExecutor(dbConnectionString, sp.GetService<Microsoft.Extensions.Options.IOptions<ConcurrencyConfiguration>>()));
        serviceCollection.AddTransient<IRoomParticipantDataProvider>(sp => new RoomParticipantDataProvider(dbConnectionString, sp.GetService<GetRoomParticipantsByRoomIdsExecutor>()));
    }

    /// <summary>
    /// Registers the room controllers.
    /// Used for .net framework (instead of mvc extension)
    /// </summary>
    /// <param name="container">The container.</param>
    public static void RegisterRoomControllers(this IUnityContainer container)
    {
        container.RegisterType<Controllers.RoomsController>();
    }

}
