/*
 * Sets up dependency injection for the server. Register reads the database connection strings from
 * ConfigurationService, builds the encryption manager through DatabaseSafeGuard.WaitAndRetry, and
 * registers mostly singletons, exposing shared instances under several interfaces through factory
 * lambdas. With chat integration off it registers placeholder chat and inter-server types and
 * returns early; otherwise it adds the chat services and access control. Init runs after the
 * provider is built: it stores the provider in Container, gives ApplicationLogging its logger
 * factory and configures the chat service.
 */
using System.Security.Cryptography;
using Ida.Server.Chat;
using Ida.Server.Common;
using Ida.Server.InsightDB;
using Ida.Server.InsightDB.Interfaces;
using Ida.Server.Logging;
using Ida.Server.McDsServiceClient;
using Ida.Server.McMessages;
using Ida.Server.Services;
using Ida.Server.Services.Chat;
using Ida.Server.Services.FindDevice;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dratavo.MobiControl.Integration.DorriRo.RPC;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.DsClient;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Providers;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;
using Dratavo.DorriRo.LiveSupport.AccessControl.Implementation;
using Dratavo.DorriRo.LiveSupport.Host.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LocationService.Integration.AgentService;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.Contracts.Email;
using Landanix.Contracts;
using Landanix.Shared;
using ChatConfiguration = Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations.ChatConfiguration;
using IConfigurationProvider = Dratavo.DorriRo.Framework.Configuration.Providers.IConfigurationProvider;

namespace Ida.Server.Utils;

