/*
 * Backs a diagnostics page that reads installation and database settings from the registry on page
 * load. From there the user can test the database connection, decrypt a pasted value or whole
 * sections of two service config files, and start or stop a connection check against a list of
 * hosts. ConnectionString and DwConnectionString are rebuilt from the fields on every read, so the
 * database check, the decrypt command and the host lookup all use whatever the fields hold at that
 * moment. A successful database check and each decrypt attempt can replace the shared encryption
 * manager, whose keys are tried in a fixed order. The comm client is owned here: one command
 * toggles it between started and stopped, and it is disposed when the application-close event
 * fires.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Data.SqlClient;
using Prism.Commands;
using Prism.Events;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Helpers;
using Dratavo.DorriRo.Utility.Admin.Framework.Tests;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.ViewModels
{
    /// <summary>
    /// Holds two kinds of keys: a host key fixed at construction for registry values, and a
    /// database-backed encryption manager that stays null until a database check or a decrypt loads
    /// it.
    /// </summary>
    [ExportViewModel]
    public class ConfigurationCheckViewModel : HelpDeskPageViewModel, IDisposable
    {
        /// <summary>
        /// Obtained once in the constructor and used only by ReadFromRegistry, to decrypt values it
        /// reports as encrypted.
        /// </summary>
        private readonly IEncryptionKey hostEncryptionKey;
        /// <summary>
        /// Order matters: DecryptCommandImplementation tries these names in this order and keeps
        /// the result of the first key that both recognizes and decrypts the value.
        /// </summary>
        private readonly IList<EncryptionKeyName> encryptionKeyNames = new List<EncryptionKeyName>
        {
            EncryptionKeyName.HostProvided,
            EncryptionKeyName.Engineering,
            EncryptionKeyName.TunnelServer,
            EncryptionKeyName.HostKey,
            EncryptionKeyName.Deprecated
        };

        /// <summary>
        /// Null until CheckDbCommandImplementation or DecryptCommandImplementation loads it; while
        /// null, every key lookup yields null and decryption fails.
        /// </summary>
        private IEncryptionManager? encryptionManager;

        /// <summary>
        /// Owned by this view model: its Connections table feeds the grid, Start and Stop are
        /// driven by the comm command, and Dispose releases it.
        /// </summary>
        private readonly DorriRo.Utility.Admin.Experimental.CommConnectionTest.CommClient commClient = new();

        public ConfigurationCheckViewModel(IEventAggregator eventAggregator, IMutableHelpDeskConfig mutableConfig)
            : base(eventAggregator, mutableConfig)
        {
            this.hostEncryptionKey = EncryptionManager.GetHostEncryptionKey();

            // Each check has its own HealthCheck; the command methods replace its Status as the
            // check moves from Running to its outcome.
            this.CheckDbInfo = new HealthCheck();

            // The lambda awaits the check, so the command hands control back to the UI at the
            // first await while the status updates continue afterwards.
            this.CheckDbCommand = new DelegateCommand(
                async () =>
                {
                    await this.CheckDbCommandImplementation();
                });

            this.CheckConfigurationInfo = new HealthCheck();

            this.CheckConfigurationCommand = new DelegateCommand(
                async () =>
                {
                    await this.CheckConfigurationCommandImplementation();
                });

            this.DecryptCommand = new DelegateCommand(this.DecryptCommandImplementation);
            this.DecryptXmsConfigsCommand = new DelegateCommand(this.DecryptXmsConfigsCommandImplementation);
            this.DecryptTunnelServiceConfigsCommand = new DelegateCommand(this.DecryptTunnelServiceConfigsCommandImplementation);

            this.CheckCommConnectionsCommand = new DelegateCommand(this.CheckCommConnectionsCommandImplementation);

            // The event argument is ignored; closing the application disposes the comm client even
            // if this page is still open.
            eventAggregator.GetEvent<OnApplicationCloseEvent>().Subscribe((b) =>
            {
                this.Dispose();
            });
        }

        /// <summary>
        /// Releases the comm client; it is reached through the application-close subscription set
        /// up in the constructor.
        /// </summary>
        public void Dispose()
        {
            this.commClient.Dispose();
            GC.SuppressFinalize(this);
        }

        public DelegateCommandBase CheckDbCommand { get; }

        public DelegateCommandBase CheckConfigurationCommand { get; }

        public DelegateCommandBase DecryptXmsConfigsCommand { get; }

        public DelegateCommandBase DecryptTunnelServiceConfigsCommand { get; }

        public DelegateCommandBase DecryptCommand { get; }

        public DelegateCommandBase CheckCommConnectionsCommand { get; }

        /// <summary>
        /// These plain auto-properties raise no change notifications; InitializePage fills them and
        /// then refreshes all bindings at once.
        /// </summary>
        public string? InstallationPath { get; set; }

        public string? DbServerName { get; set; }

        /// <summary>
        /// Raises a notification only when the value really changes; InitializePage sets it before
        /// deciding whether to read the user name and password.
        /// </summary>
        private bool dbUseWindowsAuthentication = false;

        public bool DbUseWindowsAuthentication
        {
            get => this.dbUseWindowsAuthentication;
            set
            {
                if (this.dbUseWindowsAuthentication != value)
                {
                    this.dbUseWindowsAuthentication = value;
                    this.NotifyPropertyChanged("DbUseWindowsAuthentication");
                }
            }
        }

        public string? DbUserName { get; set; }

        public string? DbPassword { get; set; }

        public string? DbPrefix { get; set; }

        /// <summary>
        /// Rebuilt on every read from the current field values, so edits in the UI take effect on
        /// the next check without any refresh. With the prefix "QA_", the database is
        /// "QA_DRATAVO_DorriRo_im".
        /// </summary>
        public string ConnectionString =>
            new SqlConnectionStringBuilder
            {
                ["Server"] = this.DbServerName,
                ["Database"] = this.DbPrefix + "DRATAVO_DorriRo_im",
                IntegratedSecurity = this.DbUseWindowsAuthentication,
                UserID = this.DbUserName ?? string.Empty,
                Password = this.DbPassword ?? string.Empty,
                Encrypt = true
            }.ConnectionString;

        /// <summary>
        /// Built exactly like ConnectionString except for the database-name suffix; the comm host
        /// lookup uses it for one of its two host lists.
        /// </summary>
        public string DwConnectionString =>
            new SqlConnectionStringBuilder
            {
                ["Server"] = this.DbServerName,
                ["Database"] = this.DbPrefix + "DRATAVO_DorriRo_dw",
                IntegratedSecurity = this.DbUseWindowsAuthentication,
                UserID = this.DbUserName ?? string.Empty,
                Password = this.DbPassword ?? string.Empty,
                Encrypt = true
            }.ConnectionString;

        public HealthCheck CheckDbInfo { get; set; }

        public HealthCheck CheckConfigurationInfo { get; set; }

        /// <summary>
        /// EncryptedValue is the decrypt command's input; DecryptedValue and DecryptedTextColor are
        /// outputs and need the explicit NotifyPropertyChanged calls those commands make.
        /// </summary>
        public string? EncryptedValue { get; set; }

        public string? DecryptedValue { get; set; }

        public string? DecryptedTextColor { get; set; }

        /// <summary>
        /// A live table owned by the comm client; OnPageLoad raises a change for it so the grid
        /// binds after the page loads.
        /// </summary>
        public DataTable ConnectionsDataTable => this.commClient.Connections;

        /// <summary>
        /// Picks the host source when a check starts: true reads hosts from the two databases,
        /// false parses CommServerAddress.
        /// </summary>
        private bool useCommHostsFromDb;

        public bool UseCommHostsFromDb
        {
            get => this.useCommHostsFromDb;
            set
            {
                if (value != this.useCommHostsFromDb)
                {
                    this.useCommHostsFromDb = value;
                    this.NotifyPropertyChanged("UseCommHostsFromDb");
                }
            }
        }

        /// <summary>
        /// Semicolon-separated host:port entries, parsed only when a check starts with
        /// UseCommHostsFromDb off.
        /// </summary>
        private string? commServerAddress;

        public string? CommServerAddress
        {
            get => this.commServerAddress;
            set
            {
                if (value != this.commServerAddress)
                {
                    this.commServerAddress = value;
                    this.NotifyPropertyChanged("CommServerAddress");
                }
            }
        }

        /// <summary>
        /// Changed only by CheckCommConnectionsCommandImplementation; the two read-only properties
        /// below derive from it, so that method raises notifications for both.
        /// </summary>
        private bool commConnectionCheckStarted = false;

        public bool CommConnectionCheckStarted => this.commConnectionCheckStarted;

        public string CommConnectionCheckStartStopButtonCaption => this.commConnectionCheckStarted ? "Stop" : "Start";

        /// <summary>
        /// Registry values are reread on every page load, so edits in the fields are replaced by
        /// the stored settings each time the page opens.
        /// </summary>
        protected override void OnPageLoad()
        {
            base.OnPageLoad();
            this.InitializePage();
            this.NotifyPropertyChanged("ConnectionsDataTable");
        }

        /// <summary>
        /// ReadFromRegistry throws InvalidOperationException when a value is missing, so a missing
        /// install path, server or prefix ends the load early. The user name and password are read
        /// only when Windows authentication is off; otherwise they keep their earlier values.
        /// </summary>
        private void InitializePage()
        {
            this.InstallationPath = this.ReadFromRegistry("InstallPath");
            this.DbServerName = this.ReadFromRegistry("ValraNixDatabaseAddress");
            this.DbPrefix = this.ReadFromRegistry("SADBNamePrefix");

            this.DbUseWindowsAuthentication = this.ReadBooleanFromRegistry("ValraNixDatabaseIntegratedSecurity");
            if (!this.DbUseWindowsAuthentication)
            {
                this.DbUserName = this.ReadFromRegistry("ValraNixDatabaseUserName");
                this.DbPassword = this.ReadFromRegistry("ValraNixDatabasePassword");
            }

            this.NotifyAllPropertiesChanged();
        }

        /// <summary>
        /// While a check is running the command is ignored, so repeated clicks do not start
        /// overlapping checks.
        /// </summary>
        private async Task CheckDbCommandImplementation()
        {
            if (!this.CheckDbInfo.Status.IsTestRunning)
            {
                this.CheckDbInfo.Status = new StatusInfo(StatusState.Running);

                try
                {
                    // Captured once, so the connection test and the key loading use the same
                    // settings even if the fields change during the await.
                    var connectionString = this.ConnectionString;
                    // await using disposes the connection asynchronously only after the key
                    // loading below has run.
                    await using var connection = new SqlConnection(connectionString);
                    // The inner catch reports failures to open or to load keys as Failed. The
                    // outer catch reports errors raised before that, such as from building the
                    // string or constructing the connection, as Error.
                    try
                    {
                        await connection.OpenAsync();
                        // Keys are loaded only after the connection opens, so a Succeeded status
                        // means the manager now comes from this database.
                        this.encryptionManager = EncryptionManager.CreateFromDatabase(connectionString);
                        this.CheckDbInfo.Status = new StatusInfo(StatusState.Succeeded);
                    }
                    catch (Exception ex)
                    {
                        this.CheckDbInfo.Status = new StatusInfo(StatusState.Failed, ex);
                    }
                }
                catch (Exception ex)
                {
                    this.CheckDbInfo.Status = new StatusInfo(StatusState.Error, ex);
                }
            }
        }

        private async Task CheckConfigurationCommandImplementation()
        {
            this.CheckConfigurationInfo.Status = new StatusInfo(StatusState.Running);

            await Task.Delay(2000);

            this.CheckConfigurationInfo.Status = new StatusInfo(StatusState.Failed, new NotImplementedException("Check not implemented yet"));
        }

        /// <summary>
        /// Empty input clears the output and returns without loading keys. Otherwise the output is
        /// either the first successful decryption in black or a failure message in red.
        /// </summary>
        private void DecryptCommandImplementation()
        {
            this.DecryptedValue = string.Empty;

            var encryptedValue = this.EncryptedValue;
            if (string.IsNullOrEmpty(encryptedValue))
            {
                this.NotifyPropertyChanged("DecryptedValue");
                return;
            }

            try
            {
                // Key loading is retried on every decrypt. A CryptographicException keeps whatever
                // manager was loaded before; while it is still null the value fails to decrypt.
                // Other exceptions propagate.
                this.encryptionManager = EncryptionManager.CreateFromDatabase(this.ConnectionString);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
            }

            string? decryptedValue = null;
            // A key is skipped when it is missing, when IsEncrypted rejects the value, or when
            // TryDecrypt fails; the loop stops at the first success.
            foreach (var encryptionKeyName in this.encryptionKeyNames)
            {
                var encryptionKey = this.encryptionManager?.GetEncryptionKey(encryptionKeyName);

                if (encryptionKey != null && encryptionKey.IsEncrypted(encryptedValue) && encryptionKey.TryDecrypt(encryptedValue, out decryptedValue))
                {
                    break;
                }
            }

            // Null here means no key produced a value, which includes the case where no manager
            // could be loaded.
            if (decryptedValue == null)
            {
                this.DecryptedValue = "Failed to decrypt";
                this.DecryptedTextColor = "Red";
            }
            else
            {
                this.DecryptedValue = decryptedValue;
                this.DecryptedTextColor = "Black";
            }

            this.NotifyPropertyChanged("DecryptedValue");
            this.NotifyPropertyChanged("DecryptedTextColor");
        }

        private void DecryptXmsConfigsCommandImplementation()
        {
            // InstallationPath comes from InitializePage; if it were null, Path.Combine would
            // throw ArgumentNullException out of the command.
            var configFilePath = Path.Combine(this.InstallationPath!, @"NetCoreServer\Dratavo.DorriRo.Hosting.Service.dll.config");
            var sectionNames = new string[] { "oAuthConfig", "connectionStrings" };

            this.DecryptConfigSections(configFilePath, sectionNames);
        }

        private void DecryptTunnelServiceConfigsCommandImplementation()
        {
            // Same flow as the other config command, but for the tunnel host's config file and a
            // single section.
            var configFilePath = Path.Combine(this.InstallationPath!, @"NetCoreServer\Dratavo.DorriRo.Tunnel.Service.Host.dll.config");
            var sectionNames = new string[] { "tunnelService" };

            this.DecryptConfigSections(configFilePath, sectionNames);
        }

        /// <summary>
        /// The output is cleared first. A missing file stops with a message box before any section
        /// is read. Otherwise the sections that succeed are joined with blank lines, and all
        /// per-section errors are shown together in a single message box.
        /// </summary>
        private void DecryptConfigSections(string configFilePath, IEnumerable<string> sectionNames)
        {
            this.DecryptedValue = string.Empty;
            this.DecryptedTextColor = "Black";
            this.NotifyPropertyChanged("DecryptedValue");
            this.NotifyPropertyChanged("DecryptedTextColor");

            if (!File.Exists(configFilePath))
            {
                MessageBox.Show($"Failed to find configuration file '{configFilePath}'");
                return;
            }

            var sectionStrings = new List<string>();
            var errorMessages = new List<string>();

            foreach (var sectionName in sectionNames)
            {
                try
                {
                    sectionStrings.Add(this.DecryptConfigSection(configFilePath, sectionName));
                }
                catch (Exception ex)
                {
                    errorMessages.Add(ex.Message);
                }
            }

            if (errorMessages.Count > 0)
            {
                MessageBox.Show(string.Join("\n", errorMessages.ToArray()));
            }

            this.DecryptedValue = string.Join("\n\n", sectionStrings.ToArray());
            this.NotifyPropertyChanged("DecryptedValue");
        }

        /// <summary>
        /// The file is opened again for each section. GetSection returns null for an unknown
        /// section name, and the exception that follows is collected as an error message by
        /// DecryptConfigSections.
        /// </summary>
        private string DecryptConfigSection(string configFilePath, string sectionName)
        {
            var configFileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
            var config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);

            return config.GetSection(sectionName).SectionInformation.GetRawXml();
        }

        /// <summary>
        /// Reads a string value from the application's registry location. Plain and encrypted
        /// values are both accepted, because the value is decrypted with the host key only when
        /// that key reports it as encrypted.
        /// </summary>
        private string ReadFromRegistry(string valueName)
        {
            var valueString = RegistryHelper.Instance.LoadRegistryString(valueName, "ValraNix");

            if (valueString == null)
            {
                throw new InvalidOperationException($"Failed to read {valueName} from registry");
            }

            if (this.hostEncryptionKey.IsEncrypted(valueString))
            {
                valueString = this.hostEncryptionKey.Decrypt(valueString);
            }

            return valueString;
        }

        /// <summary>
        /// Unlike ReadFromRegistry, there is no missing-value check and no decryption; the helper's
        /// result is returned as is.
        /// </summary>
        private bool ReadBooleanFromRegistry(string valueName)
        {
            return RegistryHelper.Instance.LoadRegistryBooleanValue(valueName);
        }

        /// <summary>
        /// Works as a toggle. When a check is running, it stops the client and returns. Otherwise
        /// it builds a host list and starts the client. In manual mode with an empty address it
        /// returns without starting, so the state stays stopped.
        /// </summary>
        private void CheckCommConnectionsCommandImplementation()
        {
            if (this.commConnectionCheckStarted)
            {
                this.commClient.Stop();

                this.commConnectionCheckStarted = false;
                this.NotifyPropertyChanged("CommConnectionCheckStarted");
                this.NotifyPropertyChanged("CommConnectionCheckStartStopButtonCaption");

                return;
            }

            var hostList = new List<DorriRo.Utility.Admin.Experimental.CommConnectionTest.HostModel>();

            // Each database lookup is tried on its own and its exceptions are discarded, so one
            // source can still supply hosts if the other fails; if both fail, the client starts
            // with an empty list.
            if (this.useCommHostsFromDb)
            {
                try
                {
                    var landanixList = DorriRo.Utility.Admin.Experimental.CommConnectionTest.HostDataProvider.GetLandanixList(this.DwConnectionString);
                    hostList.AddRange(landanixList);
                }
                catch { }

                try
                {
                    var xdsList = DorriRo.Utility.Admin.Experimental.CommConnectionTest.HostDataProvider.GetXdsList(this.ConnectionString);
                    hostList.AddRange(xdsList);
                }
                catch { }
            }
            else
            {
                if (string.IsNullOrEmpty(this.commServerAddress))
                {
                    return;
                }

                foreach (var entry in this.commServerAddress.Split(';'))
                {
                    var hostAndPort = entry.Split(':');
                    if (hostAndPort.Length == 2)
                    {
                        if (int.TryParse(hostAndPort[1], out int port))
                        {
                            // Manually entered hosts get an empty server type and the fixed id
                            // "(custom)" in place of values from the database.
                            var host = new DorriRo.Utility.Admin.Experimental.CommConnectionTest.HostModel()
                            {
                                ServerType = "",
                                HostId = "(custom)",
                                Host = hostAndPort[0],
                                CommPort = port
                            };

                            hostList.Add(host);
                        }
                    }
                }
            }

            // The started flag is set only after Start returns, so if Start throws, the page still
            // shows the check as stopped.
            this.commClient.Start(hostList);

            this.commConnectionCheckStarted = true;
            this.NotifyPropertyChanged("CommConnectionCheckStarted");
            this.NotifyPropertyChanged("CommConnectionCheckStartStopButtonCaption");
        }
    }
}
