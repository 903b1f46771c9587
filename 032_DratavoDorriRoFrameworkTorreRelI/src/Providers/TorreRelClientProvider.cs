/*
 * Implements the client provider by building a new resource manager on each call through a fresh
 * builder. The token, base URI and callback are passed on unchanged. No state is kept between
 * calls.
 */
using TorreRel.Resources.Contracts.V1;
using TorreRel.Resources.Implementation;
using System;

namespace Dratavo.DorriRo.Framework.TorreRel.Implementation.Providers
{
    internal class TorreRelClientProvider : ITorreRelClientProvider
    {
        public IAuthorizationServerResourceManager GetClient(string currentAccessToken, string baseUri, Func<string> accessTokenRefreshHandler) => new AuthorizationServerResourceManagerBuilder<IAuthorizationServerResourceManager>().GetAuthorizationServerReourceManagerWithAccessToken(currentAccessToken, baseUri, accessTokenRefreshHandler);
    }
}
