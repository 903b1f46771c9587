using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.RestApi.Security;

namespace Backend.Tests.Portals
{
    /// <summary>
    /// A fixed content security policy (the given one, else Policy), no CORS origins.
    /// </summary>
    internal sealed class FakeSecurityHeadersProvider(string policy = FakeSecurityHeadersProvider.Policy) : ISecurityHeadersProvider
    {
        public const string Policy = "default-src 'self'; script-src 'self'";

        public string ReportToHeaderName => "Report-To";

        public string ReportToHeaderValue => "{\"group\":\"csp\"}";

        public string[] AllowedCorsHeaders => new string[0];

        public bool AllowCorsCredentials => false;

        public string[] AllowedCorsMethods => new string[0];

        public Task<string> GetContentSecurityPolicy() => Task.FromResult(policy);

        public Task<string[]> GetCorsOrigins() => Task.FromResult(new string[0]);

        public void ResetContentSecurityPolicyCache()
        {
        }
    }
}
