/*
 * Builds the help-desk admin module: a fixed, feature-toggled list of settings pages, plus shared
 * config and service-monitor objects that those pages use through the Unity container.
 * RegisterTypes wires database access, encryption, caching and data providers into the container.
 * It then fills this module's monitor and config properties, reusing any instance already
 * registered instead of creating a second one. IsDirty and Initialize read those properties.
 * OnSave runs a progress sequence: it saves every mutable config, then restarts the services the
 * pending changes require, each restart waiting on a completion event from the event aggregator.
 */
using log4net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Regions;
using Dratavo.Cryptography;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Caching.Implementation;
using Dratavo.DorriRo.Framework.Client;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.DsClient;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl.Implementation;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.LocationService.Database.Access;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.Tests;
using Dratavo.DorriRo.Utility.Admin.Framework.UserControls;
using Dratavo.DorriRo.Utility.Admin.Framework.UserControls.Pages;
using Dratavo.DorriRo.Utility.Admin.Framework.Pages;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Microsoft.DependencyInjection;
using Application = System.Windows.Application;
using Help = System.Windows.Forms.Help;
using ConfigurationManager = Dratavo.DorriRo.Framework.Core.Configuration.ConfigurationManager;
using IConfigurationManager = Dratavo.DorriRo.Framework.Core.Configuration.IConfigurationManager;
using ConfigurationBuilder = Microsoft.Extensions.Configuration.ConfigurationBuilder;
using IConfigurationProvider = Dratavo.DorriRo.Framework.Configuration.Providers.IConfigurationProvider;

namespace Dratavo.DorriRo.Utility.Admin.Framework
{
    /// <summary>
    /// Holds the page list and the live/mutable config pairs for the help-desk, tunnel, agent,
    /// tracer and location services. The mutable objects hold unsaved edits, and the live ones are
    /// passed into them when they are created.
    /// </summary>
    public class HelpDeskPagesModule : PagesModule
    {
        /// <summary>
        /// Milliseconds that RestartService waits in Monitor.Wait for a completion event, which is
        /// 50 seconds.
        /// </summary>
        private const int ServiceStateChangeTimeout = 50000;
        private static readonly ILog Log = LogManager.GetLogger(typeof(HelpDeskPagesModule));
        private readonly List<AdminPage> _pages;
        /// <summary>
        /// Static, so the guard applies across every instance. After the first call, a later call
        /// on any instance returns before filling that instance's properties.
        /// </summary>
        private static bool _registered;  // RegisterTypes() may be called multiple times.

        /// <summary>
        /// The Icon is assigned here because it is a get-only auto-property, and the page list is
        /// fixed once construction finishes.
        /// </summary>
        public HelpDeskPagesModule(IRegionManager regionManager, INavigationService navigationService, IEventAggregator eventAggregator) :
            base(regionManager, navigationService, eventAggregator)
        {
            Icon = new BitmapImage(new Uri("pack://application:,,,/Dratavo.DorriRo.Utility.Admin.Framework;component/Assets/assist_logo.png", UriKind.RelativeOrAbsolute));

            // List order is the order the pages are exposed through Pages. The toggled entries
            // below are inserted at fixed points: Agent comes after the service settings page, and
            // Workflows comes just before About.
            _pages = new List<AdminPage>
            {
                new AdminPage { Title = Resources.System_Health, PageType = typeof(SystemHealthControl), HelpId = "systemhealth" },
                new AdminPage { Title = Resources.Service_Management, PageType = typeof(ServiceManagementControl), HelpId = "servicemanagement" },
                new AdminPage { Title = Resources.HelpDesk_Service_Tab_Name, PageType = typeof(DorriRoServiceSettingsControl), HelpId = "xsightservice" }
            };

            // With "AgentService" off, no agent page is listed. The agent config and monitor are
            // still registered and saved in RegisterTypes and SaveConfiguration.
            if (Dratavo.DorriRo.Framework.Core.FeatureToggles.IsEnabled("AgentService"))
            {
                _pages.Add(new AdminPage {Title = Resources.Agent_Service_Tab_Name, PageType = typeof(AgentServiceSettingsControl), HelpId = "agentservice"});
            }
            _pages.Add(new AdminPage { Title = Resources.Location_Service_Tab_Name, PageType = typeof(LocationServiceSettingsControl), HelpId = "locationservice" });
            _pages.Add(new AdminPage { Title = Resources.LogSettings, PageType = typeof(LogsControl), HelpId = "logs" });
            _pages.Add(new AdminPage { Title = Resources.GlobalProxy_Tab_Name, PageType = typeof(GlobalProxyControl), HelpId = "globalproxy" });
            if (Dratavo.DorriRo.Framework.Core.FeatureToggles.IsEnabled("CustomWorkflows"))
            {
                // This entry has no HelpId, so InvokeHelp on this page passes a null path into the
                // URL format, which produces an empty segment.
                _pages.Add(new AdminPage { Title = "Workflows", PageType = typeof(WorkflowConfigurationsPageControl) });
            }
            _pages.Add(new AdminPage { Title = Resources.About_Tab_Name, PageType = typeof(AboutControl), HelpId = "adminabout" });
        }

