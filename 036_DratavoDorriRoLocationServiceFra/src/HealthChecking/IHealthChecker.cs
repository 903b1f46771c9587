using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;

/// <summary>
/// Aggregates various component health into a single object.
/// </summary>
public interface IHealthChecker
{
    /// <summary>
    /// Evaluate.
    /// </summary>
    Task<HealthCheck> Check(CancellationToken token);
}
