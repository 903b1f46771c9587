/*
 * Loads and saves the help desk host configuration by combining an executable configuration file,
 * registry values and parameters stored in the main database. The constructor stores its
 * providers, fetches the host encryption key and calls Load. Load reads the configuration file
 * first, because feature toggle checks and connection string lookups in the later steps read
 * sections from the resulting _config. Registry database settings then replace any settings
 * derived from connection strings, and the client certificate details are filled in by a
 * background task after Load returns. The internal Update methods write edited ports, proxy,
 * storage and chat settings back to the registry, the main database and the database of each
 * listed MC connection.
 */
using log4net;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using Dratavo.Cryptography;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.MobiControl.Providers;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.SelfHost.Configuration;
using Dratavo.DorriRo.Site.Portals.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    /// <summary>
    /// Help Desk configuration model
    /// </summary>
    /// <seealso cref="IHelpDeskConfigModel" />
    public abstract class HelpDeskConfigModel : IHelpDeskConfigModel
    {
        /// <summary>
        /// REST API name for the 'MobiControl'
        /// </summary>
        public const string MobiControlRestApiName = "mobiControlRestApi";

        /// <summary>
        /// REST API name for the 'License'
        /// </summary>
        public const string DratavoLicenseRestApiName = "dratavoLicenseRestApi";

        /// <summary>
        /// REST API name for the 'Usage Collecting'
        /// </summary>
        public const string UsageCollectingRestApiName = "usageCollectingRestApi";

        /// <summary>
        /// REST API name for the 'Account'
        /// </summary>
        public const string AccountServiceRestApiName = "accountRestApi";

        /// <summary>
        /// REST API name for the 'Email'
        /// </summary>
        public const string EmailServiceRestApiName = "emailRestApi";

        /// <summary>
        /// REST API name for the 'RemoteControl'
        /// </summary>
        public const string RemoteControlServiceRestApiName = "remoteControlRestApi";

        /// <summary>
        /// REST API name for the 'System'
        /// </summary>
        public const string SystemServiceRestApiName = "systemRestApi";

        /// <summary>
        /// REST API name for the 'CloudApiKey'
        /// </summary>
        public const string CloudApiKeyRestApiName = "cloudApiKeyRestApi";

        /// <summary>
        /// Connection string name looked up in Config to reach the database where
        /// UpdateMobiControlDatabase writes the API client redirect port.
        /// </summary>
        internal const string MobiControlDefaultDatabaseName = "MobiControlDB";
        /// <summary>
        /// Marker checked by EncryptValue and DecryptValue; when a value starts with it, the
        /// characters after it are decoded with SimpleEncoder.
        /// </summary>
        private const string EncodingPrefixOld = "$1$";
        /// <summary>
        /// Connection string name for the main database. Every database read and every Update
        /// method here looks it up, then returns early or logs when it is missing.
        /// </summary>
        private const string DorriRoDefaultDatabaseName = "SystemDatabaseConnection";

        /// <summary>
        /// Maps service configuration names to REST API configuration names. Callers see it only
        /// through ServiceNameToRestApiNameMap, which returns a toggle-filtered copy, so this
        /// shared static map is not changed.
        /// </summary>
        private static IReadOnlyDictionary<string, string> ServiceConfigToRestApiConfigMap = new Dictionary<string, string>
        {
            { "system", SystemServiceRestApiName },
            { "account", AccountServiceRestApiName },
            { "ticket", "ticketsRestApi" },
            { "reports", "reportsRestApi" },
            { "reportSchedule", "reportScheduleRestApi" },
            { "device", "deviceRestApi" },
            { "reporter", "reportersRestApi" },
            { "activity", "activitiesRestApi" },
            { "attachment", "attachmentsRestApi" },
            { "search", "searchRestApi" },
            { "email", EmailServiceRestApiName },
            { "workflow", "workflowRestApi" },
            { "history", "historyRestApi" },
            { "watcher", "watcherRestApi" },
            { "userInfo", "userInfoRestApi" },
            { "privacy", "privacyRestApi" },
            { "group", "groupRestApi" },
            { "remoteControl", RemoteControlServiceRestApiName },
            { "notification", "notificationRestApi" },
            { "snapshot", "snapshotRestApi" },
            { "signalr", "signalrRestApi" },
            { "devicewatcher", "deviceWatcherRestApi" },
            { "calendar", "calendarRestApi" },
            { "export", "exportRestApi" },
            { "deviceAnalysis", "deviceAnalysisRestApi" },
            { "mellerex", "mellerexRestApi" }
        };

        /// <summary>
        /// Maps service names to the database names each service uses. Some services share
        /// databases: userInfo and reporter both map to Reporter, and each of the report-related
        /// services maps to two databases.
        /// </summary>
        private static IReadOnlyDictionary<string, string[]> ServiceNameDatabasesMap = new Dictionary<string, string[]>
        {
            { "account", new[] { "Account" } },
            { "activity", new[] { "Activity" } },
            { "attachment", new[] { "Attachment" } },
            { "device", new[] { "Device" } },
            { "deviceWatcher", new[] { "DeviceWatcher" } },
            { "email", new[] { "Email" } },
            { "group", new[] { "Group" } },
            { "history", new[] { "History" } },
            { "notification", new[] { "Notification" } },
            { "remoteControl", new[] { "RemoteControl" } },
            { "reporter", new[] { "Reporter" } },
            { "userInfo", new[] { "Reporter" } },
            { "search", new[] { "Search" } },
            { "snapshot", new[] { "Snapshot" } },
            { "system", new[] { "System" } },
            { "ticket", new[] { "Ticket" } },
            { "reports", new[] { "DataWarehouse", "Cook" } },
            { "reportSchedule", new[] { "DataWarehouse", "Cook" } },
            { "watcher", new[] { "Watcher" } },
            { "workflow", new[] { "Workflow" } },
            { "calendar", new[] { "Calendar" } },
            { "deviceAnalysis", new[] { "DataWarehouse", "Cook" } },
            { "mellerex", new[] { "Mellerex" } }
        };

        /// <summary>
        /// Holds registry value names, not values. TryReadRegistryDatabaseSettings and
        /// SaveRegistryDatabaseSettings use each field as the key name for the matching
        /// DatabaseSettingsModel property.
        /// </summary>
        internal class RegistryDatabaseSettings
        {
            public string ServerName;
            public string UseWindowsAuthentication;
            public string Username;
            public string Password;
            public string UseSingleDatabase;
            public string Prefix;
        }

        private readonly ISettingsDataProvider _settingsDataProvider;
        /// <summary>
        /// Key used by EncryptValue and DecryptValue for registry strings. It must be set before
        /// Load runs, because ReadRegistry decrypts the stored database credentials with it.
        /// </summary>
        private readonly IEncryptionKey _hostEncryptionKey;
        /// <summary>
        /// Supplies the AES256 key used for the storage folder password and the client certificate
        /// blob. This key is separate from _hostEncryptionKey.
        /// </summary>
        private readonly IEncryptionManager _encryptionManager;
        private readonly IMcConnectionsProvider _mcConnectionsProvider;
        private readonly IDsClientCertificateDataProvider _dsClientCertificateDataProvider;
        private readonly IDsClientCertificateProvider _dsClientCertificateProvider;
        /// <summary>
        /// Set by ReadConfig. Every section property and every feature toggle check reads from it,
        /// so it has to be loaded before anything else in Load runs.
        /// </summary>
        private System.Configuration.Configuration _config;
        /// <summary>
        /// Registry value names for the database settings. The read in ReadRegistry and the write
        /// in UpdateRegistry share this instance, so both use the same keys.
        /// </summary>
        private readonly RegistryDatabaseSettings AssistRegistryDatabaseSettings = new RegistryDatabaseSettings
        {
            ServerName = "ValraNixDatabaseAddress",
            UseWindowsAuthentication = "ValraNixDatabaseIntegratedSecurity",
            Username = "ValraNixDatabaseUserName",
            Password = "ValraNixDatabasePassword",
            UseSingleDatabase = "SADBMode",
            Prefix = "SADBNamePrefix",
        };

        /// <summary>
        /// Calls Load at the end, so every dependency and _hostEncryptionKey must be assigned
        /// first. An exception from Load, such as File.ReadAllText failing on the logging file,
        /// escapes the constructor.
        /// </summary>
        protected HelpDeskConfigModel(
            ILog log,
            IHelpDeskServiceMonitor serviceMonitor,
            IMcConnectionsProvider mcConnectionsProvider,
            IDsClientCertificateDataProvider dsClientCertificateDataProvider,
            IDsClientCertificateProvider dsClientCertificateProvider,
            ISettingsDataProvider settingsDataProvider,
            IEncryptionManager encryptionManager)
        {
            Log = log;
            ServiceMonitor = serviceMonitor;
            _mcConnectionsProvider = mcConnectionsProvider;
            _dsClientCertificateDataProvider = dsClientCertificateDataProvider;
            _dsClientCertificateProvider = dsClientCertificateProvider;
            _settingsDataProvider = settingsDataProvider;
            _encryptionManager = encryptionManager;
            // The host key is fetched once here and reused for all registry encryption and
            // decryption done by this instance.
            _hostEncryptionKey = EncryptionManager.GetHostEncryptionKey();

            Load();
        }

        /// <summary>
        /// Path of the log4net XML file read by ReadLoggingConfig. A relative entry is resolved
        /// against the service executable's folder when that path is known.
        /// </summary>
        protected string LogConfigFilePath { get; private set; }

        protected ILog Log { get; private set; }

        /// <summary>
        /// Its ServiceExePath decides which configuration file ReadConfig opens and where
        /// ReadLoggingConfig looks for the logging file.
        /// </summary>
        protected IHelpDeskServiceMonitor ServiceMonitor { get; private set; }

        /// <summary>
        /// Gets the service name to REST API name map.
        /// </summary>
        public IReadOnlyDictionary<string, string> ServiceNameToRestApiNameMap
        {
            // Builds a new filtered dictionary on every get. Toggle values in the loaded
            // configuration therefore take effect here, and callers may modify the result without
            // touching the static map.
            get { return FeatureToggleServicesFilter(ServiceConfigToRestApiConfigMap); }
        }

        /// <summary>
        /// Gets the service name to Databases map.
        /// </summary>
        public static IReadOnlyDictionary<string, string[]> ServiceNameToDatabaseMap
        {
            get { return ServiceNameDatabasesMap; }
        }

        /// <summary>
        /// Gets the connection string name to Databases map.
        /// </summary>
        public static IReadOnlyDictionary<string, string> ConnectionStringNameToDatabaseMap
        {
            get { return DefaultConnectionStringBuilder.ConnectionStringNameToDatabaseMap; }
        }

        /// <summary>
        /// Gets the analytics connection string name to Databases map.
        /// </summary>
        public static IReadOnlyDictionary<string, string> AnalyticsConnectionStringNameToDatabaseMap
        {
            get { return DefaultConnectionStringBuilder.AnalyticsConnectionStringNameToDatabaseMap; }
        }

        /// <summary>
        /// Gets the database settings.
        /// </summary>
        /// <value>
        /// The database settings.
        /// </value>
        public DatabaseSettingsModel DatabaseSettings { get; set; }

        /// <summary>
        /// Gets the connect XML settings.
        /// </summary>
        /// <value>
        /// The config XML settings.
        /// </value>
        public System.Configuration.Configuration Config
        {
          get
          {
            return _config;
          }
        }

        /// <summary>
        /// Gets the communication micro services.
        /// </summary>
        /// <value>
        /// The micro services.
        /// </value>
        public ServiceConfigCollection MicroServices
        {
            // Each section property reads from _config on every call, so it reflects whichever
            // file ReadConfig opened last. The cast throws if the section in that file is declared
            // with a different type.
            get { return (ServiceConfigCollection)_config.GetSection("services"); }
        }

        /// <summary>
        /// Gets the communication rest apis.
        /// </summary>
        /// <value>
        /// The rest apis.
        /// </value>
        public RestApiConfigCollection RestApis
        {
            get { return (RestApiConfigCollection)_config.GetSection("restApis"); }
        }

        /// <summary>
        /// Gets or sets the HTTPS port.
        /// </summary>
        /// <value>The HTTPS port.</value>
		public int HttpsPort { get; set; }

        /// <summary>
        /// Gets the messaging configuration.
        /// </summary>
        /// <value>
        /// The messaging configuration.
        /// </value>
        public Dratavo.DorriRo.Framework.Messaging.Configuration.MessagingConfigSection MessagingConfig
        {
            get { return (Dratavo.DorriRo.Framework.Messaging.Configuration.MessagingConfigSection)_config.GetSection("messaging"); }
        }

        /// <summary>
        /// Gets the file server configuration.
        /// </summary>
        /// <value>
        /// The file server configuration.
        /// </value>
        public FileServerConfigSection FileServerConfig
        {
            get { return (FileServerConfigSection)_config.GetSection("saFileServer"); }
        }

        /// <summary>
        /// Gets the ssp server configuration.
        /// </summary>
        /// <value>
        /// The ssp server configuration.
        /// </value>
        public FileServerConfigSection SspServerConfig
        {
            get { return (FileServerConfigSection)_config.GetSection("saSSPServer"); }
        }

        /// <summary>
        /// Gets the api documentation server configuration.
        /// </summary>
        /// <value>
        /// The api server documentation configuration.
        /// </value>
        public FileServerConfigSection ApiDocumentationServerConfig
        {
            get { return (FileServerConfigSection)_config.GetSection("saApiDocumentationServer"); }
        }

        /// <summary>
        /// Gets the communication OAuth settings.
        /// </summary>
        /// <value>
        /// The communication OAuth settings.
        /// </value>
        public OAuthConfigSection OAuthConfig
        {
            get { return (OAuthConfigSection)_config.GetSection("oAuthConfig"); }
        }

        /// <summary>
        /// Gets the connection strings from configuration settings.
        /// </summary>
        /// <value>
        /// The connection strings.
        /// </value>
        public ConnectionStringsSection ConnectionStringsConfig
        {
            get { return _config.ConnectionStrings; }
        }

        /// <summary>
        /// Parsed log4net configuration document, set by ReadLoggingConfig from LogConfigFilePath.
        /// </summary>
        public XDocument LoggingConfig { get; private set; }

        /// <summary>
        /// Fully qualified domain name of a host machine
        /// </summary>
        public string FullyQualifiedDomainName
        {
            get
            {
                // Opens the registry view that matches the operating system's bitness, so a 32-bit
                // process still reads the 64-bit hive on a 64-bit system.
                var viewMode = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, viewMode);
                using var key = baseKey.OpenSubKey(@"SOFTWARE\DRATAVO\ValraNix");

                // The registry is read on every get. When the key or its FQDN value is missing or
                // empty, the DNS host name of this machine is returned instead.
                if (key != null)
                {
                    var fqdn = (string)key.GetValue("FQDN");

                    if (!string.IsNullOrEmpty(fqdn))
                    {
                        return fqdn;
                    }
                }

                //Default FQDN value of a host machine
                return Dns.GetHostEntry(Environment.MachineName).HostName;
            }
        }

        /// <summary>
        /// Gets or sets the DSCP port.
        /// </summary>
        /// <value>The DSCP port.</value>
        public int CommPort { get; set; }

        /// <summary>
        /// Gets a value indicating whether the analytics app is installed.
        /// </summary>
        /// <value>A value indicating whether the analytics app is installed.</value>
        public bool IsAnalyticsAppInstalled { get; private set; }

        /// <summary>
        /// Gets or sets the chat admin disabled flag.
        /// </summary>
        public bool ChatAdminDisabled { get; set; }

        /// <summary>
        /// Gets or sets the global proxy configuration.
        /// </summary>
        /// <value>
        /// The global proxy configuration.
        /// </value>
        public ProxySettings GlobalProxyConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the storage folder details
        /// </summary>
        public StorageFolderDetailsModel StorageFolderDetails { get; set; }

        /// <summary>
        /// Gets the FeatureToggleConfigCollection
        /// </summary>
        public FeatureToggleConfigCollection FeatureToggles
        {
          get
          {
            return (FeatureToggleConfigCollection)this._config.GetSection("featureToggles");
          }
        }

        /// <summary>
        /// Gets or sets the DS client certificate details.
        /// </summary>
        public DsClientCertificateDetailsModel DsClientCertificateDetails { get; set; }

        /// <summary>
        /// Set port number in the service configuration.
        /// </summary>
        /// <param name="port">The port number.</param>
        public virtual void SetPortNumber(int port)
        {
            // Moves every locally hosted endpoint to one port: the three file server sections,
            // each microservice, and each REST API except the four named below, which keep their
            // configured ports. The changes go to the section objects held by _config; this method
            // does not save the file.
            HttpsPort = port;
            FileServerConfig.Port = port;
            SspServerConfig.Port = port;
            ApiDocumentationServerConfig.Port = port;

            foreach (var service in MicroServices)
            {
                service.Port = port;
            }

            foreach (var api in RestApis)
            {
                // Names are compared ignoring case.
                if (
                    !api.Name.Equals(MobiControlRestApiName, StringComparison.OrdinalIgnoreCase) &&
                    !api.Name.Equals(DratavoLicenseRestApiName, StringComparison.OrdinalIgnoreCase) &&
                    !api.Name.Equals(CloudApiKeyRestApiName, StringComparison.OrdinalIgnoreCase) &&
                    !api.Name.Equals(UsageCollectingRestApiName, StringComparison.OrdinalIgnoreCase))
                {
                    api.PortNumber = port;
                }
            }
        }

        /// <summary>
        /// Gets the hosted service URI.
        /// </summary>
        /// <param name="section">The service.</param>
        /// <param name="fqdn">if set to <c>true</c> use FQDN.</param>
        /// <returns>Service URI to hosted on this machine.</returns>
        public string GetHostedServiceUri(ServiceConfigSection section, bool fqdn)
        {
            ArgumentNullException.ThrowIfNull(section, nameof(section));
            var hostname = "localhost";

            // FullyQualifiedDomainName reads the registry, or falls back to DNS, on each access,
            // so the check and the assignment query it twice.
            if (fqdn && !string.IsNullOrEmpty(FullyQualifiedDomainName))
            {
                hostname = FullyQualifiedDomainName;
            }
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "https://{0}:{1}/{2}", hostname, section.Port, section.EndPoint.Split(',').First());
        }

        /// <summary>
        /// Load configuration from XML file.
        /// </summary>
        public void Load()
        {
            // ReadConfig must come first because the later steps read connection strings and
            // feature toggles from _config. ReadRegistry must follow it so registry database
            // settings override those derived from connection strings.
            ReadConfig();
            ReadRegistry();
            ReadLoggingConfig();
            ReadGlobalProxyConfig();
            ReadChatAdminDisabled();
            ReadStorageFolderSettings();
            // Started without being awaited, so Load returns before DsClientCertificateDetails is
            // filled, and readers may see null until the task completes.
            Task.Run(ReadDsClientCertificateDetails);
        }

        /// <summary>
        /// Checks if toggle is enabled.
        /// </summary>
        protected bool IsToggleEnabled(string toggleName)
        {
            // A toggle missing from the featureToggles section counts as enabled. Only an entry
            // whose Id matches exactly (ordinal, case-sensitive comparison) can disable it.
            var isEnabled = true;
            var toggle = FeatureToggles.Toggles.FirstOrDefault(x => x.Id == toggleName);

            if (toggle is not null)
            {
                isEnabled = toggle.IsEnabled;
            }

            return isEnabled;
        }

        private IReadOnlyDictionary<string, string> FeatureToggleServicesFilter(IReadOnlyDictionary<string, string> serviceConfigToRestApiConfigMap)
        {
            // Copies the map so the removals below never touch the shared static dictionary.
            // Remove does nothing for a key that is absent.
            var dict = new Dictionary<string, string>(serviceConfigToRestApiConfigMap.ToDictionary(x => x.Key, x=> x.Value));

            if (!IsToggleEnabled("SelfServiceHosting"))
            {
                dict.Remove("ssp");
            }

            // Calendar needs both Groups and AdvancedSla. For example, Groups on with AdvancedSla
            // off removes calendar. deviceAnalysis likewise needs both Insight and
            // InsightDatabase.
            if (!IsToggleEnabled("Groups") || !IsToggleEnabled("AdvancedSla"))
            {
                dict.Remove("calendar");
            }

            if (!IsToggleEnabled("ExportSnapshotPdf"))
            {
                dict.Remove("export");
            }

            if (!IsToggleEnabled("Insight") || !IsToggleEnabled("InsightDatabase"))
            {
                dict.Remove("deviceAnalysis");
            }

            return dict;
        }

        /// <summary>
        /// Read configuration settings from assembly configuration file.
        /// </summary>
        private void ReadConfig()
        {
            // With no service executable path, the current process's own configuration file is
            // opened. Otherwise the file that ConfigFileFinder locates for that executable is
            // mapped and opened.
            var serviceFileName = ServiceMonitor.ServiceExePath;
            if (string.IsNullOrEmpty(serviceFileName))
            {
                _config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            else
            {
                var configFilename = ConfigFileFinder.GetConfigPath(serviceFileName);
                var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilename };
                _config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            }

            var connectionStringsSection = ConnectionStringsConfig.ConnectionStrings;
            // Settings are derived from connection strings only when none exist yet, so a later
            // Load call keeps the settings already in memory. ReadRegistry may still replace them
            // afterwards.
            if (DatabaseSettings is null)
            {
                // Passes the System and Ticket entries to IsSingleDatabase to choose
                // single-database mode, then reads server and credential settings through the
                // System entry. If that read fails, DatabaseSettings stays null.
                var singleDatabase = DefaultConnectionStringBuilder.IsSingleDatabase(connectionStringsSection, "System", "Ticket");
                if (DefaultConnectionStringBuilder.TryReadConfigDatabaseSettings(
                    connectionStringsSection,
                    ConnectionStringNameToDatabaseMap,
                    "System",
                    singleDatabase,
                    out var settings))
                {
                    DatabaseSettings = settings;
                }
            }
        }

        /// <summary>
        /// Read logging configuration settings from log4net configuration file.
        /// </summary>
        private void ReadLoggingConfig()
        {
            // The setting comes from the current process's app settings, not from _config.
            // Path.Combine returns the second path unchanged when it is absolute, so only a
            // relative setting ends up under the service executable's folder.
            LogConfigFilePath = ConfigurationManager.AppSettings.Get("LogConfigFile");
            var serviceFileName = ServiceMonitor.ServiceExePath;
            if (!string.IsNullOrEmpty(serviceFileName))
            {
                LogConfigFilePath = Path.Combine(new FileInfo(serviceFileName).DirectoryName, LogConfigFilePath);
            }

            // There is no error handling here, so a missing or malformed file throws out of Load.
            var stringLoggingConfig = File.ReadAllText(LogConfigFilePath);
            LoggingConfig = XDocument.Parse(stringLoggingConfig);
        }

        private void ReadGlobalProxyConfig()
        {
            GlobalProxyConfiguration = new ProxySettings();
            // If the connection string entry is missing, the indexer returns null, and the empty
            // check below returns early. A default ProxySettings is assigned first, so a failed
            // read still leaves a non-null value.
            var connectionString = ConnectionStringsConfig?.ConnectionStrings[DorriRoDefaultDatabaseName]?.ConnectionString;

            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            try
            {
                // The global-proxy parameter holds JSON in the shape that
                // UpdateGlobalProxySettings writes with JsonSerializer.Serialize, so both methods
                // depend on the same ProxySettings layout.
                var proxy = DorriRoDataProvider.GetStringParameter(connectionString, "global-proxy");

                GlobalProxyConfiguration = JsonSerializer.Deserialize<ProxySettings>(proxy);
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to read global proxy config from DB", ex);
            }
        }

        private void ReadRegistry()
        {
            // These defaults apply when the registry has no usable value: 443 for HTTPS and 5492
            // for the comm port.
            HttpsPort = 443;
            if (RegistryHelper.Instance.TryReadPortFromRegistry("ValraNixHttpsPort", out var httpsPort))
            {
                HttpsPort = httpsPort;
            }

            CommPort = 5492;
            if (RegistryHelper.Instance.TryReadPortFromRegistry("ValraNixCommPort", out var commPort))
            {
                CommPort = commPort;
            }

            // When the registry read succeeds, its settings replace any that ReadConfig derived.
            if (TryReadRegistryDatabaseSettings(AssistRegistryDatabaseSettings, out var settings))
            {
                DatabaseSettings = settings;
            }

            // This is the same toggle that forces single-database mode in
            // TryReadRegistryDatabaseSettings.
            IsAnalyticsAppInstalled = IsToggleEnabled("InsightDatabase");
        }

        private bool TryReadRegistryDatabaseSettings(RegistryDatabaseSettings registryDatabaseSettings, out DatabaseSettingsModel settings)
        {
            // The result depends on where an exception occurs. One thrown while building the
            // initializer leaves settings null, so false is returned. One from the
            // UseSingleDatabase step comes after settings was assigned, so true is returned with
            // that flag not set.
            settings = null;
            try
            {
                settings = new DatabaseSettingsModel
                {
                    ServerName = RegistryHelper.Instance.LoadRegistryString(registryDatabaseSettings.ServerName),
                    UseWindowsAuthentication = RegistryHelper.Instance.LoadRegistryBooleanValue(registryDatabaseSettings.UseWindowsAuthentication),
                    Username = LoadRegistryEncryptedString(registryDatabaseSettings.Username),
                    Password = LoadRegistryEncryptedString(registryDatabaseSettings.Password),
                    Prefix = RegistryHelper.Instance.LoadRegistryString(registryDatabaseSettings.Prefix),
                };
                // The InsightDatabase toggle forces single-database mode whatever the registry
                // value is.
                settings.UseSingleDatabase = IsToggleEnabled("InsightDatabase")
                    || RegistryHelper.Instance.LoadRegistryBooleanValue(registryDatabaseSettings.UseSingleDatabase);
            }
            catch (Exception ex)
            {
                Log.Warn("Error reading registry database settings", ex);
            }

            return settings != null;
        }

        private void SaveRegistryDatabaseSettings(DatabaseSettingsModel databaseSettings, RegistryDatabaseSettings registryDatabaseSettings)
        {
            // The server and authentication writes are outside the try, so their failures
            // propagate to UpdateRegistry. Credential encryption or write failures are only
            // logged, and the remaining values are still saved.
            RegistryHelper.Instance.SaveRegistryString(databaseSettings.ServerName, registryDatabaseSettings.ServerName);
            RegistryHelper.Instance.SaveRegistryBooleanValue(databaseSettings.UseWindowsAuthentication, registryDatabaseSettings.UseWindowsAuthentication);
            try
            {
                SaveRegistryEncryptedString(databaseSettings.Username, registryDatabaseSettings.Username);
                SaveRegistryEncryptedString(databaseSettings.Password, registryDatabaseSettings.Password);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // Skipped when the toggle is on, because TryReadRegistryDatabaseSettings then forces
            // the mode on regardless of the stored value.
            if (!IsToggleEnabled("InsightDatabase"))
            {
                RegistryHelper.Instance.SaveRegistryBooleanValue(databaseSettings.UseSingleDatabase, registryDatabaseSettings.UseSingleDatabase);
            }
            RegistryHelper.Instance.SaveRegistryString(databaseSettings.Prefix, registryDatabaseSettings.Prefix);
        }

        /// <summary>
        /// Pairs with LoadRegistryEncryptedString. The stored text is whatever EncryptValue
        /// returns, which for null input is an encryption of the empty string.
        /// </summary>
        public void SaveRegistryEncryptedString(string value, string keyName)
        {
            var encrypted = EncryptValue(value);
            RegistryHelper.Instance.SaveRegistryString(encrypted, keyName);
        }

        /// <summary>
        /// As in DecryptValue, the stored text is returned unchanged when it is empty, plain or
        /// fails to decrypt.
        /// </summary>
        public string LoadRegistryEncryptedString(string keyName)
        {
            var encrypted = RegistryHelper.Instance.LoadRegistryString(keyName);
            return DecryptValue(encrypted);
        }

        /// <summary>
        /// Null becomes the empty string and is still encrypted. A value with the EncodingPrefixOld
        /// marker is first decoded, then re-encrypted with the host key. A value the host key
        /// already recognises is returned as is, so calling this twice does not encrypt twice.
        /// </summary>
        public string EncryptValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }

            if (value.StartsWith(EncodingPrefixOld, StringComparison.Ordinal))
            {
                value = SimpleEncoder.Decrypt(value.Substring(EncodingPrefixOld.Length), true);
            }

            if (_hostEncryptionKey.IsEncrypted(value))
            {
                return value;
            }

            return _hostEncryptionKey.Encrypt(value);
        }

        /// <summary>
        /// Returns null or empty input unchanged, decodes values with the EncodingPrefixOld marker,
        /// and decrypts values the host key recognises. On a decryption failure the error is logged
        /// and the input itself is returned, as is any value that matches neither form.
        /// </summary>
        public string DecryptValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.StartsWith(EncodingPrefixOld, StringComparison.Ordinal))
            {
                return SimpleEncoder.Decrypt(value.Substring(EncodingPrefixOld.Length), true);
            }

            if (_hostEncryptionKey.IsEncrypted(value))
            {
                try
                {
                    return _hostEncryptionKey.Decrypt(value);
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    Log.Error($"{nameof(HelpDeskConfigModel)}: Failed to decrypt string value: got cryptographic exception: {e.Message}");
                }
                catch (Exception e)
                {
                    Log.Error($"{nameof(HelpDeskConfigModel)}: Failed to decrypt string value: got exception: {e.Message}");
                }
            }

            return value;
        }

        private void ReadChatAdminDisabled()
        {
            // Any non-zero parameter value counts as disabled, for example the packed 7 that
            // UpdateChatAdminDisabled can write. A missing parameter reads as null and gives
            // false.
            var connectionString = (string)ConnectionStringsConfig?.ConnectionStrings[DorriRoDefaultDatabaseName]?.ConnectionString;
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            try
            {
                var value = DorriRoDataProvider.GetIntParameter(connectionString, "Mellerex.AdminDisabled");
                ChatAdminDisabled = value.HasValue && value.Value != 0;
            }
            catch (Exception e)
            {
                Log.Error("Failed to read 'chat admin disabled' config from DB", e);
            }
        }

        private void ReadStorageFolderSettings()
        {
            // A fresh model is assigned before any database access, so StorageFolderDetails is not
            // null after this runs. A failure partway through can leave only StorageFolder filled.
            StorageFolderDetails = new StorageFolderDetailsModel();
            var connectionString = ConnectionStringsConfig?.ConnectionStrings[DorriRoDefaultDatabaseName]?.ConnectionString;
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            try
            {
                DorriRoDataProvider.GetStorageParameters(
                    connectionString,
                    out var storageFolder,
                    out var userName,
                    out var encryptedPassword);
                StorageFolderDetails.StorageFolder = storageFolder;
                // Credentials count as enabled only when both the user name and the encrypted
                // password are present. The password is then decrypted with the AES256 key, the
                // same key UpdateStorageFolderConfiguration encrypts with.
                StorageFolderDetails.CredentialsEnabled = !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(encryptedPassword);
                if (StorageFolderDetails.CredentialsEnabled)
                {
                    var password = _encryptionManager.GetEncryptionKey(EncryptionKeyName.AES256).Decrypt(encryptedPassword);
                    StorageFolderDetails.UserName = userName;
                    StorageFolderDetails.Password = password;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to read Storage folder parameters from DB", e);
            }
        }

        private async Task ReadDsClientCertificateDetails()
        {
            // Reset first, so readers see null while the read is in progress or after it fails.
            DsClientCertificateDetails = null;
            var connectionString = (string)ConnectionStringsConfig?.ConnectionStrings[DorriRoDefaultDatabaseName]?.ConnectionString;
            if (string.IsNullOrEmpty(connectionString))
            {
                return;
            }

            DsClientCertificateDetailsData data;
            try
            {
                data = await _dsClientCertificateDataProvider.GetMobiControlClientCertificate();
            }
            catch (Exception e)
            {
                Log.Error("Failed to read DS client certificate data from DB", e);
                return;
            }

            if (data == null)
            {
                Log.Error("Failed to read DS client certificate data from DB: no data");
                return;
            }

            // CertData is hex text of an AES256-encrypted certificate. It is decoded to bytes,
            // decrypted and loaded, and only its thumbprint is kept.
            var rawCert = Convert.FromHexString(data.CertData);
            var cert = new X509Certificate2(
                _encryptionManager.GetEncryptionKey(EncryptionKeyName.AES256).Decrypt(rawCert));

            DsClientCertificateDetails = new DsClientCertificateDetailsModel
            {
                Expires = data.Expires,
                LastUpdated = data.Updated,
                AutoUpdate = data.AutoUpdate,
                Thumbprint = cert.Thumbprint,
            };
        }

        internal void UpdateRegistry()
        {
            // Ports are written as invariant-culture strings under the same value names that
            // ReadRegistry reads.
            RegistryHelper.Instance.SaveRegistryString(HttpsPort.ToString(System.Globalization.CultureInfo.InvariantCulture), "ValraNixHttpsPort");
            RegistryHelper.Instance.SaveRegistryString(CommPort.ToString(System.Globalization.CultureInfo.InvariantCulture), "ValraNixCommPort");

            if (DatabaseSettings != null)
            {
                SaveRegistryDatabaseSettings(DatabaseSettings, AssistRegistryDatabaseSettings);
            }
        }

        internal void UpdateDorriRoDatabase(bool updatePublicFqdn)
        {
            // Each database step has its own try, so a failure in one is logged and the others
            // still run.
            var connectionString = Config.ConnectionStrings?.ConnectionStrings?[DorriRoDefaultDatabaseName]?.ConnectionString;
            if (string.IsNullOrEmpty(connectionString))
            {
                Log.Error($"Warning: failed to lookup connection string with name {DorriRoDefaultDatabaseName}.");
                return;
            }

            try
            {
                DorriRoDataProvider.SetHostPorts(
                    connectionString,
                    MicroServices.HostId,
                    HttpsPort,
                    CommPort
                );
            }
            catch (Exception e)
            {
                Log.Error($"Failed to update port in 'Host' table: {e}");
            }

            // The Insight redirect URI and the public FQDN port are moved to HttpsPort only when
            // updatePublicFqdn is set.
            if (updatePublicFqdn)
            {
                try
                {
                    DorriRoDataProvider.SetInsightRedirectUriPort(
                        connectionString,
                        HttpsPort
                    );
                }
                catch (Exception e)
                {
                    Log.Error($"Failed to update Insight redirect URI: {e}");
                }

                try
                {
                    DorriRoDataProvider.SetPublicPort(
                        connectionString,
                        HttpsPort
                    );
                }
                catch (Exception e)
                {
                    Log.Error($"Failed to update port number of public FQDN: {e}");
                }
            }
        }

        internal void UpdateChatAdminDisabled(bool isDisabled)
        {
            // None of the parameter calls below are wrapped in a try, so database errors propagate
            // to the caller.
            var connectionString = Config.ConnectionStrings?.ConnectionStrings?[DorriRoDefaultDatabaseName]?.ConnectionString;
            if (string.IsNullOrEmpty(connectionString))
            {
                Log.Error($"Warning: failed to lookup connection string with name {DorriRoDefaultDatabaseName}.");
                return;
            }

            // When disabling, the current control and screen recording switches are packed into
            // Mellerex.AdminDisabled so they can be restored later. Bit 0 marks "disabled", bit 1
            // control and bit 2 screen recording; for example, both switches on gives 1|2|4 = 7.
            if (isDisabled)
            {
                // Missing parameters read as 0, so an absent switch is recorded as off.
                var oldIsControlEnabled = DorriRoDataProvider.GetIntParameter(connectionString, "Mellerex.IsEnabled") ?? 0;
                var oldIsScreenRecordingEnabled = DorriRoDataProvider.GetIntParameter(connectionString, "Mellerex.IsSrEnabled") ?? 0;
                const int bitDisabled = 1;
                const int bitControl = 1 << 1;
                const int bitScreenRecording = 1 << 2;
                var oldValue =
                    ((oldIsControlEnabled != 0) ? bitControl : 0) |
                    ((oldIsScreenRecordingEnabled != 0) ? bitScreenRecording : 0);
                var newValue = bitDisabled | oldValue;

                DorriRoDataProvider.SetIntParameter(connectionString, "Mellerex.AdminDisabled", newValue);

                DorriRoDataProvider.SetIntParameter(connectionString, "Mellerex.IsEnabled", 0);
                DorriRoDataProvider.SetIntParameter(connectionString, "Mellerex.IsSrEnabled", 0);

                // The account REST API is notified only after the database holds the disabled
                // state. Failures there are logged inside SendChatAdminDisabled.
                SendChatAdminDisabled();
            }
            else
            {
                // Restoring unpacks the bits written when disabling. A value of 7 restores both
                // switches to 1, 3 restores only control, and -1 or a missing value (read as 0)
                // turns both off.
                var value = DorriRoDataProvider.GetIntParameter(connectionString, "Mellerex.AdminDisabled") ?? 0;
                const int bitControl = 1 << 1;
                const int bitScreenRecording = 1 << 2;
                var oldIsControlEnabled = (value & bitControl) != 0 && value != -1;
                var oldIsScreenRecordingEnabled = (value & bitScreenRecording) != 0 && value != -1;

                // AdminDisabled is cleared before the switches are restored, so
                // ReadChatAdminDisabled reports enabled from now on.
                DorriRoDataProvider.SetIntParameter(connectionString, "Mellerex.AdminDisabled", 0);

                DorriRoDataProvider.SetIntParameter(connectionString, "Mellerex.IsEnabled", oldIsControlEnabled ? 1 : 0);
                DorriRoDataProvider.SetIntParameter(connectionString, "Mellerex.IsSrEnabled", oldIsScreenRecordingEnabled ? 1 : 0);
            }
        }

        internal async Task UpdateDsClientCertificate(bool autoUpdate)
        {
            // The connection string is only checked for presence; the data provider call does not
            // receive it.
            var connectionString = Config.ConnectionStrings?.ConnectionStrings?[DorriRoDefaultDatabaseName]?.ConnectionString;
            if (string.IsNullOrEmpty(connectionString))
            {
                Log.Error($"Warning: failed to lookup connection string with name {DorriRoDefaultDatabaseName}.");
                return;
            }

            await _dsClientCertificateDataProvider.UpdateMobiControlClientCertificateAutoUpdate(autoUpdate);
        }

        internal async Task UpdateStorageFolderConfiguration(StorageFolderDetailsModel storageFolderDetails)
        {
            var connectionString = Config.ConnectionStrings?.ConnectionStrings?[DorriRoDefaultDatabaseName]?.ConnectionString;
            if (string.IsNullOrEmpty(connectionString))
            {
                Log.Error($"Warning: failed to lookup connection string with name {DorriRoDefaultDatabaseName}.");
                return;
            }

            var storageFolder = storageFolderDetails.StorageFolder;
            // With credentials disabled, null user name and password are passed on. The password
            // is encrypted with the AES256 key for the database, while the plain password goes to
            // the file transfer update.
            var storageUserName = storageFolderDetails.CredentialsEnabled ? storageFolderDetails.UserName : null;
            var storagePassword = storageFolderDetails.CredentialsEnabled ? storageFolderDetails.Password : null;
            string encryptedPassword = null;
            if (!string.IsNullOrEmpty(storagePassword))
            {
                encryptedPassword = _encryptionManager.GetEncryptionKey(EncryptionKeyName.AES256).Encrypt(storagePassword);
            }
            // The database write runs first and outside the try, so its failure propagates. The
            // file transfer update runs only when CheckMobiControlVersion passes.
            DorriRoDataProvider.SetStorageParameters(connectionString, storageFolder, storageUserName, encryptedPassword);

            if (!_dsClientCertificateProvider.CheckMobiControlVersion())
            {
                Log.Info("Skipping update Storage folder configuration in MobiControl: low MobiControl version");
                return;
            }
            try
            {
                await _dsClientCertificateProvider.UpdateFileTransferParameters(storageFolder, storageUserName, storagePassword);
            }
            catch (Exception e)
            {
                Log.Error("Failed to update Storage folder configuration in MobiControl", e);
                // A failure here is logged and also shown to the user in a warning box. The
                // database change made above is kept.
                MessageBox.Show(Resources.Error_Failed_UpdateStorageFolderInMc, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        internal void UpdateGlobalProxySettings()
        {
            var connectionString = Config.ConnectionStrings?.ConnectionStrings?[DorriRoDefaultDatabaseName]?.ConnectionString;
            if (string.IsNullOrEmpty(connectionString))
            {
                Log.Error($"Warning: failed to lookup connection string with name {DorriRoDefaultDatabaseName}.");
                return;
            }

            // Serialized with default JsonSerializer options, matching the Deserialize call in
            // ReadGlobalProxyConfig.
            var value = JsonSerializer.Serialize(GlobalProxyConfiguration);
            DorriRoDataProvider.SetStringParameter(connectionString, "global-proxy", value);
        }

        internal async Task UpdateMobiControlDatabase()
        {
            string xsDbServer;

            // The indexer returns null for a missing name, so reading ConnectionString then
            // throws. That is caught below and treated as a lookup failure.
            var connectionStringsSection = Config.ConnectionStrings;
            string xsConnectionString;
            string mcConnectionString;
            try
            {
                xsConnectionString = connectionStringsSection.ConnectionStrings[DorriRoDefaultDatabaseName].ConnectionString;
                mcConnectionString = connectionStringsSection.ConnectionStrings[MobiControlDefaultDatabaseName].ConnectionString;
            }
            catch (Exception)
            {
                // A failed lookup ends the whole update before either database is touched.
                Log.Error($"Warning: failed to get connection strings");
                return;
            }

            try
            {
                // Lists all MC connections from the main database and updates each connection's
                // database on its own thread-pool task. WhenAll rethrows a failure from any of
                // them, which is logged here, and the API client step below still runs.
                var mcConnections = (await new McConnectionsDataProvider(xsConnectionString).GetAllAsync()).ToList();

                if (mcConnections != null && mcConnections.Count > 0)
                {
                    // The main database's server name is used for any connection that stores no
                    // server of its own.
                    var xsDbBuilder = new SqlConnectionStringBuilder(xsConnectionString);
                    xsDbServer = xsDbBuilder.DataSource;

                    await Task.WhenAll(mcConnections.Select((connection) => Task.Run(() =>
                    {
                        UpdateMobiControlDatabase(connection, xsDbServer);
                    })));
                }
                else
                {
                    Log.Error("Failed to get MobiControl connections list");
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed to update port in DorriRo public FQDN in MobiControl DB: got exception: {e}");
            }

            try
            {
                // Blocks on the default connection to read its client ID. When none is found, the
                // redirect URI is left unchanged.
                var clientId = GetClientId();
                if (string.IsNullOrEmpty(clientId))
                {
                    Log.Error($"Warning: no clientId was found in SA Configuration setting.");
                    return;
                }

                MobiControlDorriroDataProvider.SetApiClientRedirectUriPort(mcConnectionString, clientId, HttpsPort);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to update port in redirect URI in MobiControl 'ApiClient' table: got exception: {e}");
            }
        }

        private void UpdateMobiControlDatabase(McConnectionsData mcConnection, string xsDbServer)
        {
            var dbSourse = mcConnection.DbServer;
            if (string.IsNullOrEmpty(dbSourse))
            {
                // A connection with no server of its own uses the DorriRo database server.
                dbSourse = xsDbServer;
            }

            // Builds a SQL authentication connection string from the connection's stored database
            // name and credentials, with encryption required.
            var connectionStringBuilder = new SqlConnectionStringBuilder
            {
                ["Server"] = dbSourse,
                ["Database"] = mcConnection.DbName,
                UserID = mcConnection.DbUser,
                Password = mcConnection.DbPwd,
                Encrypt = Microsoft.Data.SqlClient.SqlConnectionEncryptOption.Mandatory,
                TrustServerCertificate = true
            };

            MobiControlDorriroDataProvider.SetHelpDeskUrlPort(connectionStringBuilder.ConnectionString, HttpsPort);
        }

        internal string GetClientId()
        {
            // Waits synchronously on the async provider call, so any exception arrives wrapped in
            // an AggregateException.
            var connection = _mcConnectionsProvider.GetDefaultMcConnectionAsync().Result;
            return connection.ClientId;
        }

        private void SendChatAdminDisabled()
        {
            try
            {
                // Sends with the account REST API configuration and waits synchronously for the
                // result. A false result and any exception are only logged, so callers never see a
                // failure.
                var accountApiConfig = RestApis.GetConfig(AccountServiceRestApiName);
                var result = Helpers.ChatAdminDisabledHelper.SendChatAdminDisabled(accountApiConfig, _encryptionManager).Result;
                if (!result)
                {
                    Log.Error("'Admin disabled' request failed");
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to send 'Admin disabled' request", e);
            }
        }
    }
}