        public override ImageSource Icon { get; }
        public override IReadOnlyCollection<AdminPage> Pages => _pages;
        /// <summary>
        /// True when any mutable config reports a pending change, including the separate location
        /// log-level and data-provider-port flags. It reads the mutable properties directly, so it
        /// depends on RegisterTypes having filled them.
        /// </summary>
        public override bool IsDirty => MutableConfig.IsDirty || MutableAgentServiceConfig.IsDirty || MutableConfig.IsChatAdminDisabledDirty || MutableConfig.IsStorageFolderDirty || MutableConfig.IsDsCertConfigDirty                                     || MutableLocationServiceConfig.IsDirty || MutableLocationServiceConfig.LogLevelChanged || MutableLocationServiceConfig.DataProviderPortChanged;

        protected IMutableHelpDeskConfig MutableConfig { get; private set; }
        protected ILiveHelpDeskConfig LiveConfig { get; private set; }
        private IHelpDeskServiceMonitor ServiceMonitor { get; set; }
        private ITunnelServiceMonitor TunnelServiceMonitor { get; set; }
        private IAgentServiceMonitor AgentServiceMonitor { get; set; }
        private ILocationServiceMonitor LocationServiceMonitor { get; set; }
        /// <summary>
        /// Both tunnel properties are null when the tunnel service is not installed, and every use
        /// below checks for that.
        /// </summary>
        protected ILiveTunnelConfig LiveTunnelConfig { get; private set; }
        protected IMutableTunnelConfig MutableTunnelConfig { get; private set; }
        protected ILiveAgentServiceConfig LiveAgentServiceConfig { get; private set; }
        protected ILiveTracerConfig LiveTracerConfig { get; private set; }
        protected ILiveLocationServiceConfig LiveLocationServiceConfig { get; private set; }
        protected IMutableAgentServiceConfig MutableAgentServiceConfig { get; private set; }
        protected IMutableTracerConfig MutableTracerConfig { get; private set; }
        protected IMutableLocationServiceConfig MutableLocationServiceConfig { get; private set; }

        /// <summary>
        /// Runs the base initialization first and then may override CurrentPage. The check is
        /// skipped when no tunnel config exists.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Since the F5 port stuff is at the top of the "DorriRo" service settings page, we need to force the user to go there if
            // they change the port number.
            if (MutableTunnelConfig != null && MutableTunnelConfig.HttpsPort != MutableConfig.HttpsPort)
            {
                // FirstOrDefault returns null if the settings page were absent from Pages, which
                // would leave CurrentPage null.
                CurrentPage = Pages.FirstOrDefault(p => p.PageType == typeof(DorriRoServiceSettingsControl));
            }
        }

