using Microsoft.Extensions.DependencyInjection;
using Dratavo.Mellerex.ChatService.Entities.Configuration;
using Dratavo.Mellerex.ChatService.Entities.Interfaces;
using Dratavo.Mellerex.ChatService.Implementation.DataAccess;
using Dratavo.Mellerex.ChatService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using Dratavo.Mellerex.ChatService.Implementation.Services;
using Dratavo.Mellerex.ChatService.Host.Common.Services;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Client.Interfaces;
using Dratavo.Mellerex.RoomService.Client.Services;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Profiles;
using Dratavo.Mellerex.Share.Services;
using Dratavo.Mellerex.Share.Utils.Settings;
using Dratavo.Mellerex.MellerexEncryption;

namespace Dratavo.Mellerex.ChatService.Host.Common;
/// <summary>
/// Provides extension methods for dependency injection to register chat-related services.
/// </summary>
public static class DependencyInjectionExtension
{
    /// <summary>
    /// Registers the required dependencies for chat functionality in the <see cref="IServiceCollection"/>.
    /// </summary>
    /// <param name="services">The service collection to register dependencies into.</param>
    /// <param name="dbConnectionString">The database connection string used for data access.</param>
    /// <param name="enableMVC">A boolean value indicating whether to enable MVC. Default value is <c>true</c>.</param>
    /// <remarks>
    /// This method registers various services for chat operations, including chat room management, 
    /// message handling and encryption. It also configures the MediatR pipeline 
    /// and connects necessary configurations using application settings.
    /// </remarks>
    public static void AddChatDependency(this IServiceCollection services, string dbConnectionString, bool enableMVC = true)
    {
        var configurations = AppSettingUtil.GetConfigurations(services.BuildServiceProvider());
        services.AddMediatR(config =>
        {
            config.RegisterServicesFromAssembly(typeof(DependencyInjectionExtension).Assembly);
        });
        services.Configure<ProfileConfiguration<ChatProfile>>(configurations.GetSection(ProfileExtension.GetConfigurationName<ChatProfile>()));
        services.Configure<ChatConfiguration>(configurations.GetSection(nameof(ChatConfiguration)));
        services.AddSingleton<IChatRoomService, ChatRoomService>();
        services.AddSingleton<IMessageService, MessageService>();
        services.AddTransient<IMessageAckService, MessageAckService>();
        services.AddSingleton<IRoomManagerService, RoomManagerService>();
        services.AddSingleton<IRoomServiceClient, RoomServiceClient>();
        services.AddTransient<IMessageValidatorService, MessageValidatorService>();
        services.AddTransient<IMessagingService, MessagingService>();
        services.AddSingleton<ChatMessageHandler>();
        services.AddTransient<IChatArchiveService, ChatArchiveService>();
        services.AddDependency(dbConnectionString);
        services.AddServiceProfile<ChatProfile>();
        services.AddSingleton<IChatEncryptor, ChatEncryptor>();
    }

    /// <summary>
    /// Registers the database-related dependencies for the service collection.
    /// </summary>
    /// <param name="services">The service collection to which the dependencies are added.</param>
    /// <param name="dbConnectionString">The connection string used to connect to the database.</param>
    private static void AddDependency(this IServiceCollection services, string dbConnectionString)
    {
        services.AddTransient<IChatProfileDataProvider>(sp => new ChatProfileDataProvider(dbConnectionString));
        services.AddTransient<IProfileRepository<ChatProfile>, ChatProfileRepository>();
        services.AddTransient<IChatMessageDataProvider>(sp => new Dratavo.Mellerex.DataAccess.Ado.ChatMessageDataProvider(dbConnectionString));
        services.AddTransient<IChatAttachmentDataProvider>(sp => new ChatAttachmentDataProvider(dbConnectionString));
        services.AddSingleton<IMessageAckBatchingExecutor>(sp => new MessageAckBatchingExecutor(sp.GetService<IChatMessageStatusDataProvider>(), dbConnectionString, sp.GetService<Microsoft.Extensions.Options.IOptions<ConcurrencyConfiguration>>()));
        services.AddTransient<IChatMessageStatusDataProvider>(sp => new ChatMessageStatusDataProvider(dbConnectionString));
        services.AddTransient<IChatArchiveDataProvider>(sp => new ChatArchiveDataProvider(dbConnectionString));
        services.AddSingleton<IChatServiceDataProvider, SqlChatDataProvider>();
    }

    public static void ConfigureChatHandlers(this IServiceProvider serviceProvider)
    {
        // Resolve ChatMessageHandler so that the singleton is created.
        serviceProvider.GetService<ChatMessageHandler>();
    }
}
