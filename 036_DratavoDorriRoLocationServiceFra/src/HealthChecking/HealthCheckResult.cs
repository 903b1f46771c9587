namespace Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;

/// <summary>
/// Status.
/// </summary>
public enum HealthCheckResult
{
    /// <summary>
    /// Not defined.
    /// </summary>
    None,

    /// <summary>
    /// OK.
    /// </summary>
    Ok,

    /// <summary>
    /// Warning.
    /// </summary>
    Warning,

    /// <summary>
    /// Error.
    /// </summary>
    Error,

    /// <summary>
    /// Failure.
    /// </summary>
    Failure,

    /// <summary>
    /// Critical.
    /// </summary>
    Critical,

    // Names the callers use for the members above.
    Unknown = None,
    Healthy = Ok,
    Degraded = Warning,
    Unhealthy = Error,
    Failed = Failure
}