        /// <summary>
        /// Builds the help URL from the executing assembly's file version and the current page's
        /// HelpId, then opens it. Nothing happens when no page is selected.
        /// </summary>
        public override void InvokeHelp()
        {
            if (CurrentPage != null)
            {
                string localHelpPath = CurrentPage.HelpId;

                // If the file version is missing or cannot be parsed, version 1.0.0 is used,
                // giving the segment "201.0".
                if (!Version.TryParse(FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion, out Version currentVersion))
                {
                    currentVersion = new Version(1, 0, 0);
                }

                string cut = string.Format(CultureInfo.CurrentCulture, "20{0}.{1}", currentVersion.Major, currentVersion.Minor);
                string url = string.Format(CultureInfo.CurrentCulture, Resources.HelpDesk_Help_Url, cut, localHelpPath);
                Help.ShowHelp(null, url);
            }
        }

        /// <summary>
        /// Registers every dependency the pages need and fills this module's monitor and config
        /// properties. Each shared object follows the same pattern: if the interface is already
        /// registered, it resolves that instance; otherwise it creates one and registers it as a
        /// singleton. Creation order matters, because later objects take earlier ones as
        /// constructor arguments.
        /// </summary>
        protected override void RegisterTypes(IUnityContainer container)
        {
            if (_registered)
            {
                return;
            }
            _registered = true;

            // The configuration manager is registered first so that the connection strings below
            // can be read through it.
            container.RegisterInstance (typeof(IConfigurationManager), new ConfigurationManager());
            IConfigurationManager configurationManager = container.Resolve<IConfigurationManager>();
            
            ConnectionStringSettings locationServicesConnectionString = configurationManager.ConnectionStrings["LocationService"];
            ConnectionStringSettings insightCookConnectionString = configurationManager.ConnectionStrings["InsightCookDatabaseConnection"];
            // For these three entries, .ConnectionString is read directly. The two entries above
            // are converted with ToString, which for ConnectionStringSettings returns the same
            // connection string.
            string systemDBConnectionString = configurationManager.ConnectionStrings["SystemDatabaseConnection"].ConnectionString;
            string insightDatabaseConnection = configurationManager.ConnectionStrings["InsightDwDatabaseConnection"].ConnectionString;
            string accountDatabaseConnection = configurationManager.ConnectionStrings["AccountDatabaseConnection"].ConnectionString;

            // Connection strings needed by the location service database access
            Dictionary<string, string> myConfiguration = new Dictionary<string, string>
            {
                {"ConnectionStrings:LocationService", locationServicesConnectionString.ToString()},
                {"ConnectionStrings:InsightCookDatabaseConnection", insightCookConnectionString.ToString()}
            };

            // The in-memory configuration exposes the two connection strings under the
            // "ConnectionStrings:" keys that the database-access registrations read.
            IConfiguration config = new ConfigurationBuilder()
                                   .AddInMemoryCollection(myConfiguration)
                                   .Build();

            // A separate Microsoft service collection is built so that extension methods written
            // for IServiceCollection can be used.
            IServiceCollection dorriroServices = new ServiceCollection();
            dorriroServices.AddDatabaseAccess();
            dorriroServices.AddSingleton(config);

            // Logging for these services goes through log4net, using the admin logging config
            // file. The second argument is passed as true.
            dorriroServices.AddLogging(logging =>
            {
                logging.AddLog4Net("config\\loggingAdmin.config",true);
            });
            // BuildServiceProvider(container) copies the service-collection registrations into the
            // Unity container. The returned provider itself is discarded.
            _ = dorriroServices.BuildServiceProvider(container);
            container.AddCacheStorage();

            configurationManager.GetSection("services");

            // The tunnel monitor is needed before both tunnel configs, which read its IsInstalled
            // flag.
            if (!container.IsRegistered<ITunnelServiceMonitor>())
            {
                TunnelServiceMonitor = new TunnelServiceMonitor(EventAggregator);
                container.RegisterSingletonInstance(typeof(ITunnelServiceMonitor), TunnelServiceMonitor);
            }
            else
            {
                TunnelServiceMonitor = container.Resolve<ITunnelServiceMonitor>();
            }

            if (!container.IsRegistered<ILiveTunnelConfig>())
            {
                // When the tunnel service is not installed, null is registered as the singleton. A
                // later module that resolves this interface then also receives null.
                LiveTunnelConfig = TunnelServiceMonitor.IsInstalled ? new LiveTunnelConfig(TunnelServiceMonitor) : null;
                container.RegisterSingletonInstance(typeof(ILiveTunnelConfig), LiveTunnelConfig);
            }
            else
            {
                LiveTunnelConfig = container.Resolve<ILiveTunnelConfig>();
            }

            if (!container.IsRegistered<IMutableTunnelConfig>())
            {
                // The mutable tunnel config wraps the live one created just above, so this block
                // must stay after it.
                MutableTunnelConfig = TunnelServiceMonitor.IsInstalled ? new MutableTunnelConfig(LiveTunnelConfig, TunnelServiceMonitor) : null;
                container.RegisterSingletonInstance(typeof(IMutableTunnelConfig), MutableTunnelConfig);
            }
            else
            {
                MutableTunnelConfig = container.Resolve<IMutableTunnelConfig>();
            }

            // The help-desk monitor must exist before LiveHelpDeskConfig and MutableHelpDeskConfig
            // are built further down.
            if (!container.IsRegistered<IHelpDeskServiceMonitor>())
            {
                ServiceMonitor = new HelpDeskServiceMonitor(EventAggregator);
                container.RegisterSingletonInstance(typeof(IHelpDeskServiceMonitor), ServiceMonitor);
            }
            else
            {
                ServiceMonitor = container.Resolve<IHelpDeskServiceMonitor>();
            }

            if (!container.IsRegistered<IAgentServiceMonitor>())
            {
                AgentServiceMonitor = new AgentServiceMonitor(EventAggregator);
                container.RegisterSingletonInstance(typeof(IAgentServiceMonitor), AgentServiceMonitor);
            }
            else
            {
                AgentServiceMonitor = container.Resolve<IAgentServiceMonitor>();
            }

            if (!container.IsRegistered<ILocationServiceMonitor>())
            {
                LocationServiceMonitor = new LocationServiceMonitor(EventAggregator);
                container.RegisterSingletonInstance(typeof(ILocationServiceMonitor), LocationServiceMonitor);
            }
            else
            {
                LocationServiceMonitor = container.Resolve<ILocationServiceMonitor>();
            }
            
            // The encryption manager is created from the system database. It is registered and
            // also passed directly into both help-desk configs.
            EncryptionManager encryptionManager = EncryptionManager.CreateFromDatabase(systemDBConnectionString);
            container.RegisterInstance<IEncryptionManager>(encryptionManager);

            // Each of these providers gets the system database connection string as its
            // constructor argument. The read-only host provider is registered with a
            // container-controlled (singleton) lifetime.
            container.RegisterType<IHostDataProviderEx, HostDataProvider>(new InjectionConstructor(new InjectionParameter<string>(systemDBConnectionString)));
            container.RegisterType<IReadOnlyHostProvider, ReadOnlyHostProviderAdapter>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISettingsDataProvider, SettingsDataProvider>(new InjectionConstructor(systemDBConnectionString) );

            // The default encryption key is fetched once, here. The same key object is injected
            // into every DefaultConfigurationProvider resolved later.
            IEncryptionKey key = encryptionManager.GetEncryptionKey(EncryptionKeyName.Default);
            // A PerResolveLifetimeManager gives one instance per resolve call. The remaining
            // constructor arguments are fixed at 1, null and null.
            container.RegisterType<IConfigurationProvider, DefaultConfigurationProvider>(
                new PerResolveLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<ISettingsDataProvider>(),
                    new InjectionParameter<IEncryptionKey>(key),
                    new InjectionParameter<int?>(1),
                    new InjectionParameter<Guid?>(null),
                    new InjectionParameter<bool?>(null)));

