/*
 * Handles browser sign-in and sign-out for the account REST API. It chooses between a local
 * password grant, an authorization-code round trip through the local token endpoint, an external
 * authorization flow through the default connection's service client, and a device-scoped
 * "AssumeRole" session. Login entry points build redirect URLs, and callback methods exchange
 * codes or credentials for tokens, turn the result into a ClaimsPrincipal and sign it into the
 * "XSAuth" or "AssumeRole" cookie scheme. Refresh tokens live only in an encrypted,
 * path-restricted cookie that RefreshLogin reads back. Return URLs from callbacks go through
 * GetLocalReturnUri, which keeps them on the request's own scheme and server.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using IdentityModel.Client;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.WebApiCompatShim;
using Microsoft.Extensions.Primitives;
using Dratavo.DorriRo.Service.Account.RestApi.Authentication;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Converters;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.RestApi.Extensions;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Framework.Session.Extensions;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Framework.SelfHost.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.TorreRel;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;
using Dratavo.DorriRo.Framework.AccessControl;

namespace Dratavo.DorriRo.Service.Account.RestApi.Services
{
    /// <summary>
    /// Implements both the login contract and the logout provider. It keeps only readonly
    /// dependencies, so all per-request data flows through the HttpContext argument.
    /// </summary>
    public class LoginService : ILoginService, ILogoutProvider
    {
        private readonly ISessionService sessionService;
        private readonly IConfigurationProvider configurationProvider;
        private readonly IMcConnectionsProvider mcConnectionsProvider;
        private readonly IReadOnlyHostProvider hostProvider;
        private readonly IMobiControlClientProvider mcServiceFactory;
        private readonly IMobiControlIdentityProvider mobiControlIdentityProvider;
        private readonly ITorreRelConfigurationHandler torreRelConfigurationHandler;
        /// <summary>
        /// Resolved once in the constructor. It encrypts refresh tokens before they go into the
        /// XSAuthRefresh cookie and decrypts them when they are read back.
        /// </summary>
        private readonly IEncryptionKey refrshTokenEncryptionKey;
        private readonly OAuthConfigSection authConfig;
        private readonly IAudienceDictionary audienceDictionary;
        private readonly IApiClientProvider apiClientProvider;
        /// <summary>
        /// Looked up from the audience dictionary on every access. Its ClientId is the client used
        /// for password grants and for the authorize URL built by GetXbrLoginRedirect(HttpContext).
        /// </summary>
        private JwtAudience DefaultApiClient => this.audienceDictionary["DefaultApiClient"];

        public LoginService(
            ISessionService sessionService,
            IConfigurationProvider configurationProvider,
            IMcConnectionsProvider mcConnectionsProvider,
            IReadOnlyHostProvider hostProvider,
            IMobiControlClientProvider mcServiceFactory,
            IMobiControlIdentityProvider mobiControlIdentityProvider,
            ITorreRelConfigurationHandler torreRelConfigurationHandler,
            IEncryptionManager encryptionManager,
            IAudienceDictionary audienceDictionary,
            OAuthConfigSection authConfig,
            IApiClientProvider apiClientProvider)
        {
            this.sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
            this.configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            this.mcConnectionsProvider = mcConnectionsProvider ?? throw new ArgumentNullException(nameof(mcConnectionsProvider));
            this.hostProvider = hostProvider ?? throw new ArgumentNullException(nameof(hostProvider));
            this.authConfig = authConfig ?? throw new ArgumentNullException(nameof(authConfig));
            this.mcServiceFactory = mcServiceFactory ?? throw new ArgumentNullException(nameof(mcServiceFactory));
            this.mobiControlIdentityProvider = mobiControlIdentityProvider ?? throw new ArgumentNullException(nameof(mobiControlIdentityProvider));
            this.torreRelConfigurationHandler = torreRelConfigurationHandler ?? throw new ArgumentNullException(nameof(torreRelConfigurationHandler));
            // encryptionManager is used only here, to fetch the refresh-token key, so it is not
            // kept as a field.
            this.refrshTokenEncryptionKey = encryptionManager.GetEncryptionKey(EncryptionKeyName.OauthRefreshToken);
            this.audienceDictionary = audienceDictionary ?? throw new ArgumentNullException(nameof(audienceDictionary));
            this.apiClientProvider = apiClientProvider ?? throw new ArgumentNullException(nameof(apiClientProvider));
        }

        /// <summary>
        /// With a returnUrl, the first choice that applies wins, in this order: cross-system client
        /// redirect, native logon page, integration redirect, then the default authorize URL.
        /// Without a returnUrl, only a local path is returned.
        /// </summary>
        public async Task<string> GetLoginRedirect(HttpContext context)
        {
            var returnUrl = context.Request.Query.TryGetValue("returnUrl", out var returnUrlValue) ? (string)returnUrlValue : null;
            var redirectPath = context.Request.Query.TryGetValue("redirectPath", out var redirectPathValue) ? (string)redirectPathValue : null;

            if(!string.IsNullOrEmpty(returnUrl))
            {
                // Runs first so that a returnUrl carrying x_client_id sends the user back to that
                // client's registered redirect with code 401 instead of to a login page.
                var crossSystemRedirectUrl = await this.GetCrossSystemAuthorizeEndpoint(context.Request);
                if(!string.IsNullOrEmpty(crossSystemRedirectUrl))
                {
                    return crossSystemRedirectUrl;
                }

                if(await this.IsNativeLogOnEnabledForRequest(context.Request.Host.ToString()))
                {
                    return this.GetNativeLogonRedirectUrl(returnUrl);
                }
                else if(await this.torreRelConfigurationHandler.IsIntegrationEnabled())
                {
                    return await this.GetTorreRelLoginRedirect(context, returnUrl);
                }
                else
                {
                    return await this.GetXbrLoginRedirect(returnUrl);
                }
            }

            return GetLocalReturnUri(context.GetHttpRequestMessage().RequestUri, redirectPath).GetComponents(UriComponents.PathAndQuery | UriComponents.Fragment, UriFormat.UriEscaped);
        }

        /// <summary>
        /// Ends whichever session the request carries and picks a redirect. The order is: an
        /// external client's redirect; then the sign-out page for a non-assume-role request when
        /// native logon is off; then the local redirectUrl; otherwise null after dropping the
        /// PartialLogin cookie.
        /// </summary>
        public async Task<string> SignOut(
            HttpContext context,
            string externalClientId = null)
        {
            var isExternalSignOut = externalClientId != null;
            // For an external sign-out the query redirectUrl is ignored, and the client's
            // registered redirect gets code=204 and reason=NoContent.
            var redirectUrl = !isExternalSignOut
                ? context.Request.Query.TryGetValue("redirectUrl", out var url) ? (string)url : null
                : await this.GetCrossSystemAuthorizeEndpointFromClientId(externalClientId, HttpStatusCode.NoContent);

            // A device id in the header or query marks a device-scoped session, which is ended
            // instead of the standard cookie session.
            var assumeRoleTokenId = context.GetXDeviceIdHeaderOrQueryValue();
            if(!string.IsNullOrEmpty(assumeRoleTokenId))
            {
                await this.AssumeRoleSignOut(context);
            }
            else
            {
                await this.StandardSignOut(context);
            }

            if(isExternalSignOut && !string.IsNullOrEmpty(redirectUrl))
            {
                return redirectUrl;
            }

            if(string.IsNullOrEmpty(assumeRoleTokenId))
            {
                var isNativeLogOnEnabledForHost = await this.IsNativeLogOnEnabledForRequest(context.Request.Host.ToString());
                if(!isNativeLogOnEnabledForHost)
                {
                    var baseUrl = context.GetHttpRequestMessage().RequestUri;
                    return new UriBuilder(baseUrl.Scheme, baseUrl.Host, baseUrl.Port, "sotixsight/signOut").Uri.AbsoluteUri;
                }
            }

            if(!string.IsNullOrEmpty(redirectUrl))
            {
                // The query value is decoded once more before it is resolved. The result is kept
                // only if it stays on the request's scheme and server.
                return GetLocalReturnUri(context.GetHttpRequestMessage().RequestUri, HttpUtility.UrlDecode(redirectUrl)).AbsoluteUri;
            }

            context.Response.Cookies.Delete("PartialLogin");
            return null;
        }

        /// <summary>
        /// Runs a password grant against the local token endpoint with the default client. On
        /// success it returns the access token's exp claim in Unix seconds, or null when the token
        /// has none.
        /// </summary>
        public async Task<long?> SignInWithPassword(HttpContext context)
        {
            var tokenClient = this.GetTokenClient(context, this.DefaultApiClient.ClientId);
            var username = context.Request.Form["username"];
            var password = context.Request.Form["password"];
            var scope = context.Request.Form["scope"];
            var tokenResponse = await tokenClient.RequestPasswordTokenAsync(username, password, scope);
            // Set-Cookie headers from the token endpoint's response are copied onto this response,
            // so the browser receives any cookies that endpoint sets. SingleOrDefault picks the
            // single header entry with that name.
            var cookies = tokenResponse.HttpResponse?.Headers.SingleOrDefault(header => header.Key == "Set-Cookie").Value?.ToArray();
            context.Response.Headers.Add("Set-Cookie", cookies);
            // A failed grant also clears any existing session before the error is raised, so an
            // earlier cookie session does not survive a rejected login.
            if(tokenResponse.IsError)
            {
                await this.SignOut(context);
                throw LoginException.FromTokenResponse(tokenResponse);
            }

            // The refresh token is stored encrypted in its own cookie for RefreshLogin, while the
            // access token's claims become the XSAuth cookie principal.
            this.SetRefreshTokenCookie(context, tokenResponse.RefreshToken);
            await this.SignInUsingTokenResponse(context, tokenResponse.AccessToken);
            return GetTimestampFromAccessToken(new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(tokenResponse.AccessToken));
        }

        /// <summary>
        /// There are two paths. A device-scoped session is extended in the session service without
        /// any token call; otherwise the encrypted refresh cookie is redeemed for new tokens. Both
        /// paths return an expiry in Unix seconds, and an expired session or failed refresh signs
        /// the user out and throws a session-expired error.
        /// </summary>
        public async Task<long?> RefreshLogin(HttpContext context)
        {
            var scope = context.Request.Query["scope"];
            var tokenClient = this.GetTokenClient(context);

            var assumeRoleTokenId = context.GetXDeviceIdHeaderOrQueryValue();
            if(!string.IsNullOrEmpty(assumeRoleTokenId))
            {
                var authenticationResult = await context.AuthenticateAsync("AssumeRole");
                if(!authenticationResult.Succeeded || authenticationResult.Principal == null)
                {
                    await this.SignOut(context);
                    throw LoginException.SessionExpired();
                }

                var sessionId = authenticationResult.Principal.Identity.GetDorriRoSessionId();
                // Example: with a 30-minute SessionLifetime and UtcNow at 10:00, the session is
                // extended to 10:30 UTC and that instant is returned as Unix seconds. The UTC kind
                // gives the DateTimeOffset a zero offset.
                var expirationTime = DateTime.UtcNow + this.sessionService.SessionLifetime;
                var extendedSession = await this.sessionService.ExtendSessionUntil(sessionId, expirationTime, assumeRoleTokenId);
                if(!extendedSession)
                {
                    await this.SignOut(context);
                    throw LoginException.SessionExpired();
                }

                return new DateTimeOffset(expirationTime).ToUnixTimeSeconds();
            }

            // A missing cookie throws without signing out, unlike the failure cases around it.
            var refreshToken = this.GetRefreshTokenFromCookie(context);
            if(refreshToken == null)
            {
                throw LoginException.RefreshTokenMissingOrInvalid();
            }

            var tokenResponse = await tokenClient.RequestRefreshTokenAsync(refreshToken, scope);
            if(tokenResponse.IsError)
            {
                await this.SignOut(context);
                throw LoginException.SessionExpired();
            }

            // As in SignInWithPassword, cookies set by the token endpoint are passed through to
            // the browser.
            var cookies = tokenResponse.HttpResponse.Headers.SingleOrDefault(header => header.Key == "Set-Cookie").Value?.ToArray();
            context.Response.Headers.Add("Set-Cookie", cookies);
            this.SetRefreshTokenCookie(context, tokenResponse.RefreshToken);
            await this.SignInUsingTokenResponse(context, tokenResponse.AccessToken);
            return GetTimestampFromAccessToken(new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(tokenResponse.AccessToken));
        }

        /// <summary>
        /// Exchanges the full URL of the current request, as a signed challenge, for a token from
        /// the default connection. It then checks that the token can read the device named by
        /// deviceId and attaches the token to the device-scoped session. Returns the device id, or
        /// null when an authenticated assume-role identity has no session left.
        /// </summary>
        public async Task<string> SignInWithSignedUriExchange(HttpContext context)
        {
            var config = await this.mcConnectionsProvider.GetDefaultMcConnectionAsync();
            var mcService = await this.mcServiceFactory.GetMcPublicServiceClient(config.Id);
            var mobiControlClient = config.ToMobiControlClient(this.hostProvider.CurrentHost, this.authConfig.MobiControlClient);
            var challengeUri = context.Request.GetEncodedUrl();
            var request = new SignedUriExchangeTokenRequest(mobiControlClient.ClientId, mobiControlClient.Base64Secret, challengeUri);
            var webTokenResponse = await mcService.RequestToken(request);
            var deviceId = context.Request.Query["deviceId"];

            try
            {
                // The token is applied to the service client before the lookup, so the device
                // check runs with the new token's rights. Any exception in this block, including
                // the missing-device case, surfaces as an UnauthorizedAccessException naming the
                // device.
                mcService.Connection.ApplyToken(webTokenResponse.Token);
                if(await mcService.GetDevice(deviceId!, true) == null)
                {
                    throw new DeviceMissingException("Failed to get device details");
                }
            }
            catch
            {
                throw new UnauthorizedAccessException($"AssumeRole Session has no access to the device {deviceId}");
            }

            var authenticationResult = await context.AuthenticateAsync("AssumeRole");
            // An existing assume-role session gains one more device token keyed by deviceId.
            // Otherwise the standard session is ended first and a new assume-role principal is
            // signed in.
            if(authenticationResult.Succeeded && authenticationResult.Principal != null)
            {
                var session = await this.sessionService.GetSession(authenticationResult.Principal.Identity);
                if(session == null)
                {
                    return null;
                }

                await session.AddRoleBasedToken(deviceId, webTokenResponse.ToMcToken(config.Id, deviceId, "urn:dratavo:params:oauth:grant-type:signed-uri-exchange"));
            }
            else
            {
                await this.StandardSignOut(context);
                var principal = await this.mobiControlIdentityProvider.CreateAssumeRolePrincipal(webTokenResponse, mcService, deviceId);
                await this.SignInAssumeRole(context, principal);
            }

            return deviceId;
        }

        /// <summary>
        /// Callback for the external authorization-code flow. The code is exchanged through the
        /// public service client, the resulting principal is signed into XSAuth, and state is
        /// decoded back into the return URL that GetXbrLoginRedirect(string) encoded.
        /// </summary>
        public async Task<string> SignInWithMobiControlCode(HttpContext context)
        {
            var mcAuthCode = context.Request.Query["code"];
            var state = context.Request.Query["state"];
            var config = await this.mcConnectionsProvider.GetDefaultMcConnectionAsync();
            var mcService = await this.mcServiceFactory.GetMcPublicServiceClient();
            var mobiControlClient = config.ToMobiControlClient(this.hostProvider.CurrentHost, this.authConfig.MobiControlClient);
            var request = new MobiControlAuthorizationCodeTokenRequest(mobiControlClient.ClientId, mobiControlClient.Base64Secret, mcAuthCode);
            var webTokenResponse = await mcService.RequestToken(request);
            var principal = await this.mobiControlIdentityProvider.CreatePrincipal(webTokenResponse, mcService, "code");
            await this.SignIn(context, principal);
            var returnUrl = HttpUtility.UrlDecode(state);
            return GetLocalReturnUri(context.GetHttpRequestMessage().RequestUri, returnUrl).AbsoluteUri;
        }

        private static Uri GetLocalReturnUri(Uri requestUri, string returnUrl)
        {
            if(returnUrl != null
               && Uri.TryCreate(requestUri, returnUrl, out var target)
               && Uri.Compare(target, requestUri, UriComponents.SchemeAndServer, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return target;
            }

            return new Uri(requestUri, "/sotixsight/dashboard");
        }

        /// <summary> Redirect to Xbr LogIn page with a state </summary>
        public string GetXbrLoginRedirect(HttpContext context, string returnUrl = null)
        {
            // An explicit returnUrl wins. Otherwise the query value is used, and a missing one
            // stays null.
            returnUrl ??= context.Request.Query["returnUrl"];

            // A Host header without a port falls back to 443 for both URLs.
            var authorizeEndpoint = new UriBuilder(context.Request.Scheme, context.Request.Host.Host, context.Request.Host.Port ?? 443)
            {
                Path = "/sotixsight/account/connect/authorize",
            };

            var returnEndpoint = new UriBuilder(context.Request.Scheme, context.Request.Host.Host, context.Request.Host.Port ?? 443)
            {
                Path = "/sotixsight/account/login",
            };

            var query = new QueryBuilder();
            query.Add("response_type", "code");
            query.Add("client_id", this.DefaultApiClient.ClientId);
            query.Add("scope", "openid profile offline_access");
            // State is URL-encoded here and then encoded again by QueryBuilder.
            // SignInXbrWithDorriRoCode undoes the outer layer through normal query parsing and the
            // inner one with UrlDecode.
            query.Add("state", HttpUtility.UrlEncode(returnUrl));
            // The token exchange in SignInXbrWithDorriRoCode sends the same
            // /sotixsight/account/login URI, because the authorization-code grant expects the
            // redirect_uri to match.
            query.Add("redirect_uri", returnEndpoint.ToString());
            authorizeEndpoint.Query = query.ToString();

            return authorizeEndpoint.ToString();
        }

        /// <summary>
        /// Callback for the local authorization-code flow. It exchanges the code for tokens with
        /// the given client, stores the refresh cookie, signs in XSAuth, and returns the decoded,
        /// same-origin return URL.
        /// </summary>
        public async Task<string> SignInXbrWithDorriRoCode(HttpContext context, string clientId)
        {
            var code = context.Request.Query["code"];
            var returnUrl = HttpUtility.UrlDecode(context.Request.Query["state"]);

            var returnEndpoint = new UriBuilder(
                context.GetHttpRequestMessage().RequestUri.Scheme,
                context.GetHttpRequestMessage().RequestUri.Host,
                context.GetHttpRequestMessage().RequestUri.Port)
            {
                Path = "/sotixsight/account/login",
            };

            var tokenResponse = await this.GetTokenClient(context, clientId).RequestAuthorizationCodeTokenAsync(code, returnEndpoint.ToString());
            if(tokenResponse.IsError)
            {
                // Unlike the other sign-in paths, a failed exchange here does not sign out first.
                throw new System.Security.SecurityException("Failed to exchange DorriRo code for an access token");
            }

            this.SetRefreshTokenCookie(context, tokenResponse.RefreshToken);
            await this.SignInUsingTokenResponse(context, tokenResponse.AccessToken);
            return HttpUtility.UrlDecode(GetLocalReturnUri(context.GetHttpRequestMessage().RequestUri, returnUrl).ToString());
        }

        /// <summary>
        /// The Path limits the cookie to the login endpoint, so browsers send it only there.
        /// HttpOnly keeps it from scripts, Secure limits it to HTTPS, and its lifetime follows the
        /// configured refresh-token expiry.
        /// </summary>
        private void SetRefreshTokenCookie(HttpContext context, string refreshToken)
        {
            var encryptedRefreshToken = this.refrshTokenEncryptionKey.Encrypt(refreshToken);
            context.Response.Cookies.Append("XSAuthRefresh", encryptedRefreshToken, new CookieOptions()
            {
                Path = "/sotixsight/account/login",
                Secure = true,
                HttpOnly = true,
                SameSite = SameSiteMode.Lax,
                IsEssential = true,
                MaxAge = TimeSpan.FromSeconds(this.authConfig.ValraNixProvider.RefreshTokenExpireTimeInSeconds)
            });
        }

        /// <summary>
        /// Returns null when the cookie is absent or empty; otherwise the value is decrypted with
        /// the same key SetRefreshTokenCookie used.
        /// </summary>
        private string GetRefreshTokenFromCookie(HttpContext context)
        {
            var encryptedRefreshToken = context.Request.Cookies["XSAuthRefresh"];
            return string.IsNullOrEmpty(encryptedRefreshToken) ? null : this.refrshTokenEncryptionKey.Decrypt(encryptedRefreshToken);
        }

        private TokenClient GetTokenClient(HttpContext context, string clientId = null)
        {
            clientId ??= context.Request.Query.TryGetValue("clientId", out var queryClientId)
                ? (string)queryClientId
                : context.Request.Form.TryGetValue("clientId", out var formClientId)
                    ? (string)formClientId
                    : null;

            var baseUrl = context.GetHttpRequestMessage().RequestUri.GetLeftPart(UriPartial.Authority);
            var client = new HttpClient
            {
                BaseAddress = new Uri(baseUrl + "/sotixsight/account/connect/token")
            };

            var options = new TokenClientOptions
            {
                ClientId = clientId
            };

            return new TokenClient(client, options);
        }

        private async Task<bool> IsNativeLogOnEnabledForRequest(string hostname)
        {
            var enabled = this.configurationProvider.ReadConfiguration<NativeLogOnConfig>().Enabled;
            // Both the global NativeLogOnConfig flag and the per-host password-grant setting must
            // be on. The session service is not asked when the flag is off.
            return enabled && await this.sessionService.IsPasswordGrantEnabled(hostname);
        }

        private string GetNativeLogonRedirectUrl(string returnUrl)
        {
            var baseUrl = this.hostProvider.CurrentHost;
            // The return URL is encoded into a single redirectUrl query parameter on the current
            // host's login page.
            return new UriBuilder(baseUrl.Transport, baseUrl.Host, baseUrl.Port, "sotixsight/login") { Query = "redirectUrl=" + HttpUtility.UrlEncode(returnUrl) }.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Finds an external client id carried inside returnUrl. The returnUrl is decoded and read
        /// as query pairs to find state; state is decoded twice into a URL, made absolute against
        /// the request's scheme and host when relative; and that URL's x_client_id names the
        /// client. Returns null at the first missing piece.
        /// </summary>
        public async Task<string> GetCrossSystemAuthorizeEndpoint(HttpRequest request, HttpStatusCode code = HttpStatusCode.Unauthorized)
        {
            var returnUrl = request.Query["returnUrl"].ToString();
            // This substring check lets returnUrls without x_client_id skip all the parsing below.
            if(string.IsNullOrEmpty(returnUrl) || !returnUrl.Contains("x_client_id", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var state = HttpUtility.ParseQueryString(HttpUtility.UrlDecode(returnUrl))["state"];
            if(string.IsNullOrEmpty(state))
            {
                return null;
            }

            var decodedState = HttpUtility.UrlDecode(HttpUtility.UrlDecode(state));

            Uri url;
            if(Uri.TryCreate(decodedState, UriKind.Absolute, out var absoluteUri))
            {
                url = absoluteUri;
            }
            else
            {
                url = new Uri(new Uri($"{request.Scheme}://{request.Host}"), decodedState);
            }

            var query = HttpUtility.ParseQueryString(url.Query);
            var xClientId = query["x_client_id"];

            return await GetCrossSystemAuthorizeEndpointFromClientId(xClientId, code);
        }

        public async Task<string> GetCrossSystemAuthorizeEndpointFromClientId(string xClientId, HttpStatusCode code = HttpStatusCode.Unauthorized)
        {
            if(string.IsNullOrEmpty(xClientId))
            {
                return null;
            }

            var client = await this.apiClientProvider.GetByClientIdAsync(xClientId);
            if(string.IsNullOrEmpty(client?.RedirectUri))
            {
                return null;
            }

            var uriBuilder = new UriBuilder(client.RedirectUri);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query["code"] = ((int)code).ToString();
            query["reason"] = code.ToString();
            uriBuilder.Query = query.ToString();

            return uriBuilder.ToString();
        }

        /// <summary>
        /// Removes only the session entry tied to the current device id. The AssumeRole cookie is
        /// then cleared whether or not authentication succeeded.
        /// </summary>
        private async Task AssumeRoleSignOut(HttpContext context)
        {
            var authenticationResult = await context.AuthenticateAsync("AssumeRole");
            var principal = authenticationResult.Principal;
            if(authenticationResult.Succeeded
               && principal != null
               && principal.Identity.TryGetDorriRoSessionId(out var sessionId))
            {
                await this.sessionService.RemoveSession(sessionId, context.GetXDeviceIdHeaderOrQueryValue());
            }

            await context.SignOutAsync("AssumeRole");
        }

        private async Task StandardSignOut(HttpContext context)
        {
            var authenticationResult = await context.AuthenticateAsync("XSAuth");
            var principal = authenticationResult.Principal;
            if(authenticationResult.Succeeded
               && principal != null
               && principal.Identity.TryGetDorriRoSessionId(out var sessionId))
            {
                // Standard sign-out removes the whole session, and the refresh cookie is deleted
                // as well.
                await this.sessionService.RemoveSession(sessionId);
            }

            // Deletion needs the same Path the cookie was set with, or the browser keeps the
            // cookie.
            context.Response.Cookies.Delete("XSAuthRefresh", new CookieOptions()
            {
                Path = "/sotixsight/account/login"
            });

            await context.SignOutAsync("XSAuth");
        }

        /// <summary>
        /// When the configured URL is absolute and on another host, the same path and query are
        /// sent to that host. Otherwise, including when it is on the same host, the default
        /// authorize redirect is used with state as the return URL.
        /// </summary>
        private async Task<string> GetTorreRelLoginRedirect(HttpContext context, string state)
        {
            var url = this.configurationProvider.ReadConfiguration<ValraNixUriParts>().Url;

            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                var requestUri = context.GetHttpRequestMessage().RequestUri;

                if (requestUri.Host != uri.Host)
                {
                    return new UriBuilder(uri)
                    {
                        Path = requestUri.AbsolutePath,
                        Query = requestUri.Query
                    }.ToString();
                }
            }

            return await this.GetXbrLoginRedirect(state);
        }

        /// <summary>
        /// Asks the public service client for its authorize URL for this host's client, passing the
        /// return URL as encoded state.
        /// </summary>
        private async Task<string> GetXbrLoginRedirect(string state)
        {
            var mcConnection = await this.mcConnectionsProvider.GetDefaultMcConnectionAsync();
            var mcService = await this.mcServiceFactory.GetMcPublicServiceClient(null, true);
            var mcClient = mcConnection.ToMobiControlClient(this.hostProvider.CurrentHost, this.authConfig.MobiControlClient);
            var encodedState = HttpUtility.UrlEncode(state);
            return mcService.GetAuthorizeUrl(mcClient, encodedState);
        }

        private async Task SignInUsingTokenResponse(HttpContext context, string accessToken)
        {
            // Claims are read from the access token's payload and wrapped in an identity whose
            // authentication type is XSAuth.
            var identity = new ClaimsIdentity(new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(accessToken).Claims, "XSAuth");
            await this.SignIn(context, new ClaimsPrincipal(identity));
        }

        private async Task SignIn(HttpContext context, ClaimsPrincipal principal)
        {
            await context.SignInAsync("XSAuth", principal);
        }

        private async Task SignInAssumeRole(HttpContext context, ClaimsPrincipal principal)
        {
            await context.SignInAsync("AssumeRole", principal);
        }

        /// <summary>
        /// Returns the exp claim as-is, which counts seconds since the Unix epoch. Returns null
        /// when the claim is absent or does not parse as an int, and SingleOrDefault throws if the
        /// token carries more than one exp claim.
        /// </summary>
        private static long? GetTimestampFromAccessToken(System.IdentityModel.Tokens.Jwt.JwtSecurityToken accessToken)
        {
            if(!int.TryParse(accessToken.Claims.SingleOrDefault(claim => claim.Type == "exp")?.Value, out var timestamp))
            {
                return null;
            }

            return timestamp;
        }
    }
}
