using System;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// OAuth grant types an API client may use; stored as an integer.
    /// </summary>
    [Flags]
    public enum ApiClientGrantTypes
    {
        ClientCredentialsGrantType = 1,
        AuthenticationCodeGrantType = 2,
        ResourceOwnerPasswordGrantType = 4,
        HelpDeskPollGrantType = 8,

        ClientCredentials = ClientCredentialsGrantType,
        AuthorizationCodeWithPkce = AuthenticationCodeGrantType,
        ResourceOwnerPasswordAndClientCredentials = ResourceOwnerPasswordGrantType | ClientCredentialsGrantType
    }
}
