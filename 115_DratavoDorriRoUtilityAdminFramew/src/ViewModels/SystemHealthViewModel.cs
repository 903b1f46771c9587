/*
 * Runs a set of health checks on demand and exposes each result as a bindable HealthCheck.
 * RunTestCommand calls OnRunTest. OnRunTest uses the shared TestStatus flag to refuse overlapping
 * rounds, starts each check that is not already running, and waits for all of them together. Some
 * checks depend on a feature toggle or on the help-desk service being installed. Most checks go
 * through HealthCheck.RunTest with a test built from live configuration and send failures to
 * OnInitializationException. The certificates check instead runs up to three certificate tests in
 * parallel under a timeout and sets the combined status itself.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using log4net;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Providers.Certificates;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.Tests;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    [ExportViewModel]
    public class SystemHealthViewModel : HelpDeskPageViewModel
    {
        /// <summary>
        /// Used only by the location service test, together with the repository below.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly IServiceInstanceRepository _serviceInstanceRepository;

        /// <summary>
        /// Used only to log location service check failures.
        /// </summary>
        protected ILog Log
        {
            get;
        } = LogManager.GetLogger(typeof(SystemHealthViewModel));

        public SystemHealthViewModel(
            IEventAggregator eventAggregator,
            IMutableHelpDeskConfig mutableConfig,
            ILiveHelpDeskConfig liveConfig,
            IHelpdeskCertificateProvider certificateProvider,
            IAgentCertificateProvider agentCertificateProvider,
            IDsClientCertificateProvider dsClientCertificateProvider,
            IHelpDeskServiceMonitor dorriRoServiceMonitor,
            IAgentServiceMonitor agentServiceMonitor,
            IMutableTunnelConfig mutableTunnelConfig,
            IMutableAgentServiceConfig mutableAgentServiceConfig,
            IMutableLocationServiceConfig mutableLocationServiceConfig,
            ILiveAgentServiceConfig liveAgentServiceConfig,
            ILiveLocationServiceConfig liveLocationServiceConfig,
            HttpClient httpClient,
            IServiceInstanceRepository serviceInstanceRepository
            ) : base(eventAggregator, mutableConfig, mutableTunnelConfig, mutableAgentServiceConfig, mutableLocationServiceConfig, dorriRoServiceMonitor, agentServiceMonitor, null, null)

        {
            // The live configs and certificate providers are kept so a fresh test object can be
            // built on every run; the base constructor gets null for its last two arguments.
            _httpClient = httpClient;
            _serviceInstanceRepository = serviceInstanceRepository;
            LiveConfig = liveConfig;
            LiveAgentConfig = liveAgentServiceConfig;
            LiveLocationConfig = liveLocationServiceConfig;
            CertificateProvider = certificateProvider;
            AgentCertificateProvider = agentCertificateProvider;
            DsClientCertificateProvider = dsClientCertificateProvider;
            // The lambda discards the Task returned by OnRunTest, so the command returns once
            // OnRunTest first awaits.
            RunTestCommand = new DelegateCommand(() => { this.OnRunTest(); });
            // Every HealthCheck is created up front, so bindings have targets before any run.
            HelpDeskServiceHealthTest = new HealthCheck();
            WebConsoleHealthTest = new HealthCheck();
            KeysHealthTest = new HealthCheck();
            CertificatesHealthTest = new HealthCheck();
            MobiControlHealthTest = new HealthCheck();
            TunnelServiceHealthTest = new HealthCheck();
            AgentServiceHealthTest = new HealthCheck();
            LocationServiceHealthTest = new HealthCheck();
            TestStatus = new TestStartStopStatus();
        }

        /// <summary>
        /// Reads false instead of throwing when HelpDeskServiceMonitor is null.
        /// </summary>
        public bool IsHelpDeskInstalled => HelpDeskServiceMonitor?.IsInstalled ?? false;
        public DelegateCommandBase RunTestCommand { get; }
        public HealthCheck HelpDeskServiceHealthTest { get; }
        public HealthCheck TunnelServiceHealthTest { get; }
        public HealthCheck LocationServiceHealthTest { get; }
        public HealthCheck WebConsoleHealthTest { get; }
        public HealthCheck KeysHealthTest { get; }
        public HealthCheck CertificatesHealthTest { get; }
        public HealthCheck MobiControlHealthTest { get; }
        public HealthCheck AgentServiceHealthTest { get; }
        public TestStartStopStatus TestStatus { get; }

        private ILiveHelpDeskConfig LiveConfig { get; }
        private ILiveAgentServiceConfig LiveAgentConfig { get; }
        private ILiveLocationServiceConfig LiveLocationConfig { get; }
        private IHelpdeskCertificateProvider CertificateProvider { get; }
        private IAgentCertificateProvider AgentCertificateProvider { get; }
        private IDsClientCertificateProvider DsClientCertificateProvider { get; }
        
        private async Task OnRunTest()
        {
            // A second press while a round is in progress does nothing; Running is cleared only
            // after the awaited checks finish.
            if (TestStatus.Running)
            {
                return;
            }

            TestStatus.Running = true;
            var tasks = new List<Task>();

            // Each check is also skipped if its own status says it is still running, so one check
            // is never started twice.
            if (!HelpDeskServiceHealthTest.Status.IsTestRunning)
            {
                tasks.Add(RunHelpDeskServiceHealthTest());
            }

            if (!TunnelServiceHealthTest.Status.IsTestRunning)
            {
                tasks.Add(RunTunnelServiceHealthTest());
            }

            // The agent check needs the AgentService toggle; further down, the certificates check
            // needs the help-desk service to be installed.
            if (FeatureToggles.IsEnabled("AgentService") && !AgentServiceHealthTest.Status.IsTestRunning)
            {
                tasks.Add(RunAgentServiceHealthTest());                
            }

            if (!LocationServiceHealthTest.Status.IsTestRunning)
            {
                tasks.Add(RunLocationServiceHealthTest());
            }

            if (!WebConsoleHealthTest.Status.IsTestRunning)
            {
                tasks.Add(RunWebConsoleHealthTest());
            }

            if (HelpDeskServiceMonitor.IsInstalled && !CertificatesHealthTest.Status.IsTestRunning)
            {
                tasks.Add(RunCertificatesHealthTest());
            }

            if (!KeysHealthTest.Status.IsTestRunning)
            {
                tasks.Add(RunKeysHealthTest());
            }

            if (!MobiControlHealthTest.Status.IsTestRunning)
            {
                tasks.Add(RunMobiControlHealthTest());
            }

            // If no check was started, the wait is skipped and Running resets at once.
            if (tasks.Count > 0)
            {
                await Task.WhenAll(tasks);
            }

            TestStatus.Running = false;
        }

        private async Task RunHelpDeskServiceHealthTest()
        {
            try
            {
                // Failures from building or running the test go to the check's
                // OnInitializationException, so they appear in its status instead of reaching the
                // WhenAll in OnRunTest.
                await HelpDeskServiceHealthTest.RunTest(new DorriRoServiceTest(LiveConfig, false));
            }
            catch (Exception ex)
            {
                HelpDeskServiceHealthTest.OnInitializationException(ex);
            }
        }

        private async Task RunTunnelServiceHealthTest()
        {
            try
            {
                await TunnelServiceHealthTest.RunTest(new TunnelServiceTest(LiveConfig, false));
            }
            catch (Exception ex)
            {
                TunnelServiceHealthTest.OnInitializationException(ex);
            }
        }

        private async Task RunAgentServiceHealthTest()
        {
            try
            {
                await AgentServiceHealthTest.RunTest(new AgentServiceTest(LiveAgentConfig, LiveConfig, false));                
            }
            catch (Exception ex)
            {
                AgentServiceHealthTest.OnInitializationException(ex);
            }
        }

        private async Task RunLocationServiceHealthTest()
        {
            try
            {
                // Unlike the other tests, this one is built with localServiceOnly true and its
                // failures are also logged.
                await LocationServiceHealthTest.RunTest(new LocationServiceTest(LiveLocationConfig, LiveConfig, _httpClient, _serviceInstanceRepository, localServiceOnly: true));
            }
            catch (Exception ex)
            {
                // The exception is logged before it is recorded in the check's status.
                Log.Error("An error occurred during the Location Service Health Test.", ex);
                LocationServiceHealthTest.OnInitializationException(ex);
            }
        }

        private async Task RunWebConsoleHealthTest()
        {
            try
            {
                await WebConsoleHealthTest.RunTest(new WebConsoleTest(LiveConfig));
            }
            catch (Exception ex)
            {
                WebConsoleHealthTest.OnInitializationException(ex);
            }
        }

        /// <summary>
        /// Sets CertificatesHealthTest.Status directly instead of using HealthCheck.RunTest. Each
        /// applicable certificate test runs on the thread pool through RunTest's timeout wrapper,
        /// and the failures are combined after all of them finish.
        /// </summary>
        private async Task RunCertificatesHealthTest()
        {
            var tasks = new List<Task>();
            Exception managementServiceException = null;
            Exception agentServiceException = null;
            var exceptions = new List<Exception>();

            // The DS client test runs only if CheckMobiControlVersion approves it with
            // isManualTest set; its exception goes into the list directly, without a label.
            if (DsClientCertificateProvider.CheckMobiControlVersion(isManualTest: true))
            {
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        await RunTest(new DsClientCertificateTest(DsClientCertificateProvider));
                    }
                    catch (Exception e)
                    {
                        exceptions.Add(e);
                    }
                }));
            }
            
            // The help-desk and agent failures are kept in separate variables so they can be
            // labelled with a service display name once all tasks finish.
            if (HelpDeskServiceMonitor.IsInstalled)
            {
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        await RunTest(new CertificateTest(LiveConfig.FileServerConfig.Port, CertificateProvider));
                    }
                    catch (Exception ex)
                    {
                        managementServiceException = ex;
                    }
                }));
            }

            if (AgentServiceMonitor.IsInstalled)
            {
                tasks.Add(Task.Run(async () =>
                {
                    try
                    {
                        await RunTest(new AgentCertificateTest(AgentCertificateProvider));
                    }
                    catch (Exception ex)
                    {
                        agentServiceException = ex;
                    }
                }));
            }
            
            // If no test applies, the status becomes None with no exception, not Healthy.
            if (tasks.Count <= 0)
            {
                CertificatesHealthTest.Status = new StatusInfo { StatusState= StatusState.None, Exception = null};
                return;
            }

            // Working is set before the wait so the status shows progress while the tests run.
            CertificatesHealthTest.Status = new StatusInfo { StatusState = StatusState.Working };
            await Task.WhenAll(tasks);

            if (managementServiceException != null)
            {
                exceptions.Add(new AggregateException(Resources.HelpDesk_Service_Display_Name + ":", managementServiceException));
            }

            if (agentServiceException != null)
            {
                exceptions.Add(new AggregateException(Resources.Agent_Service_Display_Name + ":", agentServiceException));
            }
               
            // No exceptions gives null, and a single one is used as it is. More than one are
            // wrapped, e.g. help-desk and agent failures together give an AggregateException
            // holding two labelled AggregateExceptions.
            var certificatesException = exceptions.IsNullOrEmpty() ? null : (exceptions.Count == 1 ? exceptions[0] : new AggregateException(string.Empty, exceptions));

            // A null exception means Healthy; otherwise HealthCheck.IsWarningException chooses
            // between Warning and Error.
            CertificatesHealthTest.Status = new StatusInfo
            {
                StatusState = certificatesException == null ? StatusState.Healthy : HealthCheck.IsWarningException(certificatesException) ? StatusState.Warning : StatusState.Error,
                Exception = certificatesException
            };
        }

        private async Task RunTest(IHealthCheckTest test)
        {
            // Waits on the test with AppSettings.HealthCheckTimeout. The last argument is a
            // callback that throws an InvalidOperationException carrying the timeout message. The
            // lambdas in RunCertificatesHealthTest catch it and record it like any other test
            // failure.
            await TaskExtensions.AwaitWithTimeout(test.Run(), AppSettings.HealthCheckTimeout, null, () =>
            {
                throw new InvalidOperationException(Resources.Error_HealthCheck_Timeout);                
            });
        }

        private async Task RunKeysHealthTest()
        {
            try
            {
                // A failure here is recorded through OnInitializationException, like the other
                // single checks.
                await KeysHealthTest.RunTest(new KeysTest(LiveConfig));
            }
            catch (Exception ex)
            {
                KeysHealthTest.OnInitializationException(ex);
            }
        }

        private async Task RunMobiControlHealthTest()
        {
            try
            {
                await MobiControlHealthTest.RunTest(new MobiControlTest(LiveConfig));
            }
            catch (Exception ex)
            {
                MobiControlHealthTest.OnInitializationException(ex);
            }
        }
    }
}
