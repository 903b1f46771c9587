/*
 * Declares how to get an authorization server resource manager from an access token, a base URI
 * and a token-returning callback.
 */
using TorreRel.Resources.Contracts.V1;
using System;

namespace Dratavo.DorriRo.Framework.TorreRel.Implementation.Providers
{
    internal interface ITorreRelClientProvider
    {
        IAuthorizationServerResourceManager GetClient(string currentAccessToken, string baseUri, Func<string> accessTokenRefreshHandler);
    }
}