            // Any resolve of ISessionService returns null.
            container.RegisterFactory<ISessionService>(_ => null);

            container.AddMobiControlIntegration(accountDatabaseConnection, insightDatabaseConnection);

            container.RegisterType<IDsClientCertificateDataProvider, DsClientCertificateDataProvider>(new InjectionConstructor(systemDBConnectionString));
            container.RegisterType<IDsClientCertificateProvider, DsClientCertificateProvider>();
            // Each resolve of ClaimsPrincipal returns the current thread's principal, or null when
            // that principal is not a ClaimsPrincipal.
            container.RegisterFactory(typeof(ClaimsPrincipal), c => Thread.CurrentPrincipal as ClaimsPrincipal);
            container.RegisterType<IMessenger,DummyMessenger>();
            // The named predicate answers true for every identity.
            container.RegisterFactory<Func<IIdentity, Task<bool>>>("IsSystemAdminFunc", y => new Func<IIdentity, Task<bool>>(_ => Task.FromResult(true)));
            container.ConfigureCacheStorage("ApiClients", TimeSpan.FromMinutes(10), useSlidingExpiry: true);
            // Resolved after ConfigureCacheStorage("ApiClients", ...) so the named instance
            // exists. This one cache, with a 10-minute sliding expiry (useSlidingExpiry: true),
            // is shared by the three static Cache fields below.
            ICacheStorage cacheStorage = container.Resolve<ICacheStorage>("ApiClients");
            DatabaseSettingsVerification.Cache = cacheStorage;
            WorkflowConfigurationsViewModel.Cache = cacheStorage;
            DorriRoServiceSettingsViewModel.Cache = cacheStorage;

