/*
 * Runs the admin utility's command-line mode: HandleCommandLineParameters picks a handler from the
 * first argument, each handler does one job and ends the process with its own exit code (0 for
 * success, -1 for failure). Jobs include storing global proxy settings, handling connection
 * strings, refreshing certificates, migrating storage folder permissions, syncing or removing
 * TorreRel configuration and generating RDP credentials. Most handlers first call SetupContainer,
 * which adds registrations to the shared ContainerLocator.CurrentContainer and opens the
 * encryption manager from the system database. Async work is run on the thread pool and blocked
 * on, so the process stays alive until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;

using log4net;
using log4net.Config;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Dratavo.Utilities.Extensions;

using Dratavo.DorriRo.Framework.Caching.Implementation;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.DsClient;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl.Implementation;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Helpers;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Microsoft.DependencyInjection;
using System.IO;
using System.Text;
using Dratavo.DorriRo.Framework.TorreRel.Implementation;
using Dratavo.DorriRo.Framework.TorreRel;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Helpers
{
    /// <summary>
    /// Static entry points for the CLI. They share only the logger and the container from
    /// ContainerLocator, so any call here expects that container to exist already.
    /// </summary>
    public static class CliHelper
    {
        /// <summary>
        /// Parameter keys in the system database under which CreateRdpCredential stores the
        /// generated user name and encrypted password.
        /// </summary>
        public const string UserNameParamName = "LinuxWaylandRDP.UserName";
        public const string PasswordParamName = "LinuxWaylandRDP.Password";
        #region Fields
        /// <summary>
        /// Its level is forced to Info by ConfigureLoggerToInfo, which must run before the first
        /// log call.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(CliHelper));

        // NOTE: connection strings are not registered by default
        private const string SystemConnectionStringName = "SystemDatabaseConnection";
        /// <summary>
        /// Like SystemConnectionStringName, these are keys passed to
        /// ConfigurationManager.GetConnectionString; RcConnectionStringName and
        /// McConnectionStringName are read only by RefreshRcCertificate.
        /// </summary>
        private const string RcConnectionStringName = "RemoteControlDatabaseConnection";
        private const string McConnectionStringName = "MobiControlDb";
        private const string DwConnectionStringName = "InsightDwDatabaseConnection";

        // Settings parameters that need to be removed for the migration of the storage folder for DB backup through the admin utility.
        // To retain these values, restore the backed up settings table.
        private const string LegacyUploadKey = "AttachmentServiceConfig.UploadStorageDirectory";
        /// <summary>
        /// StartBackgroundMigration reads LegacyUploadKey before removing all three keys.
        /// </summary>
        private const string LegacyDownloadKey = "AttachmentServiceConfig.DownloadStorageDirectory";
        private const string LegacyRcVideoKey = "VideoRecordingConfig.TemporaryStorageDirectory";
        /// <summary>
        /// Passed as one batch to ISettingsDataProvider.Delete at the end of
        /// StartBackgroundMigration.
        /// </summary>
        private static readonly string[] SettingsKeysToDelete = new[]
        {
            LegacyUploadKey,
            LegacyDownloadKey,
            LegacyRcVideoKey
        };
        #endregion

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role; a
        /// process that is not elevated under UAC gets false even when the user is an
        /// administrator.
        /// </summary>
        public static bool IsRunningAsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Dispatches on args[0] with an exact, case-sensitive match; an unknown command logs an
        /// error and exits with -1. A null array returns without logging or exiting, so the caller
        /// carries on.
        /// </summary>
        public static void HandleCommandLineParameters(string[] args)
        {
            if (args == null)
            {
                return;
            }

            // Logging is configured here rather than earlier, so the command name below is already
            // written at Info level.
            ConfigureLoggerToInfo();

            string command = args[0];
            Log.InfoFormat("Admin Utility CLI: command '{0}' is called", command);

            switch (command)
            {
                case "-cfgSI":
                    HandleTorreRelConfigurationArgs(args);
                    break;
                case "-refreshRcCert":
                    HandleRefreshRcCertificateCommand();
                    break;
                case "-global-proxy":
                    HandleGlobalProxyConfigurationCommand(args);
                    break;
                case "-connStrings":
                    HandleConnectionStringsCommand(args);
                    break;
                case "-backgroundMigration":
                    StartBackgroundMigration();
                    break;
                case "-attachmentConfig":
                    HandleAttachmentConfigCommand(args);
                    break;
                case "-createRdpCredential":
                    HandleCreateRdpCredential();
                    break;
                default: // unknown command
                    Log.ErrorFormat("Unrecognized command: {0}", command);
                    Environment.Exit(-1);
                    break;
            }
            // Environment.Exit does not return, and each handler calls it itself, so the exit code
            // seen outside is the one the handler chose.
            Environment.Exit(0);
        }

        /// <summary>
        /// Wraps CreateRdpCredential; the process exits with 0 whether credentials were written,
        /// kept, or failed to be generated.
        /// </summary>
        private static void HandleCreateRdpCredential()
        {
            CreateRdpCredential();
            Environment.Exit(0);
        }

        /// <summary>
        /// Expects args[1] to be "update" or "remove" in any letter case. A missing or other value
        /// exits with -1; failures inside the async work exit with -1 from there.
        /// </summary>
        private static void HandleTorreRelConfigurationArgs(string[] args)
        {
            if (args.Length < 2)
            {
                Log.Error("Value required (update / remove)");
                Environment.Exit(-1);
            }

            string value = args[1];
            if (value.Equals("update", StringComparison.OrdinalIgnoreCase))
            {
                Log.Info("Updating DRATAVO Identity configuration");
                // Task.Run with GetResult blocks until the async sync finishes and rethrows its
                // exception unwrapped instead of as an AggregateException.
                Task.Run(SyncTorreRelConfiguration).GetAwaiter().GetResult();
            }
            else if (value.Equals("remove", StringComparison.OrdinalIgnoreCase))
            {
                Log.Info("Removing DRATAVO Identity configuration");
                Task.Run(RemoveTorreRelConfiguration).GetAwaiter().GetResult();
            }
            else
            {
                Log.Info("DRATAVO Identity configuration: unknown parameter value");
                Environment.Exit(-1);
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// RefreshRcCertificate exits with -1 itself on failure, so reaching the Exit(0) here means
        /// the refresh succeeded.
        /// </summary>
        private static void HandleRefreshRcCertificateCommand()
        {
            Task.Run(RefreshRcCertificate).GetAwaiter().GetResult();
            Environment.Exit(0);
        }

        /// <summary>
        /// Arguments are Base64-encoded: args[1] is the storage folder, args[2] the user name and
        /// args[3] the password. A missing or undecodable folder becomes null. The credentials need
        /// at least four arguments and must both decode; if either fails, both become null, even
        /// when the user name decoded. The refresh runs in every case, and with a null folder only
        /// the certificate part does anything.
        /// </summary>
        private static void HandleAttachmentConfigCommand(string[] args)
        {
            string storageFolder;
            string userName;
            string password;

            if (args.Length <= 1 || !TryDecodeBase64Arg(args[1], out storageFolder))
            {
                storageFolder = null;
            }

            if (!(args.Length > 3)
                || !TryDecodeBase64Arg(args[2], out userName)
                || !TryDecodeBase64Arg(args[3], out password))
            {
                userName = null;
                password = null;
            }

            Task.Run(() => RefreshDsCertificateAndStorageFolder(storageFolder, userName, password)).GetAwaiter().GetResult();
            Environment.Exit(0);
        }

        /// <summary>
        /// Arguments after the command are name/value pairs, for example "-global-proxy server host
        /// port 8080 username u password p". With no pairs, a ProxySettings left at its defaults is
        /// stored, which the log calls switching off. Each failed check exits with -1 before
        /// anything is written.
        /// </summary>
        private static void HandleGlobalProxyConfigurationCommand(string[] args)
        {
            Log.Info("Handling global proxy configuration command");

            string[] allKnownParameters = { "server", "port", "exceptions", "username", "password" };
            string[] mustHaveParameters = { "server", "port" };
            string[] authParameters = { "username", "password" };

            // parse command line arguments
            var cliParameters = new Dictionary<string, string>();
            if (args.Length > 1)
            {
                // Names sit at odd indexes and values at the next index, hence the step of two. A
                // name not in allKnownParameters, or a trailing name with no value, stops the
                // process.
                for (int i = 1; i < args.Length; i += 2)
                {
                    string paramName = args[i];
                    if (!allKnownParameters.Contains(paramName))
                    {
                        Log.ErrorFormat("Unrecognized parameter: {0}", paramName);
                        Environment.Exit(-1);
                    }

                    if (i + 1 >= args.Length)
                    {
                        Log.ErrorFormat("Value required for parameter {0}", paramName);
                        Environment.Exit(-1);
                    }


                    // A repeated name only logs a warning; the later value overwrites the earlier
                    // one.
                    if (cliParameters.ContainsKey(paramName))
                    {
                        Log.WarnFormat("Warning: parameter {0} already set", paramName);
                    }

                    string paramValue = args[i + 1];
                    cliParameters[paramName] = paramValue;
                }

                Log.Info("Global proxy: switching on");
            }
            else
            {
                Log.Info("Global proxy: switching off");
            }

            var proxySettings = new ProxySettings();

            // obtain new settings from command line arguments
            if (cliParameters.Count > 0)
            {
                foreach (string mustHaveParameter in mustHaveParameters)
                {
                    if (!cliParameters.ContainsKey(mustHaveParameter))
                    {
                        Log.ErrorFormat("Parameter required: {0}", mustHaveParameter);
                        Environment.Exit(-1);
                    }
                }

                string portParam = cliParameters["port"];
                // Accepts 1 to 65535: "8080" passes, while "0", "70000" or "abc" exit with -1.
                if (!int.TryParse(portParam, out int port) || port <= 0 || port > 65535)
                {
                    Log.ErrorFormat("Incorrect value for port: '{0}' (integer 1..65535 expected)", portParam);
                    Environment.Exit(-1);
                }

                // Giving either user name or password requires both, so "username u" alone exits
                // with -1 for the missing password.
                bool authParamsSpecified = cliParameters.ContainsKey("username") || cliParameters.ContainsKey("password");
                if (authParamsSpecified)
                {
                    foreach (string authParameter in authParameters)
                    {
                        if (!cliParameters.ContainsKey(authParameter))
                        {
                            Log.ErrorFormat("Authentication parameter required: {0}", authParameter);
                            Environment.Exit(-1);
                        }
                    }

                    proxySettings.IsAuthenticationRequired = true;
                    proxySettings.UserName = cliParameters["username"];
                    proxySettings.Password = cliParameters["password"];
                }


                proxySettings.IsEnabled = true;
                proxySettings.ProxyAddress = cliParameters["server"];
                proxySettings.Port = port;

                if (cliParameters.TryGetValue("exceptions", out string exceptionsParam))
                {
                    // Entries are separated by semicolons, so "a;b" gives two bypass entries. If
                    // the first entry is blank (an empty value or ";b") the bypass list is left as
                    // it was.
                    var exceptions = exceptionsParam.Split(';');
                    if (exceptions.Length > 0 && !string.IsNullOrWhiteSpace(exceptions[0]))
                    {
                        proxySettings.BypassList = exceptions;
                    }
                }
            }

            // save settings to DB
            try
            {
                // The whole settings object is stored as JSON under the "global-proxy" parameter,
                // so every run replaces the previous settings completely.
                string serializedProxySettings = JsonSerializer.Serialize(proxySettings);
                string systemDbConnectionString = ContainerLocator.CurrentContainer.Resolve<ConfigurationManager>().GetConnectionString(SystemConnectionStringName);

                DorriRoDataProvider.SetStringParameter(systemDbConnectionString, "global-proxy", serializedProxySettings, true);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to set global proxy parameters", ex);
                Environment.Exit(-1);
            }

            Environment.Exit(0);
        }

        /// <summary>
        /// With no sub-command the connection strings are printed. "encrypt" and "decrypt" match in
        /// any letter case, and any other text is passed to SetConnectionStrings as the new value.
        /// The helper's return value becomes the exit code; any exception exits with -1.
        /// </summary>
        private static void HandleConnectionStringsCommand(string[] args)
        {
            try
            {
                if (args.Length <= 1)
                {
                    Environment.Exit(ConnectionStringsHelper.PrintConnectionStrings(Log));
                }

                string command = args[1];
                Log.InfoFormat("Handling connection strings command: '{0}'", command);

                if (string.Equals(command, "encrypt", StringComparison.OrdinalIgnoreCase))
                {
                    // Environment.Exit never returns, so these checks in a row behave as an
                    // if/else chain, and the final SetConnectionStrings call runs only when no
                    // keyword matched.
                    Environment.Exit(ConnectionStringsHelper.EncryptConnectionStrings(Log));
                }

                if (string.Equals(command, "decrypt", StringComparison.OrdinalIgnoreCase))
                {
                    Environment.Exit(ConnectionStringsHelper.DecryptConnectionStrings(Log));
                }

                // set connection strings
                Environment.Exit(ConnectionStringsHelper.SetConnectionStrings(Log, command));
            }
            catch (Exception ex)
            {
                Log.Error("Connection strings command failed", ex);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Applies the listed rights to files under the folder through FilePermissionsUpdater.
        /// Errors are logged and swallowed, so a failure on one folder does not stop the other
        /// folder or the later removal of the legacy keys.
        /// </summary>
        private static void FixMigrationForFolder(string folder)
        {
            try
            {
                Log.InfoFormat("Fixing permissions for the files in the folder: {0}", folder);
                FilePermissionsUpdater.UpdateFilesInFolder(folder,
                    FileSystemRights.ListDirectory | FileSystemRights.CreateFiles | FileSystemRights.AppendData |
                    FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes |
                    FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions);
                Log.InfoFormat("Permissions successfully fixed for the files in the folder: {0}", folder);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Error while trying to update folder {0} permission. Exception: {1}", folder, e);
            }
        }

        /// <summary>
        /// Reads the legacy upload directory while it still exists, fixes permissions on it (if it
        /// differs from the current one) and on the current upload directory, then deletes the
        /// legacy keys. Any exception skips the deletion, yet the process still exits with 0.
        /// </summary>
        private static void StartBackgroundMigration()
        {
            try
            {
                Log.Info("Starting running Background migration");
                IUnityContainer container = SetupContainer(ContainerLocator.CurrentContainer);
                IDirectoryAccessorService directoryAccessorService = container.Resolve<IDirectoryAccessorService>();
                var settingsDataProvider = container.Resolve<ISettingsDataProvider>();
                // Read before the Delete below; after the delete the old folder could no longer be
                // found.
                var oldSetting = settingsDataProvider.Get(LegacyUploadKey)?.Data;

                var config = directoryAccessorService.GetAttachmentServiceConfig();
                // Both permission updates run inside the disposable scope from
                // AccessStorageFolder, which is released before the settings are deleted.
                using (directoryAccessorService.AccessStorageFolder())
                {
                    // The old folder is handled only when it is set and differs from the current
                    // one ignoring case. With equal paths such as "D:\Store" and "d:\store", only
                    // the current folder is updated.
                    if (!string.IsNullOrEmpty(oldSetting) &&
                        !string.Equals(oldSetting, config.UploadStorageDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        // Update permissions for old upload directory
                        FixMigrationForFolder(oldSetting);
                    }
                    // Update permissions for new upload directory
                    FixMigrationForFolder(config.UploadStorageDirectory);
                }

                // remove legacy values after migration
                settingsDataProvider.Delete(SettingsKeysToDelete);
                Log.Info("Finished running Background migration");
            }
            catch (Exception e)
            {
                Log.Error("Background migration tasks failed", e);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// The result of CheckMobiControlVersion gates both the certificate update and the file
        /// transfer update, while the database write of storage parameters happens whenever a
        /// folder is given. Each step catches and logs its own failure so later steps still run;
        /// only a container failure ends the method early.
        /// </summary>
        private static async Task RefreshDsCertificateAndStorageFolder(string storageFolder, string userName, string password)
        {
            IUnityContainer? container;
            IDsClientCertificateProvider mcProvider;
            try
            {
                // SetupContainer opens the encryption manager from the system database, so an
                // unreachable database also ends up in this catch.
                container = SetupContainer(ContainerLocator.CurrentContainer);
                mcProvider = container.Resolve<IDsClientCertificateProvider>();
            }
            catch (Exception e)
            {
                Log.Error("RefreshDsCertificateAndStorageFolder() failed due to DI issues", e);
                return;
            }

            Log.Info("Refresh DS certificate & storage folder: checking MobiControl version");
            bool mcVersionChecked = mcProvider.CheckMobiControlVersion();

            if (mcVersionChecked)
            {
                try
                {
                    await mcProvider.UpdateCertificate();
                    Log.Info("MobiControl DS certificate updated");
                }
                catch (Exception e)
                {
                    Log.Error("Failed to update DS certificates: got exception", e);
                }
            }

            if (string.IsNullOrEmpty(storageFolder))
            {
                // storage folder info wasn't passed in CLI
                return;
            }

            try
            {
                string systemDbConnectionString = container.Resolve<ConfigurationManager>().GetConnectionString(SystemConnectionStringName);

                // The password is stored encrypted in the DorriRo database. The plain password goes
                // to UpdateFileTransferParameters below.
                string encryptedPassword = null;
                // An empty or null password stores null in the database instead of an encrypted
                // empty string; the user name is stored as given.
                if (!string.IsNullOrEmpty(password))
                {
                    IEncryptionKey encryptionKey = container.Resolve<IEncryptionManager>().GetEncryptionKey(EncryptionKeyName.StringsEncryption);
                    encryptedPassword = encryptionKey.Encrypt(password);
                }

                DorriRoDataProvider.SetStorageParameters(systemDbConnectionString, storageFolder, userName, encryptedPassword);
                Log.Info("Storage folder successfully updated in DorriRo DB");
            }
            catch (Exception e)
            {
                Log.Error("Failed to update storage folder in DorriRo DB", e);
            }

            // Runs even if the database write above failed, so the two stores can end up out of
            // step.
            if (mcVersionChecked)
            {
                try
                {
                    await mcProvider.UpdateFileTransferParameters(storageFolder, userName, password);
                    Log.Info("DorriRo file transfer parameters updated successfully");
                }
                catch (Exception e)
                {
                    Log.Error("Failed to update DorriRo file transfer settings in MobiControl", e);
                }
            }
        }

        /// <summary>
        /// Creates a random 16-character alphanumeric user name and a 32-character password that
        /// also has special characters. The password is kept only in encrypted form, using the
        /// DsManagerCertificateKey key. Nothing is written unless both stored values are empty, so
        /// existing credentials, or even a single existing one, are never overwritten.
        /// </summary>
        private static void CreateRdpCredential()
        {
            Log.Info("Creating new RDP credentials");
            string userName, encryptedPassword;
            // Not inside the try below, so a failure while building the container is not handled
            // by this method.
            IUnityContainer? container = SetupContainer(ContainerLocator.CurrentContainer);
            try
            {
                IEncryptionKey encryptionKey = container.Resolve<IEncryptionManager>().GetEncryptionKey(EncryptionKeyName.DsManagerCertificateKey);
                userName = PasswordGenerator.Generate(16, PasswordGenerator.Symbols.Lowercase | PasswordGenerator.Symbols.Uppercase | PasswordGenerator.Symbols.Numeric);
                encryptedPassword = encryptionKey.Encrypt(PasswordGenerator.Generate(32, PasswordGenerator.Symbols.Lowercase | PasswordGenerator.Symbols.Uppercase | PasswordGenerator.Symbols.Numeric | PasswordGenerator.Symbols.Special));
            }
            catch (Exception e)
            {
                Log.Error("Failed to generate RDP credentials", e);
                return;
            }
            try
            {
                // Resolved by name through the string factory registered in SetupContainer, which
                // reads the connection string from IConfigurationManager.
                string systemDbConnectionString = container.Resolve<string>(SystemConnectionStringName);

                var userNameInDb = DorriRoDataProvider.GetStringParameter(systemDbConnectionString, UserNameParamName);
                var passwordInDb = DorriRoDataProvider.GetStringParameter(systemDbConnectionString, PasswordParamName);

                // The success message below is logged whether the values were written here or were
                // already present.
                if (userNameInDb.IsNullOrEmpty() && passwordInDb.IsNullOrEmpty())
                {
                    DorriRoDataProvider.SetStringParameter(systemDbConnectionString, UserNameParamName, userName);
                    DorriRoDataProvider.SetStringParameter(systemDbConnectionString, PasswordParamName, encryptedPassword);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to save generated RDP credentials to DorriRo DB", e);
                return;
            }
            Log.Info("Random RDP credentials generated and stored in DorriRo DB");
        }

        /// <summary>
        /// Uses the current container without SetupContainer and builds its own encryption manager
        /// from the system database. The three connection strings and the DsManagerCertificateKey
        /// key go to RcCertificateService. Any failure logs only the exception message and exits
        /// with -1.
        /// </summary>
        private static async Task RefreshRcCertificate()
        {
            try
            {
                Log.Info("Refreshing RC certificate");

                ConfigurationManager configurationManager = ContainerLocator.CurrentContainer.Resolve<ConfigurationManager>();
                string systemDbConnectionString = configurationManager.GetConnectionString(SystemConnectionStringName);
                string rcDbConnectionString = configurationManager.GetConnectionString(RcConnectionStringName);
                string mcDbConnectionString = configurationManager.GetConnectionString(McConnectionStringName);

                IEncryptionManager encryptionManager = EncryptionManager.CreateFromDatabase(systemDbConnectionString);
                IEncryptionKey encryptionKey = encryptionManager.GetEncryptionKey(EncryptionKeyName.DsManagerCertificateKey);

                RcCertificateService rcCertificateService = new RcCertificateService(systemDbConnectionString, rcDbConnectionString, mcDbConnectionString, encryptionKey);
                await rcCertificateService.UpdateRcCertificates();
                Log.Info(Resources.RefreshRcCertificate_Success);
            }
            catch (Exception ex)
            {
                string message = Resources.RefreshRcCertificate_Failed + ": " + ex.Message;
                Log.Error(message);
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Any failure while building the container or syncing is logged with the full exception
        /// text and exits with -1.
        /// </summary>
        private static async Task SyncTorreRelConfiguration()
        {
            try
            {
                IUnityContainer? container = SetupContainer(ContainerLocator.CurrentContainer);
                var torreRelConfigurationHandler = container.Resolve<ITorreRelConfigurationHandler>();
                await torreRelConfigurationHandler.SyncConfiguration();
            }
            catch (Exception ex)
            {
                Log.Error($"Error updating Dratavo Identity configuration: {ex}");
                Environment.Exit(-1);
            }
        }
        /// <summary>
        /// Same flow as SyncTorreRelConfiguration, but calls the handler's remove operation.
        /// </summary>
        private static async Task RemoveTorreRelConfiguration()
        {
            try
            {
                IUnityContainer? container = SetupContainer(ContainerLocator.CurrentContainer);
                var torreRelConfigurationHandler = container.Resolve<ITorreRelConfigurationHandler>();
                await torreRelConfigurationHandler.RemoveConfiguraition();
            }
            catch (Exception ex)
            {
                Log.Error($"Error removing Dratavo identity configuration: {ex}");
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// The relative path is resolved against the current working directory, so the CLI must
        /// start from the folder that contains "config". Setting this logger's level afterwards
        /// overrides what the file sets for it.
        /// </summary>
        private static void ConfigureLoggerToInfo()
        {
            XmlConfigurator.Configure(new FileInfo(@"config\loggingAdmin.config"));
            ((log4net.Repository.Hierarchy.Logger)Log.Logger).Level = log4net.Core.Level.Info;
        }

        /// <summary>
        /// Adds registrations to the container passed in and returns that same container, so
        /// ContainerLocator.CurrentContainer keeps them. Connection strings are registered as named
        /// string factories and read lazily. Settings and configuration providers are registered
        /// under the name "System", with default factories that forward to those named ones. The
        /// order matters at one point: IConfigurationManager must be registered before
        /// InitializeEncryptionManager resolves it.
        /// </summary>
        private static IUnityContainer SetupContainer(IUnityContainer container)
        {
            container.RegisterFactory<string>(SystemConnectionStringName,
                c => c.Resolve<IConfigurationManager>().GetConnectionString(SystemConnectionStringName));

            container.RegisterFactory<string>(DwConnectionStringName,
                c => c.Resolve<IConfigurationManager>().GetConnectionString(DwConnectionStringName));

            container.RegisterInstance<IConfigurationManager>(new ConfigurationManager());

            container.RegisterType<IReadOnlyHostProvider, ReadOnlyHostProviderAdapter>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISettingsDataProvider, SettingsDataProvider>("System",
                new InjectionConstructor(new ResolvedParameter<string>(SystemConnectionStringName)));

            container.RegisterFactory<ISettingsDataProvider>(c => c.Resolve<ISettingsDataProvider>("System"));

            // The configuration provider reads settings from the system database and gets null for
            // its remaining constructor arguments.
            container.RegisterType<IConfigurationProvider, DefaultConfigurationProvider>("System",
                new InjectionConstructor(
                    new ResolvedParameter<ISettingsDataProvider>("System"),
                    new InjectionParameter<IEncryptionKey>(null),
                    new InjectionParameter<int?>(null),
                    new InjectionParameter<Guid?>(null),
                    new InjectionParameter<bool?>(null)
                    ));

            container.RegisterType<IHostDataProviderEx, HostDataProvider>(
                new InjectionConstructor(new ResolvedParameter<string>(SystemConnectionStringName)));

            AddLogging(container);

            container.RegisterType<IDsClientCertificateDataProvider, DsClientCertificateDataProvider>(
                new InjectionConstructor(new ResolvedParameter<string>(SystemConnectionStringName)));
            container.RegisterType<IDsClientCertificateProvider, DsClientCertificateProvider>();


            container.RegisterFactory<IConfigurationProvider>(c => c.Resolve<IConfigurationProvider>("System"));
            container.AddCacheStorage();
            // The per-resolve lifetime reads the attachment configuration again on every top-level
            // resolve, so settings changed during a run are seen.
            container.RegisterFactory<AttachmentServiceConfig>(c => c.Resolve<IConfigurationProvider>().ReadConfiguration<AttachmentServiceConfig>(), new PerResolveLifetimeManager());
            container.RegisterType<IMemoryCacheWrapper, MemoryCacheWrapper>();
            container.RegisterType<IDirectoryAccessorService, DirectoryAccessorService>();
            container.RegisterType<IFolderProvider, FolderProvider>();

            // Reads key material from the system database right away, which is why building the
            // container fails when that database cannot be reached.
            InitializeEncryptionManager(container);
            container.AddMobiControlIntegration(
                new ResolvedParameter<string>(SystemConnectionStringName),
                new ResolvedParameter<string>(DwConnectionStringName));

            container.AddTorreRelIntegration();

            return container;
        }

        /// <summary>
        /// Registered as an instance, so every resolve of IEncryptionManager returns this one
        /// object for the rest of the run.
        /// </summary>
        private static void InitializeEncryptionManager(IUnityContainer container)
        {
            IEncryptionManager encryptionManager = EncryptionManager.CreateFromDatabase(container.Resolve<IConfigurationManager>().GetConnectionString(SystemConnectionStringName));
            container.RegisterInstance(encryptionManager);
        }

        /// <summary>
        /// Builds an empty Microsoft configuration and a service collection with log4net logging,
        /// from the same file ConfigureLoggerToInfo loads. BuildServiceProvider with the Unity
        /// container places these registrations into that container, so types that need ILogger can
        /// be resolved; the returned provider itself is not kept.
        /// </summary>
        private static void AddLogging(IUnityContainer container)
        {
            var configurationBuilder = new Microsoft.Extensions.Configuration.ConfigurationBuilder();
            Microsoft.Extensions.Configuration.IConfigurationRoot configuration = configurationBuilder.Build();

            var services = new ServiceCollection();
            services.AddSingleton(configuration);

            services.AddLogging(logging =>
            {
                logging.AddLog4Net(@"config\loggingAdmin.config");
            });

            services.BuildServiceProvider(container);
        }

        // NOTE: This method is intended to handle commands line args encoded in Base64.
        // They may come with spaces inside un-encoded, breaking their 'decomposition' into discrete arguments. 
        // decodedString parameter need to be initialized in both branches regardless the returned status
        private static bool TryDecodeBase64Arg(string encodedString, out string decodedString)
        {
            // Input that is not valid Base64 throws FormatException and a null input throws
            // ArgumentNullException; both land in the catch and give false. Bytes are read as
            // UTF-8, so non-ASCII paths and passwords come through unchanged.
            try
            {
                decodedString = Encoding.UTF8.GetString(Convert.FromBase64String(encodedString));
                return true;
            }
            catch
            {
                decodedString = null;
                return false;
            }
        }
    }
}
