/*
 * Registers the signaling service's configuration options, messaging, connection, routing, file
 * transfer and database services, and wires the WebSocket endpoint into the request pipeline.
 * AddSignalingDependency runs while services are being registered. ConfigureSignaling runs
 * afterwards with a built provider: it maps the endpoint and resolves the signaling message
 * handler so that its singleton is created at startup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebSockets;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Settings;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Host.Common.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.BackgroundServices;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.FileTransfer;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Route;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Host.Common
{
    [ExcludeFromCodeCoverage]
    public static class DependencyInjectionExtension
    {
        /// <summary>
        /// This is the path where ConfigureSignaling maps the WebSocket manager. Clients must
        /// connect to exactly this path to reach signaling.
        /// </summary>
        private const string SignalingEndpoint = "/signaling/api/v1/signaling/channel";

        public static void AddSignalingDependency(this IServiceCollection services, string dbConnectionString, bool enableMVC = true)
        {
            // A temporary provider is built from the registrations made so far, only to read
            // configuration. Singletons it creates are separate from those of the application's
            // final provider.
            var serviceProvider = services.BuildServiceProvider();

            var settings = AppSettingUtil.GetConfigurations(serviceProvider);

            UnifiedMessageContentRegistrar.RegisterUnifiedMessages();

            // Each options type binds to the configuration section with the same name as the type.
            // For example, ConnectionConfiguration reads the "ConnectionConfiguration" section.
            services.Configure<ConnectionConfiguration>(settings.GetSection(nameof(ConnectionConfiguration)));
            services.Configure<RequestTimeoutConfiguration>(settings.GetSection(nameof(RequestTimeoutConfiguration)));
            services.Configure<FileTransferSettings>(settings.GetSection(nameof(FileTransferSettings)));

            // Other dependency injection   
            services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly));
            services.AddWebSocketManager();
            services.AddTransient<ISignalingConnection, SignalingConnection>();
            // The factory is a singleton, but each call resolves a new transient
            // ISignalingConnection and attaches the given socket wrapper to it, so every socket
            // gets its own connection object.
            services.AddSingleton<Func<ISocketServerWrapper, ISignalingConnection>>(sp => wrapper =>
            {
                var sc = sp.GetRequiredService<ISignalingConnection>();
                sc.SocketWrapper = wrapper;
                return sc;
            });
            services.AddSingleton<IConnectionRepository, ConnectionRepository>();
            // The handler is registered by its concrete type so that ConfigureSignalingHandlers
            // can resolve it by class.
            services.AddSingleton<SignalingMessageHandler>();
            services.AddSingleton<IInternalMessagesService, InternalMessagesService>();
            services.AddSingleton<IUnifiedMessageProcessor, UnifiedMessageProcessor>();
            services.AddSingleton<IUnifiedMessageSerializer, UnifiedMessageSerializer>();
            services.AddSingleton<ITaskQueueOrderer, TaskQueueOrderer>();
            RegisterDbProviders(services, dbConnectionString);
            services.AddSingleton<IRouteMapService, RouteMapService>();
            services.AddSingleton<IFileTransferService, FileTransferService>();
            services.AddHostedService<FileTransferSessionsMaintenance>();

            services.AddHostedService<ConnectionChecker>();
            services.AddSingleton<IMellerexServerIdProvider, DefaultMellerexServerIdProvider>();
            services.AddSingleton<IInterMellerexServerManager, InterMellerexServerManager>();
            services.AddSingleton<IInterMellerexMessageClient, InterMellerexMessageClient>();
            services.AddSingleton<IInterMellerexMessageHandler, InterMellerexMessageHandler>();
            services.AddSingleton<IMessageRouter, MessageRouter>();
            services.AddSingleton<ITaskCompletionRepository, TaskCompletionRepository>();

            // Route cleaner
            services.AddHostedService<SignalingRouteMapDataCleaner>();
        }

        private static void RegisterDbProviders(IServiceCollection services, string dbConnectionString)
        {
            // Each factory captures the connection string and runs once, on first resolution,
            // because the registration is a singleton.
            services.AddSingleton(sp => new GetRouteByParticipantIdExecutor(dbConnectionString, sp.GetService<IOptions<ConcurrencyConfiguration>>()));
            // The route provider reuses the singleton executor registered on the line above. The
            // null-forgiving operator only silences the compiler.
            services.AddSingleton<IRouteDataProvider>(sp => new RouteDataProvider(dbConnectionString, sp.GetService<GetRouteByParticipantIdExecutor>()!));
            services.AddSingleton<IFileTransferDataProvider>(sp => new FileTransferDataProvider(dbConnectionString));
        }

        public static void ConfigureSignaling(this IApplicationBuilder app, IServiceProvider serviceProvider)
        {
            var webSocketOptions = new WebSocketOptions
            {
                KeepAliveInterval = TimeSpan.Zero
            };

            // The "*" entry accepts a WebSocket request with any Origin header.
            webSocketOptions.AllowedOrigins.Add("*");
            app.UseWebSockets(webSocketOptions);

            // GetService returns null when nothing is registered for this interface, and the
            // null-forgiving operator passes that value on unchanged.
            var signalingMessageHandler = serviceProvider.GetService<ISocketMessageHandler>();
            app.MapWebSocketManager(SignalingEndpoint, signalingMessageHandler!);
            ConfigureSignalingHandlers(serviceProvider);
        }

        public static void ConfigureSignalingHandlers(this IServiceProvider serviceProvider)
        {
            // The resolved instance is discarded; the call only forces the SignalingMessageHandler
            // singleton to be constructed before connections arrive.
            serviceProvider.GetService<SignalingMessageHandler>();
        }
    }
}
