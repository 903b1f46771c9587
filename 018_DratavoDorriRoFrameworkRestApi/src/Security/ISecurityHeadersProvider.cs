namespace Dratavo.DorriRo.Framework.RestApi.Security
{
    using System.Threading.Tasks;

    /// <summary>
    /// Defines information for sending security headers.
    /// </summary>
    public interface ISecurityHeadersProvider
    {
        /// <summary>
        /// Gets Report To Header's name.
        /// </summary>
        string ReportToHeaderName { get; }

        /// <summary>
        /// Gets Report To Header's value.
        /// </summary>
        string ReportToHeaderValue { get; }

        /// <summary>
        /// Gets allowed CORS headers.
        /// </summary>
        string[] AllowedCorsHeaders { get; }

        /// <summary>
        /// Gets a value indicating whether CORS requests can include non-standard CORS credentials.
        /// </summary>
        bool AllowCorsCredentials { get; }

        /// <summary>
        /// Gets allowed CORS methods.
        /// </summary>
        string[] AllowedCorsMethods { get; }

        /// <summary>
        /// Gets Content Security Policy.
        /// </summary>
        /// <returns>Content Security Policy.</returns>
        Task<string> GetContentSecurityPolicy();

        /// <summary>
        /// Gets CORS origins.
        /// </summary>
        /// <returns>CORS origins</returns>
        Task<string[]> GetCorsOrigins();

        /// <summary>
        /// Clears any cached Content Security Policy, so the next call to GetContentSecurityPolicy
        /// builds the policy again instead of returning a stale value after its sources change.
        /// </summary>
        void ResetContentSecurityPolicyCache();
    }
}
