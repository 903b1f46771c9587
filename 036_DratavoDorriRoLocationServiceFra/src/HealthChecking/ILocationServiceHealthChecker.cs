using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking
{
    /// <summary>
    /// Interface for health checking.
    /// </summary>
    public interface ILocationServiceHealthChecker
    {
        /// <summary>
        /// Performs the health check on the Location Service.
        /// </summary>
        /// <returns>And array of Health Check objects.</returns>
        Task<HealthCheck[]> Check();
    }
}
