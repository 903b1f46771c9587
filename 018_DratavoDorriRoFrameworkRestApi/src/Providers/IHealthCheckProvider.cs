namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.DorriRo.Framework.Client.Models;

    /// <summary>
    /// Defines an instance for <see cref="IHealthCheckProvider"/>.
    /// </summary>
    public interface IHealthCheckProvider
    {
        /// <summary>
        /// Performs a health check.
        /// </summary>
        /// <param name="types">Perform all health checks if empty.</param>
        /// <param name="requestUri">Http Request Uri.</param>
        /// <returns>Health check result.</returns>
        Task<HealthCheckResult> HealthCheck(IEnumerable<string> types, Uri requestUri);

        /// <summary>
        /// Performs a health check.
        /// </summary>
        /// <param name="healthCheckRequest">Build in parameters.</param>
        /// <param name="requestUri">Http Request Uri.</param>
        /// <returns>Health check result.</returns>
        Task<HealthCheckResult> HealthCheck(HealthCheckRequestModel healthCheckRequest, Uri requestUri);
    }
}
