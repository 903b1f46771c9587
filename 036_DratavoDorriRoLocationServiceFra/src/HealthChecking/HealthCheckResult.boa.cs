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
    Error
}
