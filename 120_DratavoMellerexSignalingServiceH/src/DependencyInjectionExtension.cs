/*
 * Wires the signaling service into the host. AddSignalingDependency reads configuration sections
 * into options and registers MediatR handlers, socket, message, routing and inter-server services,
 * plus hosted background services. ConfigureSignaling later runs against the built application: it
 * enables WebSockets, maps the signaling channel endpoint to the socket message handler and
 * resolves the signaling message handler eagerly. Registration must therefore finish before
 * ConfigureSignaling is called.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.Integration.Common;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Implementation;
using Dratavo.Mellerex.SignalingService.Implementation.BackgroundServices;
using Dratavo.Mellerex.SignalingService.Implementation.Handlers;
using Dratavo.Mellerex.SignalingService.Implementation.Route;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Utils.Json;
using Dratavo.Mellerex.Share.Utils.Settings;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using Dratavo.Mellerex.Share.Wrappers.Interfaces;
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.SignalingService.Host.Common;

[ExcludeFromCodeCoverage]
public static class DependencyInjectionExtension
{
    private const string SignaligApiSocketEndpoint = "/signaling/api/v1/signaling/channel";

    public static void AddSignalingDependency(this IServiceCollection services, string dbConnectionString, bool enableMVC = true)
    {
        // Building a provider here creates a second container that sees only the services
        // registered before this point; it is used just to read configuration and is not stored.
        var configuration = AppSettingUtil.GetConfigurations(services.BuildServiceProvider());

        UnifiedMessageContentRegistrar.RegisterUnifiedMessages();

        // Configuration
        services.Configure<ConnectionConfiguration>(configuration.GetSection("ConnectionConfiguration"));
        services.Configure<RequestTimeoutConfiguration>(configuration.GetSection("RequestTimeoutConfiguration"));
        services.Configure<AttachmentsConfiguration>(configuration.GetSection("AttachmentsConfiguration"));

        // Share Specific Services
        services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));

        // Module Specific Services
        services.AddWebSocketManager();
        services.AddTransient<ISignalingConnection, SignalingConnection>();
        // Each call of the factory resolves a fresh transient ISignalingConnection and attaches
        // the given socket wrapper, so every socket gets its own connection object rather than a
        // shared one.
        services.AddSingleton<Func<ISocketServerWrapper, ISignalingConnection>>(sp =>
        {
            return wrapper =>
                    {
                        var connection = sp.GetRequiredService<ISignalingConnection>();

                        connection.SocketWrapper = wrapper;

                        return connection;
                    };
        });

        // Repositories or Handlers
        services.AddSingleton<IConnectionRepository, ConnectionRepository>();
        services.AddSingleton<SignalingMessageHandler>();
        services.AddSingleton<IInternalMessagesService, InternalMessagesService>();
        services.AddSingleton<IUnifiedMessageProcessor, UnifiedMessageProcessor>();
        services.AddSingleton<IUnifiedMessageSerializer, UnifiedMessageSerializer>();
        services.AddSingleton<ITaskQueueOrderer, TaskQueueOrderer>();

        AddRouteManagementServices(services, dbConnectionString);

        services.AddSingleton<IRouteMapService, RouteMapService>();
        services.AddSingleton<IFileTransferService, FileTransferService>();
        // ConnectionChecker and, further down, SignalingRouteMapDataCleaner run as hosted services
        // that start and stop with the host.
        services.AddHostedService<ConnectionChecker>();
        services.AddSingleton<IMellerexServerIdProvider, DefaultMellerexServerIdProvider>();

        // Inter Mellerex Communication
        services.AddSingleton<IInterMellerexServerManager, InterMellerexServerManager>();
        services.AddSingleton<IInterMellerexMessageClient, InterMellerexMessageClient>();
        services.AddSingleton<IInterMellerexMessageHandler, InterMellerexMessageHandler>();
        services.AddSingleton<IMessageRouter, MessageRouter>();
        services.AddSingleton<ITaskCompletionRepository, TaskCompletionRepository>();
        services.AddHostedService<SignalingRouteMapDataCleaner>();
    }

    private static void AddRouteManagementServices(IServiceCollection services, string dbConnectionString)
    {
        // Factory lambdas are needed because both types take the connection string, which the
        // container cannot supply; the data provider reuses the singleton executor registered just
        // above.
        services.AddSingleton(sp => new GetRouteByParticipantIdExecutor(dbConnectionString, sp.GetService<IOptions<ConcurrencyConfiguration>>()));
        services.AddSingleton<IRouteDataProvider>(sp => new RouteDataProvider(dbConnectionString, sp.GetService<GetRouteByParticipantIdExecutor>()));
    }

    public static void ConfigureSignaling(this IApplicationBuilder app, IServiceProvider serviceProvider)
    {
        // Signaling Socket WebService
        var webSocketOptions = new WebSocketOptions
        {
            KeepAliveInterval = TimeSpan.Zero
        };

        webSocketOptions.AllowedOrigins.Add("*");

        // UseWebSockets must come before the endpoint mapping so upgrade requests reach the
        // handler; the zero KeepAliveInterval set above turns off server-sent ping frames.
        app.UseWebSockets(webSocketOptions);

        var socketMessageHandler = serviceProvider.GetService<ISocketMessageHandler>();

        app.MapWebSocketManager(SignaligApiSocketEndpoint, socketMessageHandler);
        ConfigureSignalingHandlers(serviceProvider);
    }

    /// <summary>
    /// Resolving the singleton forces it to be built at startup rather than on first use; the
    /// returned instance is discarded because the container keeps it alive.
    /// </summary>
    public static void ConfigureSignalingHandlers(this IServiceProvider serviceProvider)
    {
        // Getting the signaling handler registered to message events
        serviceProvider.GetService<SignalingMessageHandler>();
    }
}