public static class ContainerExtensions
{
    public static void Register(this IServiceCollection services, IConfiguration config)
    {
        FeatureToggles.IsReadonlyModeEnabled = true;
            
        var configurationService = new ConfigurationService();
        var configuration = configurationService.Get();
        // Both strings come from GlobalConfiguration. The im string feeds the encryption manager,
        // McConnectionsDataProvider, SettingsDataProvider and DsClientCertificateDataProvider.
        var imDbConnectionString = configurationService.Get().GlobalConfiguration["im_sqlConnectionString"];
        var chatDbConnectionString = configurationService.Get().GlobalConfiguration["chat_sqlConnectionString"];
        // The encryption manager is built now rather than by the container. The
        // DsClientCertificateProvider factory below captures this same instance.
        var encryptionManager = DatabaseSafeGuard.WaitAndRetry(() => InitializeEncryptionManager(services, imDbConnectionString));
        services.AddMemoryCache();
        services.AddSingleton<IMemoryCacheWrapper, MemoryCacheWrapper>();
        services.AddSingleton<IConfigurationService>(configurationService);
        services.AddSingleton<AssistTokenProvider>();
        services.AddSingleton<MobiControlClientProvider>();
        services.AddSingleton<IMcConnectionsDataProvider>(new McConnectionsDataProvider(imDbConnectionString));
        services.AddSingleton<Services.LiveViewSaveSession>();
        services.AddSingleton<IDeviceBalancingService, DeviceBalancingService>();

        // Registration order among these singletons does not matter, because the container builds
        // each one on first resolve.
        services.AddSingleton<IXASServerCommands, LANDANIXServerCommandsHandler>();

        // LiveViewService is registered once by its concrete type and forwarded to both
        // interfaces, so all three lookups return one instance. Registering each interface against
        // the class directly would create separate instances.
        services.AddSingleton<Services.LiveViewService>();
        services.AddSingleton<ILiveViewIndoorService>(p => p.GetRequiredService<Services.LiveViewService>());
        services.AddSingleton<ILiveViewLandanixService>(p => p.GetRequiredService<Services.LiveViewService>());
        services.AddSingleton<IFindDeviceLandanixService, FindDeviceService>();
        services.AddSingleton<IFindDeviceXdsServiceFactory, FindDeviceXdsServiceFactory>();
        // The same forwarding pattern applies here: one FindDeviceXdsServiceWrapper backs both the
        // wrapper and the service interfaces.
        services.AddSingleton<FindDeviceXdsServiceWrapper>();
            
        services.AddSingleton<IFindDeviceXdsServiceWrapper>(sp =>
            sp.GetRequiredService<FindDeviceXdsServiceWrapper>());
        services.AddSingleton<IFindDeviceXdsService>(sp =>
            sp.GetRequiredService<FindDeviceXdsServiceWrapper>());
        services.AddSingleton<IFindDeviceIndoorService, FindDeviceIndoorService>();
            
        // The unkeyed dispatcher is FindStartDispatcher; FindFeedDispatcher is reachable only by
        // the FindFeed key.
        services.AddSingleton<IFindDeviceMessageDispatcher, FindStartDispatcher>();
        services.AddKeyedSingleton<IFindDeviceMessageDispatcher, FindFeedDispatcher>("FindFeed");
        // Resolving IEnumerable<IFindDeviceMessageProcessor> yields all five processors in this
        // order. Resolving a single one yields the last registered, GetFloorProcessor.
        services.AddSingleton<IFindDeviceMessageProcessor, DeviceSearchProcessor>();
        services.AddSingleton<IFindDeviceMessageProcessor, GetDevicesByFilterProcessor>();
        services.AddSingleton<IFindDeviceMessageProcessor, TrackStartProcessor>();
        services.AddSingleton<IFindDeviceMessageProcessor, DeviceActionProcessor>();
        services.AddSingleton<IFindDeviceMessageProcessor, GetFloorProcessor>();

        services.AddSingleton<IFindDeviceLandanixMessageHandler, FindDeviceLandanixMessageHandler>();

        services.AddSingleton<IFindDeviceData, FindDeviceData>();
        services.AddSingleton<IDataDeliveryEventStorage, DataDeliveryEventStorage>();

        services.AddSingleton<IDratavoSearchService, DratavoSearchService>();
        services.AddSingleton<IDeviceConfigurationRepository, DeviceConfigurationRepository>();
        services.AddSingleton<IPostProcessor, FindDevicePostProcessor>();
        services.AddSingleton<IDeviceConfigurationService, DeviceConfigurationService>();

        services.AddSingleton<IMellerexConfigurationProvider, MellerexConfigurationProvider>();
        services.AddSingleton<IHttpService, HttpService>();
        services.AddSingleton<ISignalingServerInfoProvider, SignalingServerInfoProvider>();
        services.AddSingleton<IConnectionValidator, CommConnectionValidator>();
        services.AddSingleton<IDeviceContextManager, DeviceContextManager>();

        services.AddLocationInspectors(config);

        // WatchListService and VpnStatsService are created here and registered as ready instances,
        // so the container never constructs them.
        var watchList = new WatchListService();
        services.AddSingleton(watchList);
            
        services.AddSingleton<IDataDeliveryService, DataDeliveryService>();
            
        var vpnStatsService = new VpnStatsService();
        services.AddSingleton(vpnStatsService);
            
        // The email client's base URI is the assist root URL plus /email, worked out once at
        // registration.
        services.AddSingleton<IEmailServiceClient>(new EmailServiceClient(GetRestApiConfigModel(configuration, "email")));
        // Transient: each resolution creates a new SettingsDataProvider and, through it, a new
        // DefaultConfigurationProvider.
        services.AddTransient<ISettingsDataProvider>(_ => new SettingsDataProvider(configuration.GlobalConfiguration["im_sqlConnectionString"]));
        services.AddTransient<IConfigurationProvider, DefaultConfigurationProvider>(sp => new DefaultConfigurationProvider(sp.GetRequiredService<ISettingsDataProvider>()));
        services.AddTransient<IDirectoryAccessorService, DirectoryAccessorService>();

        services.AddSingleton<IDsClientCertificateDataProvider>(new DsClientCertificateDataProvider(imDbConnectionString));
        // The factory reuses the encryption manager from above. GetService returns null for a
        // missing logger or data provider instead of throwing.
        services.AddSingleton<IDsClientCertificateProvider>(sp => new DsClientCertificateProvider(sp.GetService<ILogger<DsClientCertificateProvider>>(), encryptionManager, sp.GetService<IDsClientCertificateDataProvider>()));

        // Start offers the XSight commands whether or not chat integration is on.
        services.AddSingleton<McDsServiceClient.McDsServiceClient>();
        // Both interfaces forward to the single McDsServiceClient instance.
        services.AddSingleton<IMcDsServiceClient>(sp => sp.GetService<McDsServiceClient.McDsServiceClient>());
        services.AddSingleton<IXSightCommands>(sp => sp.GetService<McDsServiceClient.McDsServiceClient>());

        // With chat integration off, placeholder chat and inter-server types fill the interfaces
        // that other services need, and the return skips every chat registration below.
        if (!ChatIntegrationConfig.IsEnabled)
        {
            services.AddSingleton<IChatMuxMessageService, DummyChatMuxMessageService>();
            services.AddSingleton<IInterMellerexServerManager, InterMellerexServerManager>();
            services.AddSingleton<IInterMellerexMessageHandler, DummyInterMellerexMessageHandler>();
            services.AddSingleton<IMellerexServerIdProvider, DefaultMellerexServerIdProvider>();
            return;
        }

        services.AddSingleton<IChatMuxMessageService, ChatMuxMessageService>();
        services.AddChatDependencies(chatDbConnectionString, SignalingServerType.Xes);
        services.AddChatAccessControlService<LandanixChatAccessControlService>(() =>
        {
            // The configuration is read inside the delegate rather than at registration. When it
            // is null, or a flag is unset, ad hoc chat and support requests default to enabled.
            var chatIntegrationConfiguration = ChatIntegrationConfig.GetConfiguration(true);
            var chatConfiguration = new ChatConfiguration
            {
                IsAdhocEnabled = chatIntegrationConfiguration?.IsAdhocEnabled ?? true,
                IsSupportRequestEnabled = chatIntegrationConfiguration?.IsSupportRequestEnabled ?? true
            };
            return Task.FromResult<ChatConfiguration>(chatConfiguration);
        });
    }

