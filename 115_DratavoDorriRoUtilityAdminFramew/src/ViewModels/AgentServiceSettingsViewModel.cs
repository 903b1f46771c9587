/*
 * Page view model for the agent service settings: editing its port, running port and certificate
 * health tests, and generating a new agent certificate. Port edits are validated only while the
 * service toggle is on and the service is installed. A valid port is written to the mutable agent
 * service config as soon as the property change completes, so ApplyChanges only checks that the
 * port is valid. Each test command uses a TestStartStopStatus to ignore clicks while its test is
 * running. Generating a certificate imports it, stores its thumbprint in the mutable config,
 * writes its expiry to the system database and flags that a service restart is required.
 */
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using log4net;
using Prism.Commands;
using Prism.Events;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Utility.Admin.Framework.Attributes;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.Tests;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using Resources = Dratavo.DorriRo.Utility.Admin.Framework.Properties.Resources;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    [ExportViewModel]
    public class AgentServiceSettingsViewModel : HelpDeskPageViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AgentServiceSettingsViewModel));
        private string _agentServicePort;
        private bool _serviceRestartRequired;

        public AgentServiceSettingsViewModel(IEventAggregator eventAggregator, 
                                            IMutableHelpDeskConfig mutableConfig, 
                                            ILiveHelpDeskConfig liveConfig, 
                                            IAgentServiceMonitor agentServiceMonitor, 
                                            IAgentCertificateProvider agentCertificateProvider, 
                                            IMutableAgentServiceConfig mutableAgentServiceConfig, 
                                            ILiveAgentServiceConfig liveAgentServiceConfig) : base(eventAggregator, mutableConfig, null, mutableAgentServiceConfig, null, null, agentServiceMonitor, null, null)
        {
            // Checked here because the port is read from it just below; the other constructor
            // arguments are not checked.
            if (mutableAgentServiceConfig == null)
            {
                throw new ArgumentNullException(nameof(mutableAgentServiceConfig));
            }

            LiveConfig = liveConfig;
            LiveAgentServiceConfig = liveAgentServiceConfig;
            AgentCertificateProvider = agentCertificateProvider;

            // Invariant culture keeps the text free of group separators, so port 8443 becomes
            // "8443".
            _agentServicePort = mutableAgentServiceConfig.Port.ToString(CultureInfo.InvariantCulture);

            AgentServiceHealthCheck = new HealthCheck();
            AgentCertificateHealthCheck = new HealthCheck();

            // The Task returned by OnRunPortTest is not awaited. The command returns at the
            // method's first await, and the test continues in the background.
            RunPortTestCommand = new DelegateCommand(() =>
            {
                OnRunPortTest();
            });

            RunCertificateTestCommand = new DelegateCommand(() =>
            {
                OnRunCertificateTest();
            });

            GenerateCertificateCommand = new DelegateCommand(GenerateAgentCertificate);

            TestPortStatus = new TestStartStopStatus();
            TestCertificateStatus = new TestStartStopStatus();
        }

        public HealthCheck AgentServiceHealthCheck { get; }
        public HealthCheck AgentCertificateHealthCheck { get; }
        public DelegateCommandBase RunPortTestCommand { get; }
        public DelegateCommandBase RunCertificateTestCommand { get; }
        public DelegateCommandBase GenerateCertificateCommand { get; }

        /// <summary>
        /// Both rules apply only while IsAgentServicePortRequired is true. In that case empty text
        /// fails, and so does a value outside 1 to 65535; both failures use the
        /// Invalid_Port_Message resource.
        /// </summary>
        [RequiredIf(PropertyName = nameof(IsAgentServicePortRequired),
            DesiredPropertyValue = true,
            AllowEmptyStrings = false,
            ErrorMessageResourceName = "Invalid_Port_Message",
            ErrorMessageResourceType = typeof(Resources))]
        [RangeIf(nameof(IsAgentServicePortRequired),
            true,
            1,
            65535,
            ErrorMessageResourceName = "Invalid_Port_Message",
            ErrorMessageResourceType = typeof(Resources))]
        public string AgentServicePort
        {
            get
            {
                return _agentServicePort;
            }
            set
            {
                // Assigning the same text raises no notification.
                if (_agentServicePort != value)
                {
                    _agentServicePort = value;
                    NotifyPropertyChanged(nameof(AgentServicePort));
                }
            }
        }

        /// <summary>
        /// A null monitor counts as not installed.
        /// </summary>
        public bool IsAgentServiceInstalled => AgentServiceMonitor?.IsInstalled == true;

        public bool IsAgentServicePortRequired => AgentServiceToggle && IsAgentServiceInstalled;

        public bool ServiceRestartRequired
        {
            get
            {
                return _serviceRestartRequired;
            }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _serviceRestartRequired = value;
                NotifyPropertyChanged(nameof(ServiceRestartRequired));
            }
        }

        public TestStartStopStatus TestPortStatus { get; }
        public TestStartStopStatus TestCertificateStatus { get; }

        private ILiveHelpDeskConfig LiveConfig { get; }

        private ILiveAgentServiceConfig LiveAgentServiceConfig { get; }

        private IAgentCertificateProvider AgentCertificateProvider { get; }

        /// <summary>
        /// The port is written to config during editing, so this only re-validates it. A false
        /// result makes PagesModule.Save stop. When the feature is off or the service is not
        /// installed, the result is always true.
        /// </summary>
        public override bool ApplyChanges()
        {
            var result = true;

            if (FeatureToggles.IsEnabled("AgentService") && IsAgentServiceInstalled)
            {
                result &= ApplyPortChange(nameof(AgentServicePort), AgentServicePort);
            }

            return result;
        }

        protected override void OnPropertyChangedCompleted(string propertyName)
        {
            // Writes a valid port straight to the mutable config on each edit. Invalid or
            // unparsable text leaves the previous port in the config.
            if (FeatureToggles.IsEnabled("AgentService") && IsAgentServiceInstalled && propertyName == nameof(AgentServicePort))
            {
                var port = GetPort(propertyName, AgentServicePort);
                if (port != null)
                {
                    MutableAgentServiceConfig.SetPortNumber(port.Value);
                }
            }

            // The base handler runs after the config has already been updated.
            base.OnPropertyChangedCompleted(propertyName);
        }

        private async Task OnRunPortTest()
        {
            // Guards against re-entry: a second click while the test is running returns at once.
            if (TestPortStatus.Running)
            {
                return;
            }

            TestPortStatus.Running = true;

            // With the feature off, or a health check already running, nothing is started and
            // Running is reset straight away.
            if (FeatureToggles.IsEnabled("AgentService") && !(AgentServiceHealthCheck.Status.IsTestRunning))
            {
                await RunAgentServiceHealthCheck();
            }

            // RunAgentServiceHealthCheck catches its exceptions, so this reset also happens after
            // a failed test.
            TestPortStatus.Running = false;
        }

        private async Task OnRunCertificateTest()
        {
            if (TestCertificateStatus.Running)
            {
                return;
            }

            TestCertificateStatus.Running = true;

            if (!(AgentCertificateHealthCheck.Status.IsTestRunning))
            {
                await RunAgentCertificateHealthCheck();
            }

            TestCertificateStatus.Running = false;
        }

        private async Task RunAgentServiceHealthCheck()
        {
            try
            {
                // Failures while building or running the test go to the health check's
                // OnInitializationException instead of escaping the command.
                await AgentServiceHealthCheck.RunTest(new AgentServiceTest(LiveAgentServiceConfig, LiveConfig, true));
            }
            catch(Exception ex)
            {
                AgentServiceHealthCheck.OnInitializationException(ex);
            }
        }

        private async Task RunAgentCertificateHealthCheck()
        {
            try
            {
                await AgentCertificateHealthCheck.RunTest(new AgentCertificateTest(AgentCertificateProvider));
            }
            catch(Exception ex)
            {
                AgentCertificateHealthCheck.OnInitializationException(ex);
            }
        }

        /// <summary>
        /// Returns null when validation fails for the property or the text is not an int: "8080"
        /// gives 8080, while "" and "abc" give null.
        /// </summary>
        private int? GetPort(string propertyName, string propertyValue)
        {
            if(!IsPropertyValid(propertyName))
            {
                return null;
            }

            if(string.IsNullOrEmpty(propertyValue) || !int.TryParse(propertyValue, out var port))
            {
                return null;
            }

            return port;
        }

        private bool ApplyPortChange(string propertyName, string propertyValue)
        {
            var port = GetPort(propertyName, propertyValue);
            if(port == null)
            {
                Log.WarnFormat("Invalid port number for {0}: {1}", propertyName, propertyValue);
                return false;
            }

            // Only validates; the port itself was written in OnPropertyChangedCompleted.
            return true;
        }

        private void GenerateAgentCertificate()
        {
            try
            {
                var generatedCertificate = AgentCertificateProvider.GenerateNewCertificate(true);
                AgentCertificateProvider.ImportCertificateToStore(generatedCertificate);
                var mutableAgentServiceConfig = MutableAgentServiceConfig;

                // The thumbprint is stored only after the import succeeded. A failure in any later
                // step goes to the error box, and steps already done stay done, for example an
                // imported certificate whose expiry was not recorded.
                mutableAgentServiceConfig.SetCertificateThumbprint(generatedCertificate.Thumbprint);
                UpdateAgentCertificateExpiryDate(generatedCertificate.NotAfter);

                // The restart flag is set only after every step succeeded.
                ServiceRestartRequired = true;
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.Certificate_Agent_Server_Generate_Success), string.Format(CultureInfo.CurrentCulture, Resources.Certificate_Agent_Certificate_Label), MessageBoxButton.OK, MessageBoxImage.Information);

            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message, string.Format(CultureInfo.CurrentCulture, Resources.Certificate_Agent_Certificate_Label), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static void UpdateAgentCertificateExpiryDate(DateTime expiryDate)
        {
            var configurationManager = new ConfigurationManager();
            // Reads the SystemDatabaseConnection connection string again on every call.
            var connectionString = configurationManager.GetConnectionString("SystemDatabaseConnection");
            var settingsDataProvider = new SettingsDataProvider(connectionString);

            // Converts the expiry to UTC and formats it with the invariant culture's general
            // pattern, MM/dd/yyyy HH:mm:ss.
            var expiryDateString = expiryDate.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
            settingsDataProvider.SetGlobalSetting("AgentCertificateExpiryDate", null, expiryDateString);
        }
    }
}