            // Both providers become null when they are not registered, and the help-desk configs
            // below then receive null for them.
            IMcConnectionsProvider mcConnectionProvider = container.IsRegistered<IMcConnectionsProvider>() ? container.Resolve<IMcConnectionsProvider>() : null;
            ISettingsDataProvider settingsDataProvider = container.IsRegistered<ISettingsDataProvider>() ? container.Resolve<ISettingsDataProvider>() : null;
            // These two are resolved without a check because they were registered a few lines
            // above.
            IDsClientCertificateDataProvider dataProvider = container.Resolve<IDsClientCertificateDataProvider>();
            IDsClientCertificateProvider provider = container.Resolve<IDsClientCertificateProvider>();

            // The live help-desk config gets the monitor, the providers and the encryption manager
            // that were built earlier in this method.
            if (!container.IsRegistered<ILiveHelpDeskConfig>())
            {
                LiveConfig = new LiveHelpDeskConfig(ServiceMonitor, mcConnectionProvider, dataProvider, provider, settingsDataProvider, encryptionManager);
                container.RegisterSingletonInstance(typeof(ILiveHelpDeskConfig), LiveConfig);
            }
            else
            {
                LiveConfig = container.Resolve<ILiveHelpDeskConfig>();
            }

            if (!container.IsRegistered<IMutableHelpDeskConfig>())
            {
                // The mutable config also receives LiveTunnelConfig, which may be null when the
                // tunnel service is absent.
                MutableConfig = new MutableHelpDeskConfig(LiveConfig, ServiceMonitor, LiveTunnelConfig, mcConnectionProvider, dataProvider, provider, settingsDataProvider, encryptionManager);
                container.RegisterSingletonInstance(typeof(IMutableHelpDeskConfig), MutableConfig);
            }
            else
            {
                MutableConfig = container.Resolve<IMutableHelpDeskConfig>();
            }

            if (!container.IsRegistered<ILiveAgentServiceConfig>())
            {
                LiveAgentServiceConfig = new LiveAgentServiceConfig(AgentServiceMonitor);
                container.RegisterSingletonInstance(typeof(ILiveAgentServiceConfig), LiveAgentServiceConfig);
            }
            else
            {
                LiveAgentServiceConfig = container.Resolve<ILiveAgentServiceConfig>();
            }
            if (!container.IsRegistered<ILiveTracerConfig>())
            {
                LiveTracerConfig = new LiveTracerConfig();
                container.RegisterSingletonInstance(typeof(ILiveTracerConfig), LiveTracerConfig);
            }
            else
            {
                LiveTracerConfig = container.Resolve<ILiveTracerConfig>();
            }

