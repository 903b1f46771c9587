using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    /// <summary>
    /// Checks several API connections (one per device server) as one check: its status is the
    /// aggregate of theirs, which it lists as its results.
    /// </summary>
    public class MultipleApiHealthCheck : IHealthCheck
    {
        public MultipleApiHealthCheck(IEnumerable<IHealthCheck> healthChecks)
        {
            HealthChecks = healthChecks?.ToList() ?? new List<IHealthCheck>();
        }

        private IReadOnlyList<IHealthCheck> HealthChecks { get; }

        public string Type => "api";

        public async Task<HealthCheckResult> Test(string connectionString)
        {
            var results = await Task.WhenAll(HealthChecks.Select(check => check.Test(connectionString)));
            return new HealthCheckResult
            {
                Type = Type,
                Name = "MultipleApi",
                Status = HealthCheckResult.GetAggregatedStatus(results),
                Results = results,
            };
        }
    }
}
