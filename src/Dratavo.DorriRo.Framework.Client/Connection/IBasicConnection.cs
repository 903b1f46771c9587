using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// A REST client of one of the product's services. Every service client interface derives
    /// from it.
    /// </summary>
    public interface IBasicConnection
    {
        /// <summary>
        /// The connection the client's calls go through.
        /// </summary>
        IConnection Connection { get; }

        /// <summary>
        /// Runs the service's health checks of the given types (all of them when none are given)
        /// through its HealthCheckController ("healthcheck").
        /// </summary>
        Task<HealthCheckResult> HealthCheck(params string[] healthCheckTypes);

        /// <summary>
        /// Runs the service's health checks the request names against the request's connection string.
        /// </summary>
        Task<HealthCheckResult> HealthCheck(HealthCheckRequestModel healthCheckRequest);
    }
}
