/*
 * Backs a developer page whose two commands install or uninstall either the main service or the
 * agent service by running sc with paths from DevEnvironment. Both commands share one routine. It
 * asks the service monitor whether to delete or create, waits for sc to exit, refreshes the
 * monitor and judges success by whether the service is then absent or present. The routine blocks
 * the UI thread while it waits, and it ends by refreshing every binding, including the two
 * installed flags.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.Utilities;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.ViewModels
{
    [ExportViewModel]
    public class DeveloperToolsViewModel : HelpDeskPageViewModel
    {
        /// <summary>
        /// Only the main and agent service monitors reach the base; the other configs and monitors
        /// are passed as null.
        /// </summary>
        public DeveloperToolsViewModel(IEventAggregator eventAggregator, IMutableHelpDeskConfig mutableConfig, IHelpDeskServiceMonitor serviceMonitor, IAgentServiceMonitor agentServiceMonitor)
            : base(eventAggregator,
                mutableConfig,
                mutableTunnelConfig: null,
                mutableAgentServiceConfig: null,
                mutableLocationServiceConfig: null,
                helpDeskServiceMonitor: serviceMonitor,
                agentServiceMonitor: agentServiceMonitor,
                locationServiceMonitor: null,
                null)
        {
            this.InstallServiceCommand = new DelegateCommand(this.InstallService);
            this.InstallAgentServiceCommand = new DelegateCommand(this.InstallAgentService);
        }

        public DelegateCommandBase InstallServiceCommand { get; }

        public DelegateCommandBase InstallAgentServiceCommand { get; }

        /// <summary>
        /// Read from the monitors on each access; InstallService raises NotifyAllPropertiesChanged
        /// so these flags update after an install or uninstall.
        /// </summary>
        public bool IsServiceInstalled => this.HelpDeskServiceMonitor.IsInstalled;

        public bool IsAgentServiceInstalled => this.AgentServiceMonitor.IsInstalled;

        private void InstallService()
        {
            this.InstallService(this.HelpDeskServiceMonitor, Dratavo.DorriRo.Utility.Admin.Framework.Services.HelpDeskServiceMonitor.HelpDeskServiceName, "DRATAVO DorriRo Service", DevEnvironment.ServiceExePath);
        }

        private void InstallAgentService()
        {
            this.InstallService(this.AgentServiceMonitor, Dratavo.DorriRo.Utility.Admin.Framework.Services.AgentServiceMonitor.AgentServiceName, "DRATAVO DorriRo Agent Service", DevEnvironment.AgentServiceExePath);
        }

        /// <summary>
        /// Uninstalling needs a Yes answer, with No as the default button; creating a service asks
        /// for no confirmation.
        /// </summary>
        private void InstallService(IServiceMonitor serviceMonitor, string serviceName, string displayName, string pathToExe)
        {
            // The configured sc path is turned into an absolute path before the process is
            // started.
            string scPath = new FileInfo(DevEnvironment.ScPath).FullName;

            if (serviceMonitor.IsInstalled)
            {
                if (MessageBox.Show(
                        string.Format(CultureInfo.CurrentCulture, "Are you sure you want to uninstall the {0}?", displayName),
                        "Confirm",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // A running service is stopped first and given a fixed five seconds before
                    // deletion is requested.
                    if (serviceMonitor.Status == ServiceControllerStatus.Running)
                    {
                        serviceMonitor.StopService(this);
                        Thread.Sleep(5000);
                    }

                    // The service name is quoted so a name with spaces reaches sc as one argument.
                    var startInfo = new ProcessStartInfo(scPath, "delete \"" + serviceName + "\"");
                    var process = Process.Start(startInfo);
                    // Success is decided by the refreshed monitor, not by sc's exit code; if
                    // Process.Start returns null, success stays false.
                    bool success = false;
                    if (process != null)
                    {
                        process.WaitForExit();
                        serviceMonitor.Refresh();
                        // The one-second pause follows Refresh and comes before IsInstalled is
                        // read again.
                        Thread.Sleep(1000);
                        success = !serviceMonitor.IsInstalled;
                    }

                    if (success)
                    {
                        MessageBox.Show("Successfully uninstalled service.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Failed to uninstall service.", "Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            else
            {
                // sc requires the "binPath=" and "DisplayName=" option forms with a space before the
                // value, and the quotes keep paths and names with spaces as single arguments.
                string args = string.Format(CultureInfo.InvariantCulture, "create \"{0}\" binPath= \"{1}\" DisplayName= \"{2}\"", serviceName, pathToExe, displayName);
                var startInfo = new ProcessStartInfo(scPath, args);
                var process = Process.Start(startInfo);
                // Same decision as for uninstalling, reversed: success means the refreshed monitor
                // now reports the service as installed.
                bool success = false;
                if (process != null)
                {
                    process.WaitForExit();
                    serviceMonitor.Refresh();
                    Thread.Sleep(1000);
                    success = serviceMonitor.IsInstalled;
                }

                if (success)
                {
                    MessageBox.Show("Successfully installed service.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Failed to install service.", "Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            // Runs on every path, including a declined confirmation, so the installed flags always
            // match the monitors afterwards.
            this.NotifyAllPropertiesChanged();
        }
    }
}
