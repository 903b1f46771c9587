using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Security.Providers
{
    /// <summary>
    /// The audiences by name: "DefaultApiClient" is the default API client's audience, the one its
    /// callers look up.
    /// </summary>
    public class AudienceDictionary : IAudienceDictionary
    {
        private readonly JwtAudience defaultApiClient;

        public AudienceDictionary(JwtAudience defaultApiClient, OAuthConfigSection oAuthConfig)
        {
            this.defaultApiClient = defaultApiClient;
        }

        public JwtAudience this[string name] => name == "DefaultApiClient" ? defaultApiClient : null;
    }
}
