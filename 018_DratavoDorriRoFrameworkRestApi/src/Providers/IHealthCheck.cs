namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System.Threading.Tasks;
    using Dratavo.DorriRo.Framework.Client.Models;

    /// <summary>
    /// Defines an instance for <see cref="IHealthCheck"/>.
    /// </summary>
    public interface IHealthCheck
    {
        /// <summary>
        /// Gets type of health check.
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Health check test.
        /// </summary>
        /// <param name="connectionString">Connection string.</param>
        /// <returns>Health check result.</returns>
        Task<HealthCheckResult> Test(string connectionString);
    }
}
