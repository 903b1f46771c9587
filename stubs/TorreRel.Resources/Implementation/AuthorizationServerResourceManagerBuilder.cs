// Stand-in for the TorreRel identity provider's SDK (TorreRel.Resources), which no registry serves:
// the builder that hands out an authorization-server client for a bearer token.
using System;
using TorreRel.Resources.Contracts.V1;

namespace TorreRel.Resources.Implementation
{
    public class AuthorizationServerResourceManagerBuilder<T> where T : IAuthorizationServerResourceManager
    {
        /// <summary>
        /// Builds a client of the authorization server at <paramref name="baseUri"/> that sends
        /// <paramref name="accessToken"/> and asks <paramref name="accessTokenRefreshHandler"/> for a new one
        /// when the server refuses it.
        /// </summary>
        public T GetAuthorizationServerReourceManagerWithAccessToken(string accessToken, string baseUri, Func<string> accessTokenRefreshHandler)
        {
            return (T)(IAuthorizationServerResourceManager)new AuthorizationServerResourceManager(accessToken, new Uri(baseUri), accessTokenRefreshHandler);
        }
    }
}
