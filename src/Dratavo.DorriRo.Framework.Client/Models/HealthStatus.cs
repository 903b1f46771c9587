namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// Outcome of a health check; a higher value is a worse state. Ok, Warning and Error are the
    /// names some checks use for the same three states.
    /// </summary>
    public enum HealthStatus
    {
        Healthy = 0,
        Ok = Healthy,
        Good = Healthy,
        AtRisk = 1,
        Warning = AtRisk,
        Unhealthy = 2,
        Error = Unhealthy,
        Bad = Unhealthy,
        Failed = Unhealthy,
        Pass = Healthy,
        Warn = Warning,
        Fail = Unhealthy
    }
}