    private static RestApiConfigModel GetRestApiConfigModel(Configuration options, string endpoint)
    {
        var rootUrl = options.AppConfiguration.GetSection("assist").GetValue("url", "https://localhost/sotixsight");
        if (!string.IsNullOrWhiteSpace(endpoint))
        {
            // With endpoint email the root becomes root/email; a blank endpoint leaves the root
            // unchanged.
            rootUrl = $"{rootUrl}/{endpoint}";
        }
        // An invalid url throws here, during registration. Port is the explicit port or the scheme
        // default, 443 for https.
        var uri = new Uri(rootUrl);

        return new RestApiConfigModel
        {
            BaseUri = uri.AbsoluteUri,
            CertificatePath = string.Empty,
            CertificateSerialNumber = string.Empty,
            ApiEndPoints = Array.Empty<IEndPointConfig>(),
            IsUntrustedCertificate = false,
            PortNumber = uri.Port
        };
    }

    /// <summary>
    /// Container is set first because the next line resolves the logger factory through it. Until
    /// Init runs, Container.GetService has no provider to use.
    /// </summary>
    public static void Init(IServiceProvider serviceProvider)
    {
        Container.Init(serviceProvider);
        
        ApplicationLogging.LoggerFactory = Container.GetService<ILoggerFactory>();

        serviceProvider.ConfigureChatService();
    }
        
    private static IEncryptionManager InitializeEncryptionManager(IServiceCollection services, string sqlConnectionString)
    {
        try
        {
            // A null or empty connection string fails fast; the catch below logs this exception
            // and wraps it again.
            if (string.IsNullOrEmpty(sqlConnectionString))
            {
                Dratavo.Comm.Log.Error("Failed to read SystemDatabaseConnection connection string");
                throw new CryptographicException("Failed to initialize encryption manager: failed to read DB connection string");
            }
            var encryptionManager = EncryptionManager.CreateFromDatabase(sqlConnectionString);
            // The instance is registered only after CreateFromDatabase succeeds, so failed
            // attempts add nothing to the collection.
            services.AddSingleton(encryptionManager);
            return encryptionManager;
        }
        catch (Exception e)
        {
            // Every failure, including the one thrown above, is logged in full. It is rethrown as
            // a CryptographicException that carries only the original message.
            var errorMessage = $"Failed to load RSA keys: got exception: {e}";
            Dratavo.Comm.Log.Error(errorMessage);
            throw new CryptographicException("Failed to initialize encryption manager: got exception " + e.Message);
        }
    }
}
