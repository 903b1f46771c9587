/*
 * Registers the chat service's dependencies with the .NET service container and warms one of them
 * up once the container is built. AddChatDependency first reads configuration through a provider
 * built from what is registered so far, then adds MediatR handlers from this assembly, binds two
 * option sections, registers the chat services as singletons or transients, and hands the
 * connection string to the data providers. ConfigureChatHandlers runs against the finished
 * provider, so it must be called after the container is built.
 */
using System;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Configuration;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Host.Common.Services;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Encryption;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Services;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Settings;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Host.Common;

public static class DependencyInjectionExtension
{
    public static void AddChatDependency(this IServiceCollection services, string dbConnectionString, bool enableMVC = true)
    {
        // The provider built here holds only the registrations made before this line, so anything
        // added below cannot feed configuration lookup.
        var configurations = AppSettingUtil.GetConfigurations(services.BuildServiceProvider());

        // Register MediatR handlers from this assembly
        services.AddMediatR(config =>
        {
            config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly);
        });

        // The section name comes from ProfileExtension for ChatProfile rather than from a fixed
        // string, unlike the ChatConfiguration binding below.
        services.Configure<ProfileConfiguration<ChatProfile>>(configurations.GetSection(ProfileExtension.GetConfigurationName<ChatProfile>()));
        services.Configure<ChatConfiguration>(configurations.GetSection(nameof(ChatConfiguration)));

        // Singletons here are shared by every caller for the container's lifetime, while the
        // transients are created anew on each resolve.
        services.AddSingleton<IChatRoomService, ChatRoomService>();
        services.AddSingleton<IMessageService, MessageService>();
        services.AddTransient<IMessageAckService, MessageAckService>();
        services.AddSingleton<IRoomManagerService, RoomManagerService>();
        services.AddSingleton<IRoomServiceClient, RoomServiceClient>();
        services.AddTransient<IMessageValidatorService, MessageValidatorService>();
        services.AddTransient<IMessagingService, MessagingService>();
        // Registered under its concrete type, not an interface, which is the type
        // ConfigureChatHandlers resolves.
        services.AddSingleton<ChatMessageHandler>();
        services.AddTransient<IChatArchiveService, ChatArchiveService>();

        (services, dbConnectionString).AddDataProviders();
        services.AddServiceProfile<ChatProfile>();
        services.AddSingleton<IChatEncryptor, ChatEncryptor>();
    }

    /// <summary>
    /// Takes the collection and connection string as one tuple, so the caller can write (services,
    /// dbConnectionString).AddDataProviders().
    /// </summary>
    private static void AddDataProviders(this (IServiceCollection services, string dbConnectionString) tuple)
    {
        (IServiceCollection services, string dbConnectionString) = tuple;

        // Factory lambdas are used because these constructors take the raw connection string,
        // which the container cannot supply by itself.
        services.AddTransient<IChatProfileDataProvider>(sp => new ChatProfileDataProvider(dbConnectionString));
        services.AddTransient<IProfileRepository<ChatProfile>, ChatProfileRepository>();
        services.AddTransient<IChatMessageDataProvider>(sp => new ChatMessageDataProvider(dbConnectionString));
        services.AddTransient<IChatAttachmentDataProvider>(sp => new ChatAttachmentDataProvider(dbConnectionString));
        // As a singleton, the executor keeps the single status provider instance resolved here for
        // its whole life, even though that provider is registered as transient.
        services.AddSingleton<IMessageAckBatchingExecutor>(sp => new MessageAckBatchingExecutor(sp.GetService<IChatMessageStatusDataProvider>(), dbConnectionString, sp.GetService<Microsoft.Extensions.Options.IOptions<ConcurrencyConfiguration>>()));
        services.AddTransient<IChatMessageStatusDataProvider>(sp => new ChatMessageStatusDataProvider(dbConnectionString));
        services.AddTransient<IChatArchiveDataProvider>(sp => new ChatArchiveDataProvider(dbConnectionString));
        // Unlike the providers above, this one is built by the container from its own constructor
        // parameters.
        services.AddSingleton<IChatServiceDataProvider, SqlChatDataProvider>();
    }

    /// <summary>
    /// Resolving the handler here constructs the singleton at startup instead of on its first use.
    /// </summary>
    public static void ConfigureChatHandlers(this IServiceProvider serviceProvider)
    {
        // Eagerly resolve the ChatMessageHandler singleton
        var handler = serviceProvider.GetService<ChatMessageHandler>();
    }
}
