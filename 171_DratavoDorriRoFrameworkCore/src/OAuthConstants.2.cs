/*
 * Holds string constants for OAuth 2.0 audiences, authentication schemes and cookies, a policy,
 * scopes, grant types, token types, token-request form field names and token endpoint paths.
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
        /// <summary>
        /// Custom token type under a urn:dratavo namespace, unlike the standard urn:ietf types
        /// below, and it shares the signed-uri naming with SignedUriExchangeGrantType.
        /// </summary>
        public const string SignedUriTokenType = "urn:dratavo:token-type:signed-uri";

		public const string DorriRoCookieAuthenticationScheme = "XSAuth";
		public const string DorriRoAuthRefreshCookie = "XSAuthRefresh";
		public const string DefaultOrAssumeAuthPolicy = "DefaultOrAssumeRcRole";

		public const string DorriRoTokenExchange = "dratavo_dorriro_token_exchange";

		/// <summary>
		/// Standard OAuth 2.0 grant_type values. RefreshTokenGrantType has the same text as
		/// RefreshTokenParameter, but one is a value and the other a field name, so changing one
		/// does not imply changing the other.
		/// </summary>
		public const string RefreshTokenGrantType = "refresh_token";
		public const string AuthorizationCodeGrantType = "authorization_code";
		public const string ClientCredentialsGrantType = "client_credentials";
		public const string SignedUriExchangeGrantType = "urn:dratavo:params:oauth:grant-type:signed-uri-exchange";

        public const string DorriRoMcServicePrincipalScope = "DorriRoServicePrincipal";
        public const string DorriRoSiUserScope = "DorriRoTorreRelUser";

        /// <summary>
        /// Holds the same "code" text as AuthorizationCodeParameter, just as PasswordGrantType
        /// equals PasswordParameter. In each pair the two constants fill different roles in a
        /// request.
        /// </summary>
        public const string AuthorizationCodeGrantTypeValue = "code";
        public const string PasswordGrantType = "password";

        /// <summary>
        /// Values for the subject_token_type field in standard OAuth token exchange.
        /// </summary>
        public const string JwtTokenSubjectTokenType = "urn:ietf:params:oauth:token-type:jwt";
        public const string AccessTokenTokenSubjectTokenType = "urn:ietf:params:oauth:token-type:access_token";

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

        /// <summary>
        /// TokenEndPointUri is TokenBaseUri with an "/account" prefix: "/account" +
        /// "/connect/token" gives "/account/connect/token". They are separate literals, so editing
        /// one leaves the other unchanged.
        /// </summary>
        public const string TokenBaseUri = "/connect/token";
        public const string TokenEndPointUri = "/account/connect/token";
    }
}
