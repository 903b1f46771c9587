using System.Collections.Generic;
using System.Linq;

namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// Result of a health check; an aggregate result holds the results it was made of.
    /// </summary>
    public class HealthCheckResult
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public HealthStatus Status { get; set; }

        public string Message { get; set; }

        public IEnumerable<HealthCheckResult> Results { get; set; }

        /// <summary>
        /// The worst status among the results; healthy when there are none.
        /// </summary>
        public static HealthStatus GetAggregatedStatus(IEnumerable<HealthCheckResult> results)
        {
            return results?.Select(result => result.Status).DefaultIfEmpty(HealthStatus.Healthy).Max() ?? HealthStatus.Healthy;
        }

        /// <summary>
        /// This result followed by all of its nested results, depth first.
        /// </summary>
        public IEnumerable<HealthCheckResult> Flatten()
        {
            yield return this;
            foreach (var result in Results ?? Enumerable.Empty<HealthCheckResult>())
            {
                foreach (var nested in result.Flatten())
                {
                    yield return nested;
                }
            }
        }
    }
}
