namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.ServiceProcess;
    using Dratavo.DorriRo.Framework.RestApi.Models;

    /// <summary>
    /// A Windows service of the machine, read through <see cref="ServiceController"/>.
    /// </summary>
    public class WindowsServiceProvider : IWindowsServiceProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsServiceProvider"/> class.
        /// </summary>
        /// <param name="name">The service name.</param>
        /// <param name="displayName">The display name.</param>
        public WindowsServiceProvider(string name, string displayName)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.DisplayName = displayName;
        }

        /// <inheritdoc/>
        public string Name { get; }

        /// <inheritdoc/>
        public string DisplayName { get; }

        /// <inheritdoc/>
        public WindowsServiceStatus GetStatus()
        {
            try
            {
                using (var service = new ServiceController(this.Name))
                {
                    switch (service.Status)
                    {
                        case ServiceControllerStatus.StopPending:
                            return WindowsServiceStatus.Stopping;
                        case ServiceControllerStatus.Stopped:
                            return WindowsServiceStatus.Stopped;
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.ContinuePending:
                            return WindowsServiceStatus.Starting;
                        case ServiceControllerStatus.PausePending:
                            return WindowsServiceStatus.Pausing;
                        case ServiceControllerStatus.Paused:
                            return WindowsServiceStatus.Paused;
                        default:
                            return WindowsServiceStatus.Running;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // The service is not installed.
                return WindowsServiceStatus.NotInstalled;
            }
        }
    }
}
