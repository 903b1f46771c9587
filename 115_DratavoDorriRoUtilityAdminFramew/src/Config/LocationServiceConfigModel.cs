/*
 * Gathers the Location Service's configuration from the registry, an exe .config file, an
 * appsettings JSON file kept by a LocationServiceSettingsParser, one JSON settings file per indoor
 * data provider, and two database repositories, and writes it back. The constructor calls Load,
 * which reads only when the service monitor reports the service installed. The reads run in a
 * fixed order: registry paths first so later reads open the right files, then the .config file,
 * then app settings (which supply ServerId), then database comm settings (which set
 * LocationServiceFqdns and the parser's ports) before data-provider endpoints, and last each
 * provider file. Several public properties only forward to the parser, so those values live there.
 * Derived types persist changes through the protected save methods.
 */
using log4net;
using Newtonsoft.Json;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IndoorLocationDataProviderTypes = Dratavo.DorriRo.Utility.Admin.Framework.Models.IndoorLocationDataProviderTypes;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    /// <summary>
    /// Abstract base; derived types decide when to call SaveAppSettings, SaveAppConfig and
    /// SaveDataProviderSettings.
    /// </summary>
    public abstract class LocationServiceConfigModel : ILocationServiceConfigModel
    {
        /// <summary>
        /// Used as the single comm port when LocationServiceFqdns is set to null.
        /// </summary>
        internal const int DefaultCommPort = 9450;

        /// <summary>
        /// The relative path to the Location Service dll config file.
        /// </summary>
        private const string AppConfigFileName = "Dratavo.Dorriro.LocationService.Hosting.Windows.dll.config";

        /// <summary>
        /// The relative path to the appsettings.json file.
        /// </summary>
        private const string AppSettingsFileName = "appsettings.json";

        /// <summary>
        /// The default-path dictionary below indexes this map with every
        /// IndoorLocationDataProviderTypes value, so each enum value needs an entry here or that
        /// field initializer throws KeyNotFoundException during construction.
        /// </summary>
        private static readonly Dictionary<IndoorLocationDataProviderTypes, string> DataProviderSettingsFileNames = new()
        {
            { IndoorLocationDataProviderTypes.Cisco, "ciscosettings.json" },
            { IndoorLocationDataProviderTypes.Extreme, "extremesettings.json" },
            { IndoorLocationDataProviderTypes.Juniper, "junipersettings.json" },
            { IndoorLocationDataProviderTypes.Aruba, "arubasettings.json" },
            { IndoorLocationDataProviderTypes.MobiControl, "mobicontrolsettings.json" }
        };

        /// <summary>
        /// The default path for the system install location.
        /// </summary>
        private static readonly string DefaultInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "DRATAVO", "DorriRo", "LANDANIX");

        private static readonly ILog Log = LogManager.GetLogger(typeof(LocationServiceConfigModel));

        /// <summary>
        /// Only IsInstalled is read, and it gates all loading in Load.
        /// </summary>
        private readonly ILocationServiceMonitor _serviceMonitor;

        /// <summary>
        /// Stays null until ReadRegistry finds InstallPath; the AppConfigFilePath getter then falls
        /// back to the default install path.
        /// </summary>
        private string? _appConfigFilePath;

        private string? _appSettingsFilePath;

        /// <summary>
        /// The default path to the location service dll config file.
        /// </summary>
        private readonly string _defaultAppConfigFilePath = Path.Combine(DefaultInstallPath, AppConfigFileName);

        /// <summary>
        /// The default path to the appsettings.json file.
        /// </summary>
        private readonly string _defaultAppSettingsFilePath = Path.Combine(DefaultInstallPath, AppSettingsFileName);

        /// <summary>
        /// Set once in the constructor to a copy of the defaults, so ReadRegistry can overwrite
        /// entries without altering _defaultDataProviderSettingsFilePaths.
        /// </summary>
        private readonly Dictionary<IndoorLocationDataProviderTypes, string>? _dataProvidersSettingsFilePaths;

        /// <summary>
        /// Built from every enum value, so each provider has a default path under the common
        /// program files install folder.
        /// </summary>
        private readonly Dictionary<IndoorLocationDataProviderTypes, string> _defaultDataProviderSettingsFilePaths =
            Enum.GetValues<IndoorLocationDataProviderTypes>().ToDictionary(k => k, k => Path.Combine(LocationServiceConfigModel.DefaultInstallPath, LocationServiceConfigModel.DataProviderSettingsFileNames[k]));

        /// <summary>
        /// Holds the app settings loaded from AppSettingsFilePath; ServerId, LogLevel, LogFileName,
        /// both thumbprints and the comm ports are read from and written to it.
        /// </summary>
        private readonly LocationServiceSettingsParser _parser;

        private readonly IDataProviderEndpointsRepository _dataProviderEndpointsRepository;

        private readonly IServiceInstanceRepository _serviceInstanceRepository;

        /// <summary>
        /// Backing list for LocationServiceFqdns; its setter also derives the parser's comm ports.
        /// </summary>
        private List<Uri>? _locationServiceFqdns;

        /// <summary>
        /// The path to the location service dll config file.
        /// </summary>
        protected string AppConfigFilePath
        {
            // An explicit path from the registry wins over the default.
            get => _appConfigFilePath ?? _defaultAppConfigFilePath;
            private set => _appConfigFilePath = value;
        }

        /// <summary>
        /// The path to the appsettings.json file.
        /// </summary>
        protected string AppSettingsFilePath
        {
            get => _appSettingsFilePath ?? _defaultAppSettingsFilePath;
            private set => _appSettingsFilePath = value;
        }

        /// <summary>
        /// Assigned only in ReadAppConfig, so it is still null when the service is not installed.
        /// </summary>
        protected System.Configuration.Configuration AppConfig { get; private set; } = null!;

        protected Dictionary<IndoorLocationDataProviderTypes, string> DataProviderSettingsFilePaths
        {
            // Returns the copy made in the constructor once it is set, and the defaults only
            // before that.
            get => _dataProvidersSettingsFilePaths ?? _defaultDataProviderSettingsFilePaths;
            private init => _dataProvidersSettingsFilePaths = value;
        }

        /// <summary>
        /// Only providers whose settings file deserialized have an entry; SaveDataProviderSettings
        /// skips any provider missing here.
        /// </summary>
        protected Dictionary<IndoorLocationDataProviderTypes, LocationServiceDataProviderSettingsModel> DataProviderSettings { get; } = new();

        /// <summary>
        /// Gets or sets the URL associated with the model data.
        /// This doesn't include ports or path.
        /// </summary>
        public Uri BaseUrl { get; set; }

        /// <summary>
        /// Setting this list also rewrites the parser's CommPorts with the distinct ports of the
        /// non-null entries.
        /// </summary>
        public List<Uri>? LocationServiceFqdns
        {
            get => _locationServiceFqdns;
            set
            {
                _locationServiceFqdns = value;
                _parser.CommPorts = _locationServiceFqdns?.Where(f => f != null).Select(f => f.Port).Distinct()
                    .ToArray() ?? new[] { DefaultCommPort };
            }
        }

        public string ServerId
        {
            // Returns string.Empty when the parser has no server ID, which later readers test or
            // parse.
            get => _parser.ServerId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            set
            {
                // Any non-integer text, including an empty string, throws instead of clearing the
                // ID.
                if (!int.TryParse(value, out var serverId))
                    throw new ArgumentException("The server ID needs to be a integer value.");
                _parser.ServerId = serverId;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the server ID is valid or not.
        /// </summary>
        public bool ServerIdValid { get; set; }

        /// <summary>
        /// Gets or sets the logging level.
        /// </summary>
        public string LogLevel
        {
            get => _parser.LogLevel;
            set => _parser.LogLevel = value;
        }

        /// <summary>
        /// Gets or sets the date pattern for log file rollover.
        /// </summary>
        public string DatePattern { get; set; }

        /// <summary>
        /// Gets or sets the name of the file for logging.
        /// </summary>
        public string LogFileName
        {
            get => _parser.LogFileName;
            set => _parser.LogFileName = value;
        }

        /// <summary>
        /// Gets or sets the thumbprint of the server certificate for communication.
        /// </summary>
        public string CertificateThumbprint
        {
            get => _parser.CommCertificateThumbprint;
            set => _parser.CommCertificateThumbprint = value;
        }

        /// <summary>
        /// Gets or sets the thumbprint of the client certificate for communication.
        /// </summary>
        public string ClientCertificateThumbprint
        {
            get => _parser.ClientCertificateThumbprint;
            set => _parser.ClientCertificateThumbprint = value;
        }

        /// <summary>
        /// Gets the connection string identifier to database mappings.
        /// </summary>
        public static IReadOnlyDictionary<string, string> ConnectionStringNameToDatabaseMap => DefaultConnectionStringBuilder.LocationServiceConnectionStringNameToDatabaseMap;

        /// <summary>
        /// Gets or sets the connection strings.
        /// </summary>
        public ConnectionStringSettingsCollection ConnectionStrings { get; set; }

        /// <summary>
        /// Gets or sets the API ports for the indoor data providers.
        /// </summary>
        public Dictionary<IndoorLocationDataProviderTypes, string> DataProviderApiPorts { get; set; } = new();

        /// <summary>
        /// Gets or sets the subjects names for the Kestrel endpoints
        /// associated with the indoor data providers.
        /// </summary>
        public Dictionary<IndoorLocationDataProviderTypes, string?> DataProviderApiSubjects { get; set; } = new();

        /// <summary>
        /// Gets or sets the API FQDNs for the indoor data providers.
        /// </summary>
        public Dictionary<IndoorLocationDataProviderTypes, string> DataProviderApiFqdns { get; set; } = new();

        /// <summary>
        /// Gets or sets a value indicating if the data provider APIs are enabled.
        /// </summary>
        public Dictionary<IndoorLocationDataProviderTypes, bool> DataProviderApiEnabled { get; set; } = new();

        /// <summary>
        /// Gets or sets the database settings.
        /// </summary>
        public DatabaseSettingsModel DatabaseSettings { get; set; } = new();

        /// <summary>
        /// Field initializers, including the default provider paths, run before this body, so
        /// exceptions from them are not logged by the catch below.
        /// </summary>
        protected LocationServiceConfigModel(ILocationServiceMonitor serviceMonitor, IDataProviderEndpointsRepository dataProviderEndpointsRepository, IServiceInstanceRepository serviceInstanceRepository)
        {
            _serviceMonitor = serviceMonitor;
            _dataProviderEndpointsRepository = dataProviderEndpointsRepository;
            _serviceInstanceRepository = serviceInstanceRepository;
            try
            {
                _parser = new LocationServiceSettingsParser();
                // Starts from a copy of the default paths, which ReadRegistry replaces when it
                // finds InstallPath.
                DataProviderSettingsFilePaths = new(_defaultDataProviderSettingsFilePaths);
                // Loads synchronously, so a constructed instance already holds whatever could be
                // read.
                Load();
            }
            catch (Exception exception)
            {
                Log.Error("Could not initialize LocationServiceConfigModel.", exception);
                // Logs and rethrows, so a failing load also fails construction.
                throw;
            }
        }

        /// <summary>
        /// Runs the readers on a thread-pool task and blocks until it ends; GetResult rethrows the
        /// first unhandled exception itself rather than an AggregateException.
        /// </summary>
        public void Load()
        {
            Task.Run(() =>
            {
                // When the service is not installed nothing is read, so ServerId stays empty and
                // the dictionaries stay empty.
                if (_serviceMonitor.IsInstalled)
                {
                    ReadRegistry();
                    ReadAppConfig();
                    ReadAppSettings();
                    // Must run before ReadDataProviderSettingsFromDatabase, which falls back to
                    // the first entry of LocationServiceFqdns that this call sets.
                    ReadCommSettingsFromDatabase().ConfigureAwait(false).GetAwaiter().GetResult();
                    ReadDataProviderSettingsFromDatabase().ConfigureAwait(false).GetAwaiter().GetResult();

                    foreach (var dataProvider in Enum.GetValues<IndoorLocationDataProviderTypes>())
                    {
                        // Each provider is read in enum order; BaseUrl ends up reflecting the last
                        // enabled provider with a valid FQDN.
                        ReadDataProviderSettings(dataProvider);
                    }
                }
            }).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Repoints every file path to the LocationService folder under InstallPath when that value
        /// exists, then reads optional per-provider port, FQDN, certificate subject and enabled
        /// values, each stored only when its read succeeds.
        /// </summary>
        private void ReadRegistry()
        {
            var installPath = RegistryHelper.Instance.LoadRegistryString("InstallPath", "ValraNix");
            if (installPath != null)
            {
                // Example: an InstallPath of C:\X gives C:\X\LocationService\ followed by the
                // config file name.
                AppConfigFilePath = Path.Combine(installPath, "LocationService", AppConfigFileName);
                AppSettingsFilePath = Path.Combine(installPath, "LocationService", AppSettingsFileName);

                foreach (var keyValuePair in DataProviderSettingsFileNames)
                {
                    var outPath = Path.Combine(installPath, "LocationService", keyValuePair.Value);
                    // Writes into the constructor's copy, not the shared defaults.
                    DataProviderSettingsFilePaths[keyValuePair.Key] = outPath;
                }
            }

            foreach (var dataProvider in Enum.GetValues<IndoorLocationDataProviderTypes>())
            {
                // Ports are kept as strings, matching how the database readers and
                // SaveDataProviderSettings store and parse them.
                if (RegistryHelper.Instance.TryReadPortFromRegistry($"DRATAVOLocationService{dataProvider}Port", out var portValue, "LocationService"))
                {
                    DataProviderApiPorts[dataProvider] = portValue.ToString();
                }

                if (RegistryHelper.Instance.TryReadStringFromRegistry($"DRATAVOLocationService{dataProvider}Fqdn", out var fqdn, "LocationService"))
                {
                    DataProviderApiFqdns[dataProvider] = fqdn;
                }

                if (RegistryHelper.Instance.TryReadStringFromRegistry($"DRATAVOLocationService{dataProvider}Subject", out var subject, "LocationService"))
                {
                    DataProviderApiSubjects[dataProvider] = subject;
                }

                if (RegistryHelper.Instance.TryReadStringFromRegistry($"DRATAVOLocationService{dataProvider}Enabled", out var enabled, "LocationService"))
                {
                    var enabledToBool = enabled.ToBoolean();
                    DataProviderApiEnabled[dataProvider] = enabledToBool;
                }
            }
        }

        /// <summary>
        /// Opens the .config file at AppConfigFilePath and copies its connection strings and
        /// derived database settings; every error is logged rather than thrown, so Load goes on
        /// with the earlier values.
        /// </summary>
        private void ReadAppConfig()
        {
            try
            {
                var map = new ExeConfigurationFileMap { ExeConfigFilename = AppConfigFilePath };
                AppConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

                if (AppConfig == null)
                {
                    Log.Error(string.Format(CultureInfo.InvariantCulture, "Failed to read location service configuration (JSON deserializer returned null)."));
                    return;
                }

                ConnectionStrings = AppConfig.ConnectionStrings.ConnectionStrings;

                try
                {
                    // Has its own catch so ConnectionStrings stays set even when database settings
                    // cannot be built from it.
                    DatabaseSettings = DefaultConnectionStringBuilder.ReadConfigDatabaseSettings(ConnectionStrings, ConnectionStringNameToDatabaseMap, "LocationService", true);
                }
                catch (Exception exception)
                {
                    Log.Error("Could not configure the database using the settings in the configuration.", exception);
                }
            }
            catch (ConfigurationErrorsException exception)
            {
                Log.Error("Failed to read Location Service config file at " + AppConfigFilePath + ".", exception);
            }
            catch (Exception exception)
            {
                Log.Error("An unknown error occurred reading Location Service config at " + AppConfigFilePath + ".", exception);
            }
        }

        private void ReadAppSettings()
        {
            // Exceptions from the parser are not caught here, so they leave Load and fail the
            // constructor.
            _parser.Load(AppSettingsFilePath);

            // Loading replaces every setting, so the registry ID is read after it, and only when
            // the app settings hold none; the getter then returns string.Empty.
            if (string.IsNullOrEmpty(ServerId) && RegistryHelper.Instance.TryReadPortFromRegistry(
                    "DRATAVOLocationServiceId",
                    out var serverIdPort, "LocationService"))
            {
                // The registry value is an integer, so the ServerId setter's parse succeeds.
                ServerId = serverIdPort.ToString();
            }
        }

        /// <summary>
        /// Turns stored public URLs for this server into enabled flags, FQDNs and ports per
        /// provider; an empty or non-integer ServerId makes int.Parse throw, which is logged and
        /// leaves the dictionaries as they were.
        /// </summary>
        internal async Task ReadDataProviderSettingsFromDatabase()
        {
            try
            {
                int id = int.Parse(ServerId);
                var urls = await _dataProviderEndpointsRepository.GetAllPublicUrlsByServiceInstanceId(id);
                foreach (var (dataProviderType, publicUrl) in urls)
                {
                    // Type.None should be ignored
                    if (dataProviderType == DataProviderType.None)
                    {
                        continue;
                    }

                    // Below apis have a fixed port number and cannot be modified
                    var dataProvider = (IndoorLocationDataProviderTypes)dataProviderType;
                    string? fixedPort = dataProvider switch
                    {
                        IndoorLocationDataProviderTypes.Cisco => "5003",
                        IndoorLocationDataProviderTypes.Extreme => "5004",
                        IndoorLocationDataProviderTypes.Juniper => "5005",
                        IndoorLocationDataProviderTypes.MobiControl => "5006",
                        _ => null
                    };

                    var uriLoaded = Uri.TryCreate(publicUrl, UriKind.Absolute, out var uri);
                    var fqdn = LocationServiceFqdns == null || LocationServiceFqdns.Count == 0 ? null : new UriBuilder(Uri.UriSchemeHttps, LocationServiceFqdns[0].Host).Uri.ToString();

                    DataProviderApiEnabled[dataProvider] = uriLoaded;
                    DataProviderApiFqdns[dataProvider] = uriLoaded ? uri!.GetLeftPart(UriPartial.Authority) : fqdn!;
                    DataProviderApiPorts[dataProvider] = uriLoaded ? uri!.Port.ToString(CultureInfo.InvariantCulture) : fixedPort!;
                }
            }
            catch (Exception exception)
            {
                Log.Error("Failed to read data provider settings from database settings.", exception);
            }
        }

        /// <summary>
        /// Finds this server's service instance and turns its DNS entries into HTTPS URIs, setting
        /// ServerIdValid on the way.
        /// </summary>
        internal async Task ReadCommSettingsFromDatabase()
        {
            try
            {
                // A failed parse leaves 0, so an empty ServerId looks for a server with Id 0.
                int.TryParse(ServerId, out var serverId);
                var servers = (await _serviceInstanceRepository.GetServers()).Where(x => x.Id == serverId).ToList();

                if (servers.Count != 0)
                {
                    ServerIdValid = true;

                    LocationServiceFqdns =
                        servers.SelectMany(server => 
                                server.Dnses
                                    .OrderBy(x => x.Id)
                                    .Select(dns => new UriBuilder(Uri.UriSchemeHttps, dns.HostName, dns.Port).Uri))
                            .ToList();
                    return;
                }
                // LocationServiceFqdns keeps its earlier value when no server matches.
                ServerIdValid = false;
                Log.Warn($"No service instances found matching the server id: {serverId}.");
            }
            catch (Exception exception)
            {
                ServerIdValid = false;
                Log.Error("Failed to read COMM settings from database settings.", exception);
            }
        }

        /// <summary>
        /// Persists the values held by the parser, which include those set through ServerId,
        /// LogLevel, LogFileName and the thumbprints.
        /// </summary>
        protected void SaveAppSettings()
        {
            _parser.Save();
        }

        /// <summary>
        /// Reopens the .config file instead of reusing AppConfig, rebuilds only the connection
        /// strings whose names appear in the location-service database map from DatabaseSettings,
        /// leaves the others as they are, and saves only modified sections.
        /// </summary>
        protected void SaveAppConfig()
        {
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = AppConfigFilePath }, ConfigurationUserLevel.None);
            if (config == null)
            {
                Log.Error(string.Format(CultureInfo.InvariantCulture, "Failed to read location service configuration."));
                throw new ConfigurationErrorsException("Failed to read location service configuration.");
            }

            if (DatabaseSettings is not null)
            {
                foreach (ConnectionStringSettings connectionString in config.ConnectionStrings.ConnectionStrings)
                {
                    if (DefaultConnectionStringBuilder.LocationServiceConnectionStringNameToDatabaseMap.TryGetValue(connectionString.Name,
                            out var databaseName))
                    {
                        var builder = new DefaultConnectionStringBuilder(databaseName);
                        connectionString.ConnectionString = builder.BuildConnectionString(DatabaseSettings);
                    }
                }
            }

            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Writes one provider's Kestrel endpoint, certificate subject and settings file, and its
        /// public URL to the database; it returns without doing anything when the provider's
        /// settings were never loaded or it has no file path.
        /// </summary>
        protected async Task SaveDataProviderSettings(IndoorLocationDataProviderTypes dataProvider)
        {
            if (!DataProviderSettings.TryGetValue(dataProvider, out var settings) ||
                !DataProviderSettingsFilePaths.TryGetValue(dataProvider, out var outPath))
            {
                return;
            }

            // Save DataProviderApiPorts and DataProviderApiFqdns  
            if (DataProviderApiPorts.TryGetValue(dataProvider, out var apiPort) &&
                DataProviderApiFqdns.TryGetValue(dataProvider, out var fqdn) &&
                Int32.TryParse(apiPort, out var port))
            {
                var isEnabled = true;     // Deliberately default to true for MobiControl
                if (dataProvider != IndoorLocationDataProviderTypes.MobiControl)
                {
                    // A provider with no enabled entry gets false here and is saved as disabled.
                    DataProviderApiEnabled.TryGetValue(dataProvider, out isEnabled);
                }

                settings.Kestrel.Endpoints.HttpsInlineCertStore.Url = !isEnabled ? string.Empty : $"https://*:{apiPort}/";

                UriBuilder uriBuilder = new UriBuilder(new Uri(fqdn, UriKind.Absolute)) { Port = port };
                if (dataProvider == IndoorLocationDataProviderTypes.Cisco)
                {
                    // Cisco stores the text NoPublicUrl when disabled, where other providers store
                    // null.
                    await SaveFqdnToDatabase(dataProvider, !isEnabled ? "NoPublicUrl" : uriBuilder.Uri.AbsoluteUri);
                }
                else
                {
                    await SaveFqdnToDatabase(dataProvider, !isEnabled ? null : uriBuilder.Uri.AbsoluteUri);
                }
            }

            // Save DataProviderApiSubjects
            if (DataProviderApiSubjects.TryGetValue(dataProvider, out var subject) && subject != null)
            {
                    settings.Kestrel.Endpoints.HttpsInlineCertStore.Certificate.Subject = subject;
            }

            if (!settings.UpdateConfig(outPath))
            {
                Log.Error("Failed to save " + outPath + " config file");
            }
        }

        /// <summary>
        /// Casts back to DataProviderType and updates this server's public URL; int.Parse throws
        /// when ServerId is empty or not an integer.
        /// </summary>
        private async Task<bool> SaveFqdnToDatabase(IndoorLocationDataProviderTypes dataProvider, string? fqdn)
        {
            var type = (DataProviderType)dataProvider;
            int id = int.Parse(ServerId);

            return await _dataProviderEndpointsRepository.UpdatePublicUrl(id, type, fqdn);
        }

        /// <summary>
        /// Loads one provider's JSON settings file into DataProviderSettings and normalizes that
        /// provider's dictionary entries; any failure is logged through
        /// LogDataProviderSettingsError, which leaves later steps for that provider undone.
        /// </summary>
        private void ReadDataProviderSettings(IndoorLocationDataProviderTypes dataProvider)
        {
            try
            {
                if (!DataProviderSettingsFilePaths.TryGetValue(dataProvider, out var outPath))
                {
                    Log.Error($@"Failed to load location service configurations. {dataProvider}");
                    return;
                }

                // The deserializer used here is Newtonsoft.Json, matching the JsonException thrown
                // and matched below.
                var configText = File.ReadAllText(outPath);
                var config = JsonConvert.DeserializeObject<LocationServiceDataProviderSettingsModel>(configText);
                // The entry is stored only after the null check, so a file that deserializes to
                // null leaves no entry in DataProviderSettings.
                if (config == null)
                {
                    throw new JsonException($@"{dataProvider} Settings file could not be deserialized into {nameof(LocationServiceDataProviderSettingsModel)}.");
                }

                DataProviderSettings[dataProvider] = config;

                if (DataProviderApiEnabled.TryGetValue(dataProvider, out var enabled) &&
                    enabled && DataProviderApiFqdns.TryGetValue(dataProvider, out var fqdn))
                {
                    try
                    {
                        Uri uri = new(fqdn);
                        BaseUrl = new UriBuilder(uri.Scheme, uri.Host).Uri;
                    }
                    catch (ArgumentException exception)
                    {
                        Log.Warn($"The {dataProvider} URL could not be set as it was not a valid URL.", exception);
                    }
                    catch (UriFormatException exception)
                    {
                        Log.Warn($"The {dataProvider} URL could not be set as it was not a valid URL.", exception);
                    }
                }

                if (!DataProviderApiFqdns.TryGetValue(dataProvider, out var fqdnHost) || fqdnHost == null)
                {
                    // Ensures the key exists so callers can index it; an empty FQDN later fails
                    // Uri parsing in SaveDataProviderSettings.
                    DataProviderApiFqdns[dataProvider] = string.Empty;
                }

                if (!DataProviderApiPorts.TryGetValue(dataProvider, out var port))
                {
                    // Default is null because 443 is not always desirable.
                    DataProviderApiPorts[dataProvider] = null!;
                }

                // Default is null because there are not always HTTPS endpoints configured,
                // and not all data providers have HTTPS cert endpoints.
                DataProviderApiSubjects[dataProvider] = config.Kestrel?.Endpoints.HttpsInlineCertStore.Certificate.Subject;
            }
            catch (Exception exception)
            {
                LogDataProviderSettingsError(exception, dataProvider);
            }
        }

        /// <summary>
        /// Maps the exception type to a user-facing message; the switch takes the first matching
        /// arm, so the PathTooLongException and DirectoryNotFoundException arms must stay above
        /// IOException, from which both derive, and a FileNotFoundException gets the general I/O
        /// message.
        /// </summary>
        private void LogDataProviderSettingsError(Exception exception, IndoorLocationDataProviderTypes dataProvider)
        {
            var message = exception switch
            {
                ArgumentNullException => $"The path to the {dataProvider} settings file is null.",
                PathTooLongException => $"The path to the {dataProvider} settings file is too long.",
                DirectoryNotFoundException => $"The path to the {dataProvider} settings file is invalid.",
                IOException => $"An I/O error occurred while opening the {dataProvider} settings file.",
                UnauthorizedAccessException => $"Access to the {dataProvider} settings file has been denied.",
                NotSupportedException => $"The path to the {dataProvider} settings file is in an invalid format.",
                System.Security.SecurityException => $"Access to the {dataProvider} settings file has been denied.",
                JsonException => $"The {dataProvider} settings file could not be deserialized. Please inspect it for errors.",
                _ => "Failed to read location service data provider configurations."
            };

            Log.Error(message, exception);
        }
    }
}
