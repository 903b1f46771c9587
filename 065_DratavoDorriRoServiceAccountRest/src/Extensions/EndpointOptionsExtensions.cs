using Dratavo.IdentityServer4.Configuration;
using Endpoint = Dratavo.IdentityServer4.Hosting.Endpoint;

namespace Dratavo.DorriRo.Service.Account.RestApi.Extensions
{
    /// <summary>
    /// Whether the token server's options switch an endpoint on; endpoints without a switch are on.
    /// </summary>
    internal static class EndpointOptionsExtensions
    {
        public static bool IsEndpointEnabled(this EndpointsOptions options, Endpoint endpoint) => endpoint?.Name switch
        {
            "Token" => options.EnableTokenEndpoint,
            "Authorize" => options.EnableAuthorizeEndpoint,
            null => false,
            _ => true
        };
    }
}