            // Both repositories are resolved once and shared by the live and mutable location
            // configs below.
            IDataProviderEndpointsRepository dataProviderEndpointsRepository = container.Resolve<IDataProviderEndpointsRepository>();
            IServiceInstanceRepository serviceInstanceRepository = container.Resolve<IServiceInstanceRepository>();

            if (!container.IsRegistered<ILiveLocationServiceConfig>())
            {
                LiveLocationServiceConfig = new LiveLocationServiceConfig(LocationServiceMonitor, dataProviderEndpointsRepository, serviceInstanceRepository);
                container.RegisterSingletonInstance(typeof(ILiveLocationServiceConfig), LiveLocationServiceConfig);
            }
            else
            {
                LiveLocationServiceConfig = container.Resolve<ILiveLocationServiceConfig>();
            }

            // The mutable agent and tracer configs wrap the live instances obtained just above.
            if (!container.IsRegistered<IMutableAgentServiceConfig>())
            {
                MutableAgentServiceConfig = new MutableAgentServiceConfig(AgentServiceMonitor,LiveAgentServiceConfig);
                container.RegisterSingletonInstance(typeof(IMutableAgentServiceConfig), MutableAgentServiceConfig);
            }
            else
            {
                MutableAgentServiceConfig = container.Resolve<IMutableAgentServiceConfig>();
            }
            if (!container.IsRegistered<IMutableTracerConfig>())
            {
                MutableTracerConfig = new MutableTracerConfig(LiveTracerConfig);
                container.RegisterSingletonInstance(typeof(IMutableTracerConfig), MutableTracerConfig);
            }
            else
            {
                MutableTracerConfig = container.Resolve<IMutableTracerConfig>();
            }

            if (!container.IsRegistered<IMutableLocationServiceConfig>())
            {
                MutableLocationServiceConfig = new MutableLocationServiceConfig(LocationServiceMonitor, LiveLocationServiceConfig, dataProviderEndpointsRepository, serviceInstanceRepository);
                container.RegisterSingletonInstance(typeof(IMutableLocationServiceConfig), MutableLocationServiceConfig);
            }
            else
            {
                MutableLocationServiceConfig = container.Resolve<IMutableLocationServiceConfig>();
            }

            // The certificate providers are registered only when they are absent and are not
            // stored on the module. Each one wraps MutableConfig, plus the agent or location
            // config where that provider needs it.
            if (!container.IsRegistered<IHelpdeskCertificateProvider>())
            {
                container.RegisterSingletonInstance(typeof(IHelpdeskCertificateProvider), new HelpdeskCertificateProvider(MutableConfig));
            }

            if (!container.IsRegistered<IAgentCertificateProvider>())
            {
                container.RegisterSingletonInstance(typeof(IAgentCertificateProvider), new AgentCertificateProvider(MutableAgentServiceConfig,MutableConfig));
            }

