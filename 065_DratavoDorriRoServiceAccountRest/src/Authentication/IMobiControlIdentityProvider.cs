using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    /// <summary>
    /// Makes the principal of a user signed in through the device server's token.
    /// </summary>
    public interface IMobiControlIdentityProvider
    {
        Task<ClaimsPrincipal> CreatePrincipal(JsonWebTokenResponse webToken, IMcPublicService mcService, string mcGrantType,
            IEnumerable<Tuple<int, JsonWebTokenResponse>> additionalTokens = null);

        Task<ClaimsPrincipal> CreateAssumeRolePrincipal(JsonWebTokenResponse webToken, IMcPublicService mcService, string assumeRoleTokenId = null);
    }
}
