namespace Dratavo.DorriRo.Framework.RestApi.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Dratavo.DorriRo.Framework.Client.Connection;
    using Dratavo.DorriRo.Framework.Client.Models;
    using Dratavo.DorriRo.Framework.RestApi.ModelBinders;
    using Dratavo.DorriRo.Framework.RestApi.Providers;

    /// <summary>
    /// Reports the health of the service: GET runs the checks of the given types (all when none
    /// are given), POST runs the checks a <see cref="HealthCheckRequestModel"/> names against its
    /// connection string. Other services ask it without a token (see ApiHealthCheck), so it takes
    /// anonymous requests.
    /// </summary>
    [Route("healthcheck")]
    [AllowAnonymous]
    public class HealthCheckController : BasicController
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HealthCheckController"/> class.
        /// </summary>
        /// <param name="healthCheckProvider">The health check provider.</param>
        /// <param name="serviceClientFactory">The service client factory.</param>
        /// <param name="config">The controller settings.</param>
        public HealthCheckController(IHealthCheckProvider healthCheckProvider, IServiceClientFactory serviceClientFactory, HealthCheckControllerConfig config)
        {
            this.HealthCheckProvider = healthCheckProvider ?? throw new ArgumentNullException(nameof(healthCheckProvider));
        }

        private IHealthCheckProvider HealthCheckProvider { get; }

        /// <summary>
        /// Performs the health checks of the given types.
        /// </summary>
        /// <param name="types">Comma separated health check types; all checks when empty.</param>
        /// <returns>The aggregated result.</returns>
        [HttpGet]
        [Route("")]
        public Task<HealthCheckResult> HealthCheck([ModelBinder(typeof(CsvModelBinder))] IEnumerable<string> types = null)
        {
            return this.HealthCheckProvider.HealthCheck(types ?? Array.Empty<string>(), this.Request.RequestUri);
        }

        /// <summary>
        /// Performs the health checks the request names against its connection string.
        /// </summary>
        /// <param name="request">The health check request.</param>
        /// <returns>The aggregated result.</returns>
        [HttpPost]
        [Route("")]
        public new Task<HealthCheckResult> HealthCheck([FromBody] HealthCheckRequestModel request)
        {
            return this.HealthCheckProvider.HealthCheck(request, this.Request.RequestUri);
        }
    }
}