            if (!container.IsRegistered<ILocationServiceCertificateProvider>())
            {
                container.RegisterSingletonInstance(typeof(ILocationServiceCertificateProvider), new LocationServiceCertificateProvider(MutableLocationServiceConfig,MutableConfig));
            }
            if (!container.IsRegistered<HttpClient>("LocationServiceClient"))
            {
                // Resolving the named "LocationServiceClient" runs this factory, which constructs
                // a new HttpClient.
                container.RegisterFactory<HttpClient>("LocationServiceClient", c => new HttpClient());
            }
        }

        /// <summary>
        /// Returns true when the configuration save step finished, even if a later restart failed.
        /// A failed restart is shown as a warning, and a failed save as an error.
        /// </summary>
        protected override bool OnSave()
        {
            // restartRequired1 means the help-desk, tunnel and agent services must be restarted.
            // restartRequired2 means only the location service must be restarted.
            bool restartRequired1 = MutableConfig.IsMainConfigDirty || MutableAgentServiceConfig.IsDirty || MutableLocationServiceConfig.ShouldRestartAllServices;
            bool restartRequired2 = MutableLocationServiceConfig.IsDirty;
            // The 100 percent is split across the save step plus each restart step. Both flags set
            // gives 100/3 = 33. One flag set gives 50. Neither set gives 100.
            int percentPerStep = 100 / (1 + (restartRequired1 ? 1 : 0) + (restartRequired2 ? 1 : 0));

            // This is a step counter: the save step is 1, so the first restart step becomes 2
            // after the pre-increment. Both flags set gives steps at 33, 66 and then the fixed
            // 100. Only restartRequired1 gives 50 then 2*50 = 100.
            int restartServices = 1;

            // The port notice is shown before any saving, by comparing the edited port with the
            // live one.
            if (MutableConfig.HttpsPort != LiveConfig.HttpsPort)
            {
                MessageBox.Show(Application.Current.MainWindow, Resources.Info_Port_Changed, Resources.Info, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            List<ProgressAction> progressActions = new List<ProgressAction>
            {
                new ProgressAction
                {
                    Status = Resources.Progress_Status_Saving_Config,
                    Action = SaveConfiguration,
                    NextProgressStep = percentPerStep
                }
            };

            // The first restart step is added before the location step, so the shared services
            // restart before the location service.
            if (restartRequired1)
            {
                progressActions.Add(new ProgressAction
                {
                    Status = Resources.Progress_Status_Restarting_Service,
                    Action = RestartServices,
                    NextProgressStep = (++restartServices) * percentPerStep
                });
            }

            if (restartRequired2)
            {
                progressActions.Add(new ProgressAction
                {
                    Status = Resources.Progress_Status_Restarting_Service,
                    Action = () =>
                    {
                        // The dirty flag is cleared only after the restart returns. If the restart
                        // throws, the flag stays set.
                        RestartService(LocationServiceMonitor);
                        MutableLocationServiceConfig.LocalSettingsIsDirty = false;
                    },
                    NextProgressStep = 100  // We have to always specify 100 for the last item in the progress actions that actually runs.
                });
            }

            // The actions run in list order inside the progress window. The result reports how far
            // progress got and any error that was raised.
            ProgressResult progressResult = ProgressWindow.ShowProgress(Resources.Save_Progress_Title, progressActions.ToArray());
            // Success means progress reached at least the save step's value. For example, with
            // both restarts pending, a failure during the location restart leaves progress at 66
            // or more, which is still at least 33.
            bool success = progressResult.Progress >= progressActions[0].NextProgressStep;

            if (progressResult.Error != null)
            {
                MessageBox.Show(Application.Current.MainWindow, FormatException(progressResult.Error),
                    success ? Resources.Warning : Resources.Error,
                    MessageBoxButton.OK,
                    success ? MessageBoxImage.Warning : MessageBoxImage.Error);
            }

            return success;
        }

        /// <summary>
        /// Joins the exception message with its inner message, one level deep. For example, "Save
        /// failed" with inner "Access denied" gives "Save failed Access denied". When the inner
        /// message equals the outer message, ignoring case, only the outer one is returned.
        /// </summary>
        protected static string FormatException(Exception e)
        {
            string message = e.Message;
            if (e.InnerException != null && !e.InnerException.Message.Equals(message, StringComparison.OrdinalIgnoreCase))
            {
                message = message + " " + e.InnerException.Message;
            }
            return message;
        }

        /// <summary>
        /// Saves in a fixed order. The main config is saved first so that its HttpsPort can be
        /// copied into the agent config before that config saves. Every other config is
        /// null-checked because it may be absent.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                MutableConfig.Save();
                MutableTunnelConfig?.Save();
                MutableAgentServiceConfig?.SetDorriRoPortNumber(MutableConfig.HttpsPort);
                MutableAgentServiceConfig?.Save();
                MutableTracerConfig?.Save();
                MutableLocationServiceConfig?.Save();
            }
            catch (Exception e)
            {
                Log.Error(Resources.Error_Save_Config_Failed, e);
                // The original exception is kept as the inner exception, so FormatException can
                // show its message after the save-failed text.
                throw new InvalidOperationException(Resources.Error_Save_Config_Failed, e);
            }
        }

        /// <summary>
        /// Restarts three services in sequence, and any throw stops the rest. The location service
        /// is not restarted here.
        /// </summary>
        private void RestartServices()
        {
            RestartService(ServiceMonitor);
            RestartService(TunnelServiceMonitor);
            RestartService(AgentServiceMonitor);
            // Cleared only after all three restarts return without throwing, so a failed run still
            // asks for a full restart on the next save.
            MutableLocationServiceConfig.ShouldRestartAllServices = false;
        }

        /// <summary>
        /// Starts a stopped service or restarts a running one, then blocks until a matching
        /// completion event arrives or the timeout expires. A service that is not installed is
        /// skipped silently.
        /// </summary>
        private void RestartService(IServiceMonitor serviceMonitor)
        {
            _ = serviceMonitor ?? throw new ArgumentNullException(nameof(serviceMonitor));

            if (serviceMonitor.IsInstalled)
            {
                // If the service can neither start nor restart, the method throws the
                // invalid-state error instead of waiting.
                if (serviceMonitor.CanStartService || serviceMonitor.CanRestartService)
                {
                    // This starts as true, so the result counts as failed unless a matching event
                    // reports success.
                    bool stateChangeFailed = true;
                    object lockObject = new object();
                    // The handler runs on the publishing thread. It records the outcome and then
                    // pulses the waiting thread.
                    Action<ServiceStatusEvent> statusAction = evt =>
                    {
                        // The start and restart calls pass this module as the token, so only
                        // completions of this module's own requests are accepted.
                        if (evt.RequestToken == this)
                        {
                            stateChangeFailed = evt.Failed;
                            lock (lockObject)
                            {
                                Monitor.PulseAll(lockObject);
                            }
                        }
                    };

                    ServiceStateChangeCompletedEvent eventObject = EventAggregator.GetEvent<ServiceStateChangeCompletedEvent>();
                    // The filter limits delivery to events whose ServiceName matches this monitor,
                    // compared case-insensitively.
                    eventObject.Subscribe(statusAction, ThreadOption.PublisherThread, false, evt => evt.ServiceName.Equals(serviceMonitor.ServiceName, StringComparison.OrdinalIgnoreCase));
                    bool timedout = false;
                    // The lock is held from the start request until Wait. A completion published
                    // on another thread therefore blocks at its own lock until Wait releases it,
                    // so the pulse is not lost.
                    lock (lockObject)
                    {
                        // If the service can start, it is started. Otherwise it is restarted.
                        if (serviceMonitor.CanStartService)
                        {
                            serviceMonitor.StartService(this);
                        }
                        else
                        {
                            serviceMonitor.RestartService(this);
                        }

                        try
                        {
                            // Monitor.Wait returns false after ServiceStateChangeTimeout
                            // milliseconds with no pulse. An interrupt leaves timedout false, so
                            // stateChangeFailed decides the result.
                            timedout = !Monitor.Wait(lockObject, ServiceStateChangeTimeout);
                        }
                        catch (ThreadInterruptedException)
                        {
                        }
                    }
                    // The handler is removed before any exception is thrown, so it does not
                    // receive events from later calls.
                    eventObject.Unsubscribe(statusAction);

                    // A timeout is reported before a failed state change is checked. After a
                    // timeout, stateChangeFailed is usually still its initial true.
                    if (timedout)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Service_Timeout, serviceMonitor.ServiceName));
                    }
                    if (stateChangeFailed)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Start_Service_Failed, serviceMonitor.ServiceName));
                    }
                }
                else
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Service_Invalid_State, serviceMonitor.ServiceName));
                }
            }
        }
    }
}
