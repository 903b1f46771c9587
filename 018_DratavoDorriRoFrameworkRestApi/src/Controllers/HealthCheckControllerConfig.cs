namespace Dratavo.DorriRo.Framework.RestApi.Controllers
{
    /// <summary>
    /// Settings of a <see cref="HealthCheckController"/>.
    /// </summary>
    public class HealthCheckControllerConfig
    {
        /// <summary>
        /// Gets or sets the prefix that replaces the one of the database names the service checks.
        /// </summary>
        public string DatabasePrefixOverride { get; set; }
    }
}
