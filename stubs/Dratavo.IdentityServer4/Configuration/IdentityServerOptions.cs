// Stand-in for Dratavo.IdentityServer4's options (the maker's IdentityServer4 fork, which no registry serves):
// the issuer name and which endpoints are on.
namespace Dratavo.IdentityServer4.Configuration
{
    public class EndpointsOptions
    {
        public bool EnableTokenEndpoint { get; set; } = true;
        public bool EnableAuthorizeEndpoint { get; set; } = true;

    }

    public class IdentityServerOptions
    {
        public string IssuerUri { get; set; }
        public EndpointsOptions Endpoints { get; set; } = new EndpointsOptions();
    }
}
