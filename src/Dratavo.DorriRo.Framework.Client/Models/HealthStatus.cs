namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// Outcome of a health check; a higher value is a worse state.
    /// </summary>
    public enum HealthStatus
    {
        Healthy = 0,
        Unhealthy = 1,
        AtRisk = 2
    }
}
