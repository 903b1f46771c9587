namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using Dratavo.DorriRo.Framework.Client.Models;
    using Dratavo.DorriRo.Framework.RestApi.Models;
    using Dratavo.DorriRo.Framework.RestApi.Properties;

    /// <summary>
    /// Checks that a Windows service runs: healthy when running, unhealthy otherwise.
    /// </summary>
    public class WindowsServiceHealthCheck : IWindowsServiceHealthCheck
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsServiceHealthCheck"/> class.
        /// </summary>
        /// <param name="serviceProvider">The checked service.</param>
        public WindowsServiceHealthCheck(IWindowsServiceProvider serviceProvider)
        {
            this.ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <inheritdoc/>
        public string Type => "windowsService";

        /// <inheritdoc/>
        public string Name => this.ServiceProvider.Name;

        private IWindowsServiceProvider ServiceProvider { get; }

        /// <inheritdoc/>
        public Task<HealthCheckResult> Test(string connectionString)
        {
            var status = this.ServiceProvider.GetStatus();
            return Task.FromResult(new HealthCheckResult
            {
                Type = this.Type,
                Name = this.ServiceProvider.DisplayName ?? this.Name,
                Status = status == WindowsServiceStatus.Running ? HealthStatus.Healthy : HealthStatus.Unhealthy,
                Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_WindowsService_Status, this.ServiceProvider.DisplayName ?? this.Name, status),
            });
        }
    }
}
