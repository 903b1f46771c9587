/*
 * Fills a Unity container with every service, data provider, configuration object and remote
 * service client the host resolves at run time. RegisterTypes is the only public entry point; it
 * first calls the ASP.NET Core and system-provider helpers, then resolves some of those
 * registrations at once to build values it needs at startup, such as the default API client
 * audience. Most registrations are factories or type mappings that run only on first resolve, so
 * they may depend on registrations added later in the same call. Several factories close over the
 * outer container or over values computed during bootstrap, so those values are fixed for the life
 * of the container.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;

using log4net;

using Dratavo.Utilities.Extensions;

using Dratavo.DorriRo.ExternalIncident.Implementation;
using Dratavo.DorriRo.Framework.Caching;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Caching.Implementation;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Client.Services;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Config;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Comm;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Implementation;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.IO;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.RestApi.Timer;
using Dratavo.DorriRo.Framework.RestApi.Handler;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.Properties;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.SelfHost.Database.Interface;
using Dratavo.DorriRo.Framework.SelfHost.Database.Providers;
using Dratavo.DorriRo.Framework.SelfHost.Security;
using Dratavo.DorriRo.Framework.SelfHost.Swagger;
using Dratavo.DorriRo.Framework.TorreRel.Implementation;
using Dratavo.DorriRo.Framework.Session.Implementation;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Xds;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;
using Dratavo.DorriRo.LiveSupport.AccessControl.Implementation.Configurations;
using Dratavo.DorriRo.ModelContextProtocol.Implementation;
using Dratavo.DorriRo.Reports.Implementation;
using Dratavo.DorriRo.Service.Account.RestApi.Authentication;
using Dratavo.DorriRo.Service.Account.RestApi.Authorization;
using Dratavo.DorriRo.Service.Account.RestApi.Models;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.Account.RestApi.Services;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.Device.RestApi;
using Dratavo.DorriRo.Service.Group.RestApi;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds;
using Dratavo.DorriRo.Service.Insight.TlaInfrastructure;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Dratavo.DorriRo.Service.Ticket.RestApi;
using Dratavo.DorriRo.Service.UserInfo;
using Dratavo.DorriRo.Service.UserInfo.RestApi;

using Microsoft.AspNetCore.Http;

using Unity;
using Unity.Injection;
using Unity.Lifetime;

using Dratavo.DorriRo.Service.Contracts;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.Attachment;
using Dratavo.DorriRo.Service.Contracts.Calendar;
using Dratavo.DorriRo.Service.Contracts.CameraStreaming;
using Dratavo.DorriRo.Service.Contracts.Chat;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Contracts.Export;
using Dratavo.DorriRo.Service.Contracts.Group;
using Dratavo.DorriRo.Service.Contracts.History;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Contracts.Location;
using Dratavo.DorriRo.Service.Contracts.Mock;
using Dratavo.DorriRo.Service.Contracts.Notification;
using Dratavo.DorriRo.Service.Contracts.Privacy;
using Dratavo.DorriRo.Service.Contracts.RemoteControl;
using Dratavo.DorriRo.Service.Contracts.Reporter;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Contracts.Search;
using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Contracts.DratavoLicense;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.TicketStatistics;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Contracts.Watcher;
using Dratavo.DorriRo.Service.Contracts.Workflow;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;

using System.Collections.Generic;

namespace Dratavo.DorriRo.Hosting.Startup
{
    /// <summary>
    /// Static registration helpers. Nothing here is stored between calls except the logger, so the
    /// only shared state is the container passed in.
    /// </summary>
    public static class ContainerBootstrapper
    {
        /// <summary>
        /// Used by HasLocalKey, the Version factory and the GroupId factory. Those factories run at
        /// resolve time, so their messages can appear long after bootstrap has finished.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ContainerBootstrapper));

        /// <summary>
        /// Expects an empty container and must be called once, before anything is resolved from it.
        /// The order inside matters: RegisterSystemProviders must run before the
        /// ServiceClientFactory is built, because that constructor resolves IReadOnlyHostProvider,
        /// which is registered there as an instance. The cache storage and OAuth section must be
        /// registered before the default API client is read.
        /// </summary>
        public static void RegisterTypes(IUnityContainer container)
        {
            // Registers the HTTP context accessor, ClaimsIdentity and the "GroupId" factory first,
            // so any later factory that asks for the current identity can find them.
            RegisterAspNetCoreTypes(container);
            RegisterSystemProviders(container);
            // A single ConfigurationManager instance serves every later IConfigurationManager
            // resolve, including the Messenger, LandanixBalancingConfig and OAuth section
            // factories.
            container.RegisterInstance(typeof(IConfigurationManager), new ConfigurationManager());
            // Built eagerly, so both constructor arguments are resolved now. IReadOnlyHostProvider
            // is available only because RegisterSystemProviders registered it as an instance a few
            // calls earlier.
            container.RegisterInstance(typeof(IServiceClientFactory),
                new ServiceClientFactory(container.Resolve<IConfigurationManager>(), container.Resolve<IReadOnlyHostProvider>()));
            container.ConfigureCacheStorage("ApiClients", TimeSpan.FromMinutes(10));
            // Each resolve reads the "oAuthConfig" section again from the configuration manager.
            // No instance is kept.
            container.RegisterFactory<OAuthConfigSection>(c => c.Resolve<IConfigurationManager>().GetSection<OAuthConfigSection>("oAuthConfig"));
            // Resolved immediately. It is the named DefaultConfigurationProvider wired to the
            // "System" settings data provider in RegisterSystemProviders.
            var systemConfigurationProvider = container.Resolve<IConfigurationProvider>("System");
            var apiClientConfig = systemConfigurationProvider.ReadConfiguration<ApiClientConfig>();
            // Runs the DefaultReadOnlyApiClientProvider factory now. That factory pulls in the
            // encryption manager, the API client data provider, the OAuth section and the cache
            // storage, so all of them must already be resolvable at this point.
            var defaultApiClient = container.Resolve<IReadOnlyApiClientProvider>().GetDefaultApiClient();
            // The audience is computed once here. The AudienceDictionary and RestMessageTransport
            // factories below capture this same object, so a later change to the default API
            // client is not reflected in them until the container is rebuilt.
            var defaultClientAudience = defaultApiClient.ToJwtAudience(apiClientConfig);
            // Published under the name "DefaultApiClient", so consumers must ask for that name to
            // get the audience computed above.
            container.RegisterInstance("DefaultApiClient", defaultClientAudience);
            container.RegisterFactory<IAudienceDictionary>(c => new AudienceDictionary(defaultClientAudience, c.Resolve<OAuthConfigSection>()));
            // Each resolve builds a new RestMessageTransport. Only the audience is captured from
            // bootstrap; the client factory, transport config and encryption manager are resolved
            // fresh each time.
            container.RegisterFactory<RestMessageTransport>(c =>
            {
                var serviceClientFactory = c.Resolve<IServiceClientFactory>();
                var restMessageTransportConfig = c.Resolve<RestMessageTransportConfig>();
                var encryptionManager = c.Resolve<IEncryptionManager>();
                return new RestMessageTransport(defaultClientAudience, serviceClientFactory, restMessageTransportConfig, encryptionManager);
            });
            container.RegisterFactory<IMessageRetryConfig>(c => systemConfigurationProvider.ReadConfiguration<RestMessageTransportConfig>());
            // Combines the MessagingConfig from the System settings with the "messaging" section
            // from the configuration manager. If GetSection returns null, the null-conditional
            // passes null as the message list instead of throwing.
            container.RegisterFactory<Messenger>(c =>
            {
                var configurationManager = c.Resolve<IConfigurationManager>();
                var messagingConfig = c.Resolve<MessagingConfig>();
                var messageTypesConfig = configurationManager.GetSection<MessagingConfigSection>("messaging");
                // Whatever transports are registered under IMessageTransport when Messenger is
                // first resolved are handed over as its transport collection.
                var messageTransports = c.ResolveAll<IMessageTransport>();
                return new Messenger(messagingConfig, messageTypesConfig?.Messages, messageTransports);
            });

            RegisterConnectionStrings(container);
            
            // Blocks on the license lookup. If the provider resolves to null, or the license
            // result is null, the null-conditionals make the installation id null rather than
            // throwing.
            container.RegisterFactory<string>("helpDeskInstallationId", c => c.Resolve<IMcConnectionsDataProvider>()?.GetLicenseAsync().Result?.DorriRoInstallationId);
            container.RegisterType<ITokenGenerator, TokenGenerator>();


            container.RegisterFactory<LicenseDetails>(c => c.Resolve<IMcConnectionsProvider>().GetLicenseAsync().Result);

            // Collects every IHealthCheck registered at resolve time and passes the set to
            // DefaultHealthCheckProvider by the named parameter healthCheck.
            container.RegisterFactory<IHealthCheckProvider>(c =>
            {
                var serviceClientFactory = c.Resolve<IServiceClientFactory>();
                var healthChecks = c.ResolveAll<IHealthCheck>();
                return new DefaultHealthCheckProvider(serviceClientFactory, healthCheck: healthChecks);
            });

            container.RegisterType<IBasicPrivacyProvider, DefaultPrivacyProvider>();
            // The key is built once from the embedded public key resource. The same IRsaKey
            // instance is then injected into every LicenseProvider the factory below creates.
            var key = RsaKey.CreateKey(Resources.HelpDeskLicense_PublicKey, true);
            container.RegisterInstance<IRsaKey>(key);
            // Each resolve creates a new LicenseProvider wired to the license service client,
            // connections provider, license data provider, license provider, shared RSA key and
            // messenger.
            container.RegisterFactory<ILicenseProvider>(c => new LicenseProvider(
                c.Resolve<IDratavoLicenseService>(),
                c.Resolve<IMcConnectionsProvider>(),
                c.Resolve<ILicenseDataProvider>(),
                c.Resolve<IMcLicenseProvider>(),
                c.Resolve<IRsaKey>(),
                c.Resolve<IMessenger>()));
            // Delegates LicenseDetails to ILicenseProvider.GetLicenseDetails, so a new
            // LicenseProvider is built and queried on each resolve.
            container.RegisterFactory<LicenseDetails>(c => c.Resolve<ILicenseProvider>().GetLicenseDetails());
            container.RegisterFactory<Version>(c =>
            {
                if (!Version.TryParse(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion, out var version))
                {
                    Logger.Warn($"Failed to obtain any version information for the product");
                }
                return version;
            });

            container.RegisterType<RestMessageController>();
            container.RegisterType<IFile, FileWrapper>();
            container.RegisterType<IDirectory, DirectoryWrapper>();
            container.RegisterType<IUsageStatisticsReportProvider, DefaultUsageStatisticsReportProvider>(
                new InjectionConstructor(new ResolvedParameter<string>("helpDeskInstallationId"), new ResolvedParameter<IDirectory>()));

            container.RegisterType<ITimer, TimerWrapper>();
            container.RegisterType<IUsageReportHandler, DefaultUsageReportHandler>(new ContainerControlledLifetimeManager());
            // These providers and the local key client are singletons. The factories below pick
            // between them at each resolve but always get the same instance for each branch.
            container.RegisterType<GoogleApiKeyProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<AzureAuthOptionsProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<AzureKeyOverrideOptionsProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<AzureSettingsProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<AzureKeyOverrideSettingsProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<LocalAzureApiKeyClient>(new ContainerControlledLifetimeManager());
            // HasLocalKey runs on every resolve, so switching the override setting changes which
            // provider later resolves receive. Example: an empty AzureServiceKeyOverride selects
            // AzureSettingsProvider; any non-empty value selects AzureKeyOverrideSettingsProvider.
            container.RegisterFactory<ICloudApiKeyProvider>(c =>
            {
                var hasLocalKey = HasLocalKey(c);
                return hasLocalKey
                    ? (ICloudApiKeyProvider)c.Resolve<AzureKeyOverrideSettingsProvider>()
                    : c.Resolve<AzureSettingsProvider>();
            });
            // Uses the same rule as the API key provider: the override options provider when a
            // local key is configured, otherwise AzureAuthOptionsProvider.
            container.RegisterFactory<ICloudCredentialsProvider>(c =>
            {
                var hasLocalKey = HasLocalKey(c);
                return hasLocalKey
                    ? (ICloudCredentialsProvider)c.Resolve<AzureKeyOverrideOptionsProvider>()
                    : c.Resolve<AzureAuthOptionsProvider>();
            });
            // Without a local key, this falls back to the remote ICloudApiKeyService client
            // registered in RegisterConnectionStrings. That client factory calls
            // CreateServiceClient on each resolve.
            container.RegisterFactory<IAzureApiKeyService>(c => HasLocalKey(c) ? c.Resolve<LocalAzureApiKeyClient>() : (IAzureApiKeyService)c.Resolve<ICloudApiKeyService>());

            container.RegisterType<XmlDocumentationReader>(new ContainerControlledLifetimeManager());

            container.RegisterType<IConnectionValidator, CommConnectionValidator>();
            // The Landanix and Xds clients and the Landanix monitor are singletons. The command
            // and validator types mapped around them get a new instance per resolve.
            container.RegisterType<ILandanixServiceClient, LandanixServiceClient>(new ContainerControlledLifetimeManager());
            container.RegisterType<IXdsServiceClient, XdsServiceClient>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMcDsServiceClient, DummyMcDsServiceClient>();
            container.RegisterType<LandanixServiceMonitor>(new ContainerControlledLifetimeManager());
            container.RegisterType<IXdsServerCommands, XdsServerCommands>();
            // Reads the "landanixBalancing" section on each resolve. No instance is cached.
            container.RegisterFactory<LandanixBalancingConfig>(c => c.Resolve<IConfigurationManager>().GetSection<LandanixBalancingConfig>("landanixBalancing"));
            // Gives the unnamed IConfigurationProvider the same implementation as the "System"
            // registration. HasLocalKey resolves the unnamed one, so it depends on this
            // forwarding.
            container.RegisterFactory<IConfigurationProvider>(c => c.Resolve<IConfigurationProvider>("System"));
            // TimeProvider.System is registered as an instance, so types that take a TimeProvider
            // get the system clock unless this registration is replaced.
            container.RegisterInstance(TimeProvider.System);
            var config = container.Resolve<IConfigurationManager>();
            // Despite the variable name, this holds the "InsightDwDatabaseConnection" string. It
            // is passed to ConfigureServices and again as the second connection string for live
            // view.
            string insightCookConnectionString = config.GetConnectionString("InsightDwDatabaseConnection");
            container.ConfigureServices(insightCookConnectionString);
            container.ConfigureFindDevice();
            // Live view gets the "InsightLvDatabaseConnection" string together with the DW string
            // read above.
            LiveViewTypeRegistration.Register(container, config.GetConnectionString("InsightLvDatabaseConnection"), insightCookConnectionString);

            container.RegisterType<IDirectoryAccessorService, DirectoryAccessorService>();

            // When chat integration is enabled, none of these six contracts is registered here.
            // When it is disabled, these fixed implementations cover the participant and
            // inter-server messaging contracts.
            if (!ChatIntegrationConfig.IsEnabled)
            {
                container.RegisterType<IMellerexServerIdProvider, DefaultMellerexServerIdProvider>();
                container.RegisterType<IInterMellerexServerManager, InterMellerexServerManager>();
                container.RegisterType<IInterMellerexMessageHandler, DummyInterMellerexMessageHandler>();
                container.RegisterType<IParticipantAnonymizationService, DummyParticipantAnonymizationService>();
                container.RegisterType<IChatConfigurationService, DummyChatConfigurationService>();
                container.RegisterType<IParticipantService, DummyParticipantService>();
            }
            
            // The result is discarded. The call only forces the singleton usage report handler to
            // be built during bootstrap.
            container.Resolve<IUsageReportHandler>();

            // The "InsightCookDatabaseConnection" value is read once here and baked into the
            // constructor. Later configuration changes do not reach new XvaInstanceDataProvider
            // instances.
            var xvaConnectionString = config.GetConnectionString("InsightCookDatabaseConnection");
            container.RegisterType<IXvaInstanceDataProvider, XvaInstanceDataProvider>(new InjectionConstructor(xvaConnectionString));
            // The connection manager is a singleton. Channels and the instance data provider get a
            // new instance per resolve.
            container.RegisterType<IXvaConnectionManager, XvaConnectionManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IXvaClientChannel, XvaClientChannel>();

            // Runs after every registration above, so module initializers see the fully populated
            // container.
            Framework.Core.AssemblyExtensions.RunModuleInitializer();
        }

        /// <summary>
        /// True only when the override configuration has a non-null, non-empty
        /// AzureServiceKeyOverride. Called by three factories on every resolve, so the
        /// configuration is read again each time.
        /// </summary>
        private static bool HasLocalKey(IUnityContainer container)
        {
            try
            {
                var configurationProvider = container.Resolve<IConfigurationProvider>();
                return !string.IsNullOrEmpty(configurationProvider.ReadConfiguration<AzureCredentialsConfigurationOverride>().AzureServiceKeyOverride);
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Failed to check azure local key configuration with the error: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Registers the System database, security, API client, host and messaging pieces. Most are
        /// lazy, but the host provider near the end is built eagerly and needs the "System"
        /// settings and HostConfig registrations that precede it.
        /// </summary>
        private static void RegisterSystemProviders(IUnityContainer container)
        {
            Trace.WriteLine("System providers container "+container?.GetHashCode());

            // These named strings are re-read on every resolve from a concrete
            // ConfigurationManager, not from the IConfigurationManager instance. That instance is
            // registered only after this method returns.
            container.RegisterFactory<string>("SystemDatabaseConnection", c => c.Resolve<ConfigurationManager>().GetConnectionString("SystemDatabaseConnection"));
            container.RegisterFactory<string>("InsightDwDatabaseConnection", c => c.Resolve<ConfigurationManager>().GetConnectionString("InsightDwDatabaseConnection"));
            container.RegisterFactory<string>("UserInfoDatabaseConnection", c => c.Resolve<ConfigurationManager>().GetConnectionString("UserInfoDatabaseConnection"));

            // The explicit constructor binds the data provider to the "SystemDatabaseConnection"
            // string factory above.
            container.RegisterType<IApiClientDataProvider, ApiClientDataProvider>(new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));
            container.RegisterSingleton<IMessengerRegistry, MessengerRegistry>();
            container.AddCacheStorage();
            container.RegisterSingleton<Framework.Core.IMemoryCacheWrapper, Framework.Core.MemoryCacheWrapper>();
            container.AddUserService();
            container.AddGroupService();
            container.AddExternalIncident();
            container.AddTicketService();
            container.AddReports();
            container.AddModelContextProtocol();
            container.RegisterType<IMobiControlIdentityProvider, MobiControlIdentityProvider>();
            container.RegisterFactory<IXSightUserService>(c => new XSightUserService(c.Resolve<IMobiControlClientProvider>(), c.Resolve<string>("UserInfoDatabaseConnection")));
            container.RegisterFactory<IApiClientProvider>(c =>
            {
                var encryptionKey = c.Resolve<IEncryptionManager>().GetEncryptionKey(EncryptionKeyName.CachedApiKey);
                var apiClientDataProvider = c.Resolve<IApiClientDataProvider>();
                var oAuthConfigSection = c.Resolve<OAuthConfigSection>();
                var messenger = c.Resolve<IMessenger>();
                return new DefaultApiClientProvider(encryptionKey, apiClientDataProvider, oAuthConfigSection, messenger,
                                                    container.Resolve<ICacheStorage>("ApiClients"));
            });
            // Both interfaces map to LoginService with the default transient lifetime. Resolving
            // ILoginService and ILogoutProvider gives two separate instances.
            container.RegisterType<ILoginService, LoginService>();
            container.RegisterType<ILogoutProvider, LoginService>();
            container.AddTorreRelIntegration();
            // The two named connection-string registrations are passed as resolved parameters. The
            // strings are looked up when the dependent types are built, not here.
            container.AddMobiControlIntegration(new ResolvedParameter<string>("SystemDatabaseConnection"), new ResolvedParameter<string>("InsightDwDatabaseConnection"));

            container.AddSessionService();

            // Built like IApiClientProvider but without a messenger. It resolves the "ApiClients"
            // cache storage through the resolving container rather than the outer one.
            container.RegisterFactory<IReadOnlyApiClientProvider>(c =>
            {
                var encryptionKey = c.Resolve<IEncryptionManager>().GetEncryptionKey(EncryptionKeyName.CachedApiKey);
                var apiClientDataProvider = c.Resolve<IApiClientDataProvider>();
                var oAuthConfigSection = c.Resolve<OAuthConfigSection>();
                var cacheStorage = c.Resolve<ICacheStorage>("ApiClients");
                return new DefaultReadOnlyApiClientProvider(encryptionKey, apiClientDataProvider, oAuthConfigSection, cacheStorage);
            });

            // This named "System" pair feeds the main configuration provider. The four trailing
            // injection parameters are explicit nulls so Unity does not try to resolve those
            // constructor arguments.
            container.RegisterType<ISettingsDataProvider, SettingsDataProvider>("System", new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));
            container.RegisterType<IConfigurationProvider, DefaultConfigurationProvider>("System",
                new InjectionConstructor(new ResolvedParameter<ISettingsDataProvider>("System"), new InjectionParameter<IEncryptionKey>(null),
                                         new InjectionParameter<int?>(null), new InjectionParameter<Guid?>(null), new InjectionParameter<bool?>(null)));
            // Each resolve reads HostConfig from the System configuration provider. No instance is
            // cached.
            container.RegisterFactory<HostConfig>(c => c.Resolve<IConfigurationProvider>("System").ReadConfiguration<HostConfig>());
            container.RegisterType<IHostDataProviderEx, HostDataProvider>(new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));
            container.RegisterType<IRoleDataProvider, RoleDataProvider>(new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));
            container.RegisterType<IPermissionDataProvider, PermissionDataProvider>(new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));
            container.RegisterType<IResourceDataProvider, ResourceDataProvider>(new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));
            container.RegisterType<IDeviceGroupAccessDataProvider, DeviceGroupAccessDataProvider>(new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));
            // Every resolve queries the permission data provider and blocks until the task
            // completes.
            container.RegisterFactory<IReadOnlyCollection<PermissionEntity>>(factory => factory.Resolve<IPermissionDataProvider>().GetPermissions().GetAwaiter().GetResult());
            // Each resolve hands back a new Lazy. The permission query runs only when Value is
            // first read, and that Lazy then keeps the result.
            container.RegisterFactory<Lazy<IReadOnlyCollection<PermissionEntity>>>(c => new Lazy<IReadOnlyCollection<PermissionEntity>>(() => c.Resolve<IReadOnlyCollection<PermissionEntity>>()));
            container.RegisterType<IPermissionRegistry, PermissionRegistry>();
            container.RegisterType<ISettingsDataProvider, SettingsDataProvider>(new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));
            container.RegisterType<IChatbotSettingsProvider, ChatbotSettingsProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISecurityHeadersProvider, SecurityHeadersProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IXSightUserReferenceService, DorriRoUserReferenceService>();
            // The role cache is a singleton. The explicit constructor below injects that same
            // cache, plus the System connection string, into each DorriRoRoleService.
            container.RegisterType<IRoleCache, RoleCache>(new ContainerControlledLifetimeManager());
            container.RegisterType<IXSightRoleService, DorriRoRoleService>(new InjectionConstructor(new ResolvedParameter<IRoleCache>(), new ResolvedParameter<string>("SystemDatabaseConnection")));

            // Built eagerly, so HostConfig and the host data provider are resolved now and System
            // settings are read during bootstrap. It receives its own new ConfigurationManager,
            // because the IConfigurationManager instance is not registered yet.
            var hostProvider = new ReadOnlyHostProvider(container.Resolve<IHostDataProviderEx>(), new ConfigurationManager(), container.Resolve<HostConfig>(), container.Resolve<IConfigurationProvider>("System"));
            container.RegisterInstance<IReadOnlyHostProvider>(hostProvider);
            container.AddDeviceService();

            // The access control service is resolved when the delegate is produced, not when it is
            // invoked. A null identity returns false without calling the service.
            container.RegisterFactory<Func<IIdentity, Task<bool>>>("IsSystemAdminFunc", c =>
            {
                var accessControlService = c.Resolve<IAccessControlService>();
                return new Func<IIdentity, Task<bool>>(async user => user is not null && await accessControlService.IsUserSystemAdmin(user));
            });

            container.RegisterType<IRoleSyncService, RoleSyncService>();
            // Registered after the IsSystemAdminFunc factory. That is fine because the factory
            // resolves the service lazily, and the singleton lifetime makes every caller share one
            // AccessControlService.
            container.RegisterType<IAccessControlService, AccessControlService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDeviceGroupAccessService, DeviceGroupAccessService>();

            // Both messaging configurations are read from the "System" provider on every resolve.
            // They are used by the Messenger and RestMessageTransport factories in RegisterTypes.
            container.RegisterFactory<MessagingConfig>(c => c.Resolve<IConfigurationProvider>("System").ReadConfiguration<MessagingConfig>());
            container.RegisterFactory<RestMessageTransportConfig>(c => c.Resolve<IConfigurationProvider>("System").ReadConfiguration<RestMessageTransportConfig>());
        }

        /// <summary>
        /// Runs first in RegisterTypes. The accessor is a singleton, and the identity and group
        /// factories read the current request through it at resolve time.
        /// </summary>
        private static void RegisterAspNetCoreTypes(IUnityContainer container)
        {
            container.RegisterSingleton<IHttpContextAccessor, HttpContextAccessor>();
            // Outside an HTTP request, HttpContext is null, so resolving yields an empty,
            // unauthenticated ClaimsIdentity instead of throwing.
            container.RegisterFactory<ClaimsIdentity>(c => c.Resolve<IHttpContextAccessor>().HttpContext?.User?.Identity ?? new ClaimsIdentity());
            // Works out the group id for the current request on every resolve. It returns 1 when
            // the "Groups" toggle is off. Otherwise it returns the requested group after a
            // permission check, or the user's single group, or null.
            container.RegisterFactory<int?>("GroupId", c =>
            {
                // Both of these come from the outer container, not from the resolving container
                // c.
                var identity = container.Resolve<ClaimsIdentity>();
                var accessControlService = container.Resolve<IAccessControlService>();
                int? groupId = null;
                if (FeatureToggles.IsEnabled("Groups"))
                {
                    // Non-null only when the identity carries a request group id. That takes the
                    // checked branch below.
                    int? requestGroupId = identity.GetRequestGroupId();
                    if (requestGroupId is not null)
                    {
                        // Access is refused unless the user is a system admin, a workflow service,
                        // or a member of the group. Example: a user in groups 3 and 5 who requests
                        // 7 is logged and gets a SecurityException. A request for 5 yields 5.
                        if (!accessControlService.IsUserSystemAdmin(identity).GetAwaiter().GetResult() &&
                            !identity.IsWorkflowService() &&
                            !identity.GetGroupIds().Any(i => i.Equals(requestGroupId)))
                        {
                            var publicId = identity.GetUserInfoPublicId().ToString();
                            Logger.ErrorFormat("The user: {0} does not have permission to group [{1}]. The user can access groups: [{2}]",
                                publicId, requestGroupId, identity.GetGroupIds());
                            throw new SecurityException();
                        }
                        groupId = requestGroupId.Value;
                    }
                    else
                    {
                        try
                        {
                            // With no requested group, an authenticated user with exactly one
                            // group gets that group. Zero or several groups leave the result null.
                            if (identity.IsAuthenticated && identity.GetGroupIds().Count() == 1)
                            {
                                groupId = identity.GetGroupIds().Single();
                                var groupIdClaim = new Claim("RequestGroupId", groupId.ToUIString());
                                // Adds a RequestGroupId claim to the identity. A later resolve on
                                // the same identity then finds a request group id and takes the
                                // checked branch.
                                identity.AddClaim(groupIdClaim);
                            }
                        }
                        catch (InvalidOperationException) { }
                    }
                }
                else
                {
                    // With the "Groups" toggle off, every request is treated as group 1, whatever
                    // the identity says.
                    groupId = 1;
                }

                return groupId;
            });
        }

        private static void RegisterConnectionStrings(IUnityContainer container)
        {
            container.RegisterFactory<IAccountService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IAccountService>());
            container.RegisterFactory<IMcConnectionsService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IMcConnectionsService>());
            container.RegisterFactory<ITicketService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ITicketService>());
            container.RegisterFactory<ITicketActivitiesService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ITicketActivitiesService>());
            container.RegisterFactory<ITicketTagsService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ITicketTagsService>());
            container.RegisterFactory<ITicketStatisticsService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ITicketStatisticsService>());
            container.RegisterFactory<IDeviceService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IDeviceService>());
            container.RegisterFactory<IUnmanagedDeviceService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IUnmanagedDeviceService>());
            container.RegisterFactory<IReporterService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IReporterService>());
            container.RegisterFactory<IActivityService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IActivityService>());
            container.RegisterFactory<IAttachmentService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IAttachmentService>());
            container.RegisterFactory<IAttachmentActivityService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IActivityService>());
            container.RegisterFactory<ISearchService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ISearchService>());
            container.RegisterFactory<IEmailServiceClient>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IEmailServiceClient>());
            container.RegisterFactory<IMockService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IMockService>());
            container.RegisterFactory<IDratavoLicenseService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IDratavoLicenseService>());
            container.RegisterFactory<IUsageStatisticsService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IUsageStatisticsService>());
            container.RegisterFactory<ICloudApiKeyService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ICloudApiKeyService>());
            container.RegisterFactory<IHistoryService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IHistoryService>());
            container.RegisterFactory<IWatcherService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IWatcherService>());
            container.RegisterFactory<IUserInfoService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IUserInfoService>());
            container.RegisterFactory<IPrivacyService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IPrivacyService>());
            container.RegisterFactory<ITicketWatchersService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ITicketWatchersService>());
            container.RegisterFactory<IGroupService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IGroupService>());
            container.RegisterFactory<IRemoteControlService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IRemoteControlService>());
            container.RegisterFactory<INotificationService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<INotificationService>());
            container.RegisterFactory<IApiClientService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IApiClientService>());
            container.RegisterFactory<ISnapshotService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ISnapshotService>());
            container.RegisterFactory<IDeviceWatcherService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IDeviceWatcherService>());
            container.RegisterFactory<IWorkingHoursDefinitionService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IWorkingHoursDefinitionService>());
            container.RegisterFactory<IHolidayService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IHolidayService>());
            container.RegisterFactory<ITimeZoneService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ITimeZoneService>());
            container.RegisterFactory<IWorkingHoursCalculatorService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IWorkingHoursCalculatorService>());
            container.RegisterFactory<IExportService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IExportService>());
            container.RegisterFactory<IChatService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IChatService>());
            container.RegisterFactory<IBatchImportService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IBatchImportService>());
            container.RegisterFactory<IWorkflowQueueService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IWorkflowQueueService>());
            container.RegisterFactory<IReportServiceClient>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IReportServiceClient>());
            container.RegisterFactory<IReportScheduleServiceClient>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IReportScheduleServiceClient>());
            container.RegisterFactory<IPagesService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IPagesService>());
            container.RegisterFactory<IWatchlistService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IWatchlistService>());
            container.RegisterFactory<IProfileClient>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IProfileClient>());
            container.RegisterFactory<IFindDeviceClient>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<IFindDeviceClient>());
            container.RegisterFactory<ILocationClient>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<ILocationClient>());
            // Here the type argument is the concrete CameraStreamingServiceClient rather than the
            // interface being registered.
            container.RegisterFactory<ICameraStreamingService>(c => container.Resolve<IServiceClientFactory>().CreateServiceClient<CameraStreamingServiceClient>());
        }
    }
}
