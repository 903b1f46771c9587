/*
 * Builds an IdentityServer Client for a requested client id from the record returned by the API
 * client provider, and adds token lifetimes from the OAuth configuration. The record's grant-type
 * flags are turned into OAuth grant type strings, and those strings decide whether the extra
 * mcp_scope is allowed. When the record requires a client secret, its stored secret is hashed with
 * SHA-256, Base64-encoded and placed in the client's secrets as a SharedSecret.
 */
using Dratavo.IdentityServer4.Models;
using Dratavo.IdentityServer4.Stores;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    /// <summary>
    /// Implements IClientStore and retrieves client details from Auth client providers.
    /// </summary>
    public class ClientStore : IClientStore
    {
        // Authorization codes are short lived tokens to be exchanged for an access token and optionally an ID token.
        private const int AuthorizationCodeLifetime = 600;

        // Identity tokens allow an app to verify the user has been authenticated.
        private const int IdentityTokenLifetime = 1800;  // 30
                                                         // minutes

        private readonly OAuthConfigSection _authConfig;
        private readonly IReadOnlyApiClientProvider _apiClientProvider;
        /// <summary>
        /// Standard OAuth 2.0 grant_type values, produced by GetAllowedGrantTypes and checked when
        /// choosing scopes.
        /// </summary>
        private const string ClientCredentialsString = "client_credentials";
        private const string AuthorizationCodeString = "authorization_code";
        private const string PasswordString = "password";
        private const string SharedSecretString = "SharedSecret";
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientStore"/> class.
        /// </summary>
        /// <param name="apiClientProvider">API client provider</param>
        /// <param name="authConfig">Authentication configuration</param>
        public ClientStore(IReadOnlyApiClientProvider apiClientProvider, OAuthConfigSection authConfig)
        {
            _apiClientProvider = apiClientProvider ?? throw new ArgumentNullException(nameof(apiClientProvider));
            _authConfig = authConfig ?? throw new ArgumentNullException(nameof(authConfig));
        }

        /// <summary>
        /// Find client by id
        /// </summary>
        /// <param name="clientId">The client id</param>
        /// <returns>A client</returns>
        public async Task<Client> FindClientByIdAsync(string clientId)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            var apiClient = await _apiClientProvider.GetByClientIdAsync(clientId);
            var tokenExpireTimeInSeconds = _authConfig.ValraNixProvider.TokenExpireTimeInSeconds;
            var refreshTokenExpireTimeInSeconds = _authConfig.ValraNixProvider.RefreshTokenExpireTimeInSeconds;
            // Without a provider record the grant list is empty, so no grant type and no mcp_scope
            // are allowed.
            var allowedGrantTypes = apiClient != null ? GetAllowedGrantTypes(apiClient.AllowedGrantTypes) : new List<string>();

            var allowedScopes = new List<string>
                {
                    "openid",
                    "profile",
                    "offline_access" // gets a refresh token
                };

            // Only clients with a client_credentials grant get mcp_scope on top of openid, profile
            // and offline_access. That grant comes from either the ClientCredentials or the
            // HelpDeskPoll flag.
            if (allowedGrantTypes.Contains(ClientCredentialsString))
            {
                allowedScopes.Add("mcp_scope");
            }

            // Access token lifetime and the sliding refresh window come from the ValraNixProvider
            // settings, in seconds. Authorization codes last 600 seconds and identity tokens 1800.
            // With sliding expiration, each refresh extends the refresh token's life by that
            // window, and UpdateAccessTokenClaimsOnRefresh has claims gathered again on refresh.
            return new Client
            {
                ClientId = apiClient?.ClientId,
                Enabled = true,
                ClientName = apiClient?.Name,
                RedirectUris = apiClient == null ? new HashSet<string>() : new List<string>
                {
                    apiClient.RedirectUri,
                },
                AllowOfflineAccess = true,
                AllowedGrantTypes = allowedGrantTypes,
                ClientSecrets = apiClient == null ? new HashSet<Secret>() : GetClientSecrets(apiClient),
                AllowedScopes = allowedScopes,
                RequireClientSecret = apiClient == null ? false : apiClient.RequireClientSecret,
                RequirePkce = false,  // should be used only with code-exchange
                UpdateAccessTokenClaimsOnRefresh = true,
                AccessTokenLifetime = tokenExpireTimeInSeconds,

                AuthorizationCodeLifetime = AuthorizationCodeLifetime,
                IdentityTokenLifetime = IdentityTokenLifetime, // lifetime of the identity token to be created
                SlidingRefreshTokenLifetime = refreshTokenExpireTimeInSeconds,
                RefreshTokenExpiration = TokenExpiration.Sliding,
            };
        }

        /// <summary>
        /// Returns an empty list when the client does not require a secret, so only clients with
        /// RequireClientSecret carry a secret.
        /// </summary>
        private List<Secret> GetClientSecrets(ApiClientModel apiClient)
        {
            var secrets = new List<Secret>();
            if (apiClient.RequireClientSecret)
            {
                secrets.Add(new Secret
                {
                    Type = SharedSecretString,
                    Value = Sha256(apiClient.ClientSecret)
                });
            }

            return secrets;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the given string with HashExtensions.Sha256 and Base64-encodes
        /// the digest. The string is encoded as UTF-8 text rather than decoded as Base64, and a
        /// null secret throws ArgumentNullException.
        /// </summary>
        private static string Sha256(string base64)
        {
            if (base64 == null)
            {
                throw new ArgumentNullException(nameof(base64));
            }

            return Convert.ToBase64String(HashExtensions.Sha256(Encoding.UTF8.GetBytes(base64)));
        }

        /// <summary>
        /// Each grant string is added by its own single if, so overlapping flags never add a
        /// duplicate. For example, ClientCredentialsGrantType | HelpDeskPollGrantType |
        /// ResourceOwnerPasswordGrantType yields client_credentials then password.
        /// </summary>
        private List<string> GetAllowedGrantTypes(ApiClientGrantTypes apiClientGrantTypes)
        {
            var allowedGrantTypes = new List<string>();

            if (apiClientGrantTypes.HasFlag(ApiClientGrantTypes.ClientCredentialsGrantType)
                || apiClientGrantTypes.HasFlag(ApiClientGrantTypes.HelpDeskPollGrantType))
            {
                allowedGrantTypes.Add(ClientCredentialsString);
            }

            if (apiClientGrantTypes.HasFlag(ApiClientGrantTypes.AuthenticationCodeGrantType))
            {
                allowedGrantTypes.Add(AuthorizationCodeString);
            }

            if (apiClientGrantTypes.HasFlag(ApiClientGrantTypes.ResourceOwnerPasswordGrantType))
            {
                allowedGrantTypes.Add(PasswordString);
            }

            return allowedGrantTypes;
        }
    }
}
