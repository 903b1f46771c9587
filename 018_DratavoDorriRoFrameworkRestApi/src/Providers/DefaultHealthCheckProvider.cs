namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using log4net;
    using Dratavo.DorriRo.Framework.Client.Connection;
    using Dratavo.DorriRo.Framework.Client.Models;
    using Dratavo.DorriRo.Framework.Core;

    /// <summary>
    /// Runs the registered health checks of the asked types (all when none are asked) and
    /// aggregates their results under the service's address; the worst result is the status. A
    /// check that throws counts as unhealthy.
    /// </summary>
    public class DefaultHealthCheckProvider : IHealthCheckProvider
    {
        private const string AggregateType = "aggregate";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DefaultHealthCheckProvider));

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultHealthCheckProvider"/> class.
        /// </summary>
        /// <param name="serviceClientFactory">The service client factory.</param>
        /// <param name="healthCheck">The health checks of the service.</param>
        public DefaultHealthCheckProvider(IServiceClientFactory serviceClientFactory, IEnumerable<IHealthCheck> healthCheck)
        {
            this.HealthChecks = healthCheck?.ToList() ?? new List<IHealthCheck>();
        }

        private IReadOnlyCollection<IHealthCheck> HealthChecks { get; }

        /// <inheritdoc/>
        public Task<HealthCheckResult> HealthCheck(IEnumerable<string> types, Uri requestUri)
        {
            return this.HealthCheck(types, null, requestUri);
        }

        /// <inheritdoc/>
        public Task<HealthCheckResult> HealthCheck(HealthCheckRequestModel healthCheckRequest, Uri requestUri)
        {
            return this.HealthCheck(healthCheckRequest?.HealthCheckTypes, healthCheckRequest?.ConnectionString, requestUri);
        }

        private async Task<HealthCheckResult> HealthCheck(IEnumerable<string> types, string connectionString, Uri requestUri)
        {
            Logger.TraceBegin();

            var wanted = types?.Where(type => !string.IsNullOrWhiteSpace(type)).ToList() ?? new List<string>();
            var checks = this.HealthChecks.Where(check => wanted.Count == 0 || wanted.Contains(check.Type, StringComparer.OrdinalIgnoreCase));
            var results = await Task.WhenAll(checks.Select(check => Test(check, connectionString)));

            Logger.TraceEnd();
            return new HealthCheckResult
            {
                Type = AggregateType,
                Name = requestUri?.GetLeftPart(UriPartial.Path),
                Status = HealthCheckResult.GetAggregatedStatus(results),
                Results = results,
            };
        }

        private static async Task<HealthCheckResult> Test(IHealthCheck check, string connectionString)
        {
            try
            {
                return await check.Test(connectionString);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "The {0} health check failed", check.Type), e);
                return new HealthCheckResult { Type = check.Type, Name = check.GetType().Name, Status = HealthStatus.Unhealthy, Message = e.Message };
            }
        }
    }
}
