/*
 * Holds string constants for token audiences, authentication scheme and cookie names, OAuth grant
 * types, scopes, token-type identifiers, token-request parameter names and the token route. Each
 * value is used as exact text, so a changed string no longer matches anything that still uses the
 * old one.
 */
namespace Dratavo.DorriRo.Framework.Core
{
    public static class OAuthConstants
    {
        public const string TorreRelAudience = "dratavo_idp";
        public const string DratavoOneApiProviderAudience = "dratavo_one_api_provider";

        public const string AssumeRoleAuthenticationScheme = "AssumeRole";
        public const string AssumeRoleAuthenticationCookie = "XsAssumeRole";
        public const string DorriRoBearerAuthenticationScheme = "IdentityServerJwtBearer";
        public const string JwtOrCookieAuthenticationScheme = "JWT_OR_COOKIE";
        public const string SignedUriTokenType = "urn:dratavo:token-type:signed-uri";
        public const string DorriRoCookieAuthenticationScheme = "XSAuth";
        public const string DorriRoAuthRefreshCookie = "XSAuthRefresh";
        public const string DefaultOrAssumeAuthPolicy = "DefaultOrAssumeRcRole";

        // Grant and scope types
        // OAuth_ApiScopesValidation - Ensure that the documentation on Constructs/Configs/OAuth 
        // is updated when adding or changing a value on this class.

        public const string DorriRoTokenExchange = "dratavo_dorriro_token_exchange";
        /// <summary>
        /// Several constants share text. RefreshTokenGrantType and RefreshTokenParameter are both
        /// "refresh_token", PasswordGrantType and PasswordParameter are both "password", and
        /// AuthorizationCodeGrantTypeValue and AuthorizationCodeParameter are both "code". Each is
        /// its own constant, so editing one leaves the other as it was.
        /// </summary>
        public const string RefreshTokenGrantType = "refresh_token";
        public const string AuthorizationCodeGrantType = "authorization_code";
        public const string ClientCredentialsGrantType = "client_credentials";
        public const string SignedUriExchangeGrantType = "urn:dratavo:params:oauth:grant-type:signed-uri-exchange";
        public const string DorriRoMcServicePrincipalScope = "DorriRoServicePrincipal";
        public const string DorriRoSiUserScope = "DorriRoTorreRelUser";
        public const string AuthorizationCodeGrantTypeValue = "code";
        public const string PasswordGrantType = "password";
        public const string JwtTokenSubjectTokenType = "urn:ietf:params:oauth:token-type:jwt";
        public const string AccessTokenTokenSubjectTokenType = "urn:ietf:params:oauth:token-type:access_token";
        /// <summary>
        /// These are the standard OAuth 2.0 token-request field names, including the token-exchange
        /// fields subject_token and subject_token_type. They must match the names sent in the
        /// request exactly.
        /// </summary>
        public const string GrantTypeParameter = "grant_type";
        public const string ScopeTypeParameter = "scope";
        public const string UserNameParameter = "username";
        public const string PasswordParameter = "password";
        public const string AuthorizationCodeParameter = "code";
        public const string RefreshTokenParameter = "refresh_token";
        public const string AudienceParameter = "audience";
        public const string ResourceParameter = "resource";
        public const string SubjectTokenParameter = "subject_token";
        public const string SubjectTokenTypeParameter = "subject_token_type";

        // Routes for oauth in v1
        public const string TokenBaseUri = "/connect/token";

        /// <summary>
        /// Resolves at compile time to "/account/connect/token". Unlike
        /// Constants.PrefixedLoginEndpoint, it has no RouteConstants.BasePath prefix.
        /// </summary>
        public const string TokenEndPointUri = $"/account{TokenBaseUri}";
    }
}
