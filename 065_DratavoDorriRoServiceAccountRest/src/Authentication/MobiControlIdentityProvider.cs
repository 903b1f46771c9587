/*
 * Turns a token already issued for a user into a signed-in claims principal backed by a new
 * server-side session. CreatePrincipal first applies the token to the mcService connection, reads
 * the user's name, domain and session id, and builds the identity claims. It then resolves the
 * internal user id through the user service, opens a session on the default connection with every
 * token, and finally passes the identity to access control. CreateAssumeRolePrincipal follows the
 * same order but skips both user lookups, uses a fixed grant type and stores an empty Guid as the
 * subject. The class keeps no mutable state of its own; each call works only through the injected
 * services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.UserInfo;
using SessionModel = Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    /// <inheritdoc />
    public class MobiControlIdentityProvider : IMobiControlIdentityProvider
    {
        /// <summary>
        /// Supplies only the auth_time claim; the exp claims are built from DateTime.Now instead.
        /// </summary>
        private readonly ISystemClock m_systemClock;
        private readonly IHttpContextAccessor m_httpContextAccessor;
        private readonly IAccessControlService m_accessControlService;
        private readonly IXSightUserService m_userService;
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(MobiControlIdentityProvider));

        /// <summary>
        /// Source of the default connection, whose Id labels both the session and the primary token
        /// in each method.
        /// </summary>
        private IMcConnectionsProvider McConnectionsProvider { get; }
        private IReadOnlyHostProvider ReadOnlyHostProvider { get; }
        private ISessionService SessionService { get; }

        /// <inheritdoc />
        public MobiControlIdentityProvider(
            ISystemClock systemClock,
            IMcConnectionsProvider mcConnectionsProvider,
            IReadOnlyHostProvider readOnlyHostProvider,
            IHttpContextAccessor httpContextAccessor,
            ISessionService sessionService,
            IXSightUserService userService,
            IAccessControlService accessControlService)
        {
            McConnectionsProvider = mcConnectionsProvider ?? throw new ArgumentNullException(nameof(mcConnectionsProvider));
            ReadOnlyHostProvider = readOnlyHostProvider ?? throw new ArgumentNullException(nameof(readOnlyHostProvider));
            SessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
            m_userService = userService ?? throw new ArgumentNullException(nameof(userService));
            m_systemClock = systemClock ?? throw new ArgumentNullException(nameof(systemClock));
            m_httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            m_accessControlService = accessControlService;
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        [SuppressMessage("SonarQube", "S4457:Parameter validation in \"async\"/\"await\" methods should be wrapped", Justification = "Suppressing warnings. This is misinterpreting the code.")]
        public async Task<ClaimsPrincipal> CreatePrincipal(JsonWebTokenResponse webToken,
            IMcPublicService mcService, string mcGrantType, IEnumerable<Tuple<int, JsonWebTokenResponse>> additionalTokens = null)
        {
            if (webToken == null)
            {
                throw new ArgumentNullException(nameof(webToken));
            }
            if (mcService == null)
            {
                throw new ArgumentNullException(nameof(mcService));
            }

            m_logger.TraceBegin();

            m_logger.Debug("Requesting MobiControl Session ID and user name");
            // This must run before GetOAuthUserInfo, because that call goes over this same
            // connection and needs the token to identify the user.
            mcService.Connection.ApplyToken(webToken.Token);

            var userInfo = await mcService.GetOAuthUserInfo().SafeAsync();
            var mcSessionId = userInfo.McSessionId;
            // The formatted cookie is not added as a claim; it is handed to CreateSession further
            // down.
            var mcSessionCookie = mcSessionId.FormatMobiControlSessionCookie();
            var username = userInfo.Name;
            // Only a null name is rejected; an empty string passes through and becomes the Name
            // and UserName claims.
            if (username == null)
            {
                m_logger.Error("No username provided, indicates that MobiControl is not registered");
                throw new PublicSecurityException();
            }
            m_logger.Debug("Assigning MobiControl authorization claims for the authenticated user");
            var now = DateTime.Now;
            // Expiry is local now plus the session lifetime; with a 30-minute lifetime and a local
            // time of 10:00, expires is 10:30 local.
            var expires = now.Add(SessionService.SessionLifetime);
            var identity = new ClaimsIdentity("XSAuth");
            var principalName = userInfo.Name;

            if (!userInfo.Domain.IsNullOrEmpty())
            {
                identity.AddClaim(new Claim("MobiControlUserDomain", userInfo.Domain));
                principalName = $"{userInfo.Domain}\\{userInfo.Name}";
            }
            else
            {
                identity.AddClaim(new Claim("MobiControlUserDomain", string.Empty));
            }

            identity.AddClaim(new Claim("FullyQualifiedName", principalName));

            identity.AddClaim(new Claim(ClaimTypes.Name, username));
            // Casting a local DateTime to DateTimeOffset applies the machine's offset, so the
            // epoch seconds describe the correct UTC instant.
            identity.AddClaim(new Claim("exp", ((DateTimeOffset)expires).ToUnixTimeSeconds().ToString()));
            identity.AddClaim(new Claim("UserName", username));
            identity.AddClaim(new Claim("idp", "MobiControl"));
            identity.AddClaim(new Claim("auth_time", m_systemClock.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)));
            identity.AddClaim(new Claim("MCGrantType", mcGrantType));


            // The try block below either assigns this or rethrows, so once past that block it
            // always holds a value.
            Guid? userId = null;

            try
            {
                // The lookup is keyed on the raw token string. A null model or a missing UserId
                // raises a plain Exception, which the second catch logs and rethrows.
                var userInfoModel = await m_userService.GetUserByDefaultMobiControlToken(webToken.Token).SafeAsync();
                if (userInfoModel == null)
                {
                    throw new Exception("Failed to cache user info for Reporter");
                }
                if (!userInfoModel.UserId.HasValue)
                {
                    throw new Exception("Failed to assign user id for Reporter");
                }
                identity.AddClaim(new Claim("UserId", userInfoModel.UserId.ToString()));

                if (userInfoModel.FirstName != null)
                {
                    identity.AddClaim(new Claim("FirstName", userInfoModel.FirstName));
                }

                if (userInfoModel.LastName != null)
                {
                    identity.AddClaim(new Claim("LastName", userInfoModel.LastName));
                }

                userId = userInfoModel.UserId;
                identity.AddClaim(new Claim("sub", userId.ToString()));
            }
            catch (RestRequestException ex)
            {
                m_logger.Error("Failed to get the user's Reporter ID from the Reporter Service", ex);
                throw;
            }
            catch (Exception ex)
            {
                m_logger.Error("An unexpected exception was thrown while getting the user's Reporter ID", ex);
                throw;
            }

            var deviceModel = await McConnectionsProvider.GetDefaultMcConnectionAsync().SafeAsync();
            // The primary token is keyed by the default connection's Id, and its string slot stays
            // null for a normal sign-in.
            var listTokens = new List<Tuple<int, string, JsonWebTokenResponse>> { new Tuple<int, string, JsonWebTokenResponse>(deviceModel.Id, null, webToken) };
            if (additionalTokens != null)
            {
                // Extra tokens keep their own int key; for example, additional [(5, t)] gives the
                // list [(defaultId, null, webToken), (5, null, t)].
                listTokens.AddRange(additionalTokens.Select(t => new Tuple<int, string, JsonWebTokenResponse>(t.Item1, null, t.Item2)));
            }
            // The request host is read from the current HttpContext, so this path relies on being
            // called within an HTTP request. The session timestamp is UTC even though exp was
            // built from local time.
            var session = await SessionService.CreateSession(userId, deviceModel.Id, mcSessionCookie, listTokens, mcGrantType, username, userInfo.Domain, m_httpContextAccessor.HttpContext.Request.Host.ToString(), DateTime.UtcNow).SafeAsync();

            // The session id claim is added before access control setup, so the identity passed
            // there already carries every claim built above.
            identity.AddClaim(new Claim("DorriRoSessionId", session.Id.ToString()));

            await m_accessControlService.SetupUserAccessControl(identity).SafeAsync();

            var principal = new ClaimsPrincipal(identity);

            m_logger.TraceEnd();

            return principal;
        }

        /// <inheritdoc />
        public async Task<ClaimsPrincipal> CreateAssumeRolePrincipal(JsonWebTokenResponse webToken, IMcPublicService mcService, string assumeRoleTokenId = null)
        {
            if (webToken == null)
            {
                throw new ArgumentNullException(nameof(webToken));
            }
            if (mcService == null)
            {
                throw new ArgumentNullException(nameof(mcService));
            }

            // Every assume-role session is recorded under this fixed grant type, and it is also
            // emitted as the MCGrantType claim.
            const string mcGrantType = "urn:dratavo:params:oauth:grant-type:signed-uri-exchange";

            m_logger.TraceBegin();

            m_logger.Debug("Requesting MobiControl Session ID and user name");

            mcService.Connection.ApplyToken(webToken.Token);

            m_logger.Debug("Assigning MobiControl authorization claims for the authenticated user");

            // No user info call is made here, so this identity carries no name, domain, user id or
            // name claims.
            var expires = DateTime.Now.Add(SessionService.SessionLifetime);
            var identity = new ClaimsIdentity("AssumeRole");
            identity.AddClaim(new Claim("exp", ((DateTimeOffset)expires).ToUnixTimeSeconds().ToString()));
            identity.AddClaim(new Claim("idp", "MobiControl"));
            identity.AddClaim(new Claim("auth_time", m_systemClock.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture)));
            identity.AddClaim(new Claim("MCGrantType", mcGrantType));
            identity.AddClaim(new Claim("AssumeRole", "RC"));
            // The empty Guid subject matches the Guid.Empty user id passed to CreateSession below.
            identity.AddClaim(new Claim("sub", Guid.Empty.ToString()));

            var deviceModel = await McConnectionsProvider.GetDefaultMcConnectionAsync().SafeAsync();
            // Unlike CreatePrincipal, the string slot carries assumeRoleTokenId, which may be
            // null. No additional tokens are accepted on this path.
            var listTokens = new List<Tuple<int, string, JsonWebTokenResponse>> { new Tuple<int, string, JsonWebTokenResponse>(deviceModel.Id, assumeRoleTokenId, webToken) };

            // The cookie, username and domain are all passed as null because no user info was
            // fetched.
            var session = await SessionService.CreateSession(Guid.Empty, deviceModel.Id, null, listTokens, mcGrantType, null, null, m_httpContextAccessor.HttpContext.Request.Host.ToString(), DateTime.UtcNow).SafeAsync();

            identity.AddClaim(new Claim("DorriRoSessionId", session.Id.ToString()));

            await m_accessControlService.SetupUserAccessControl(identity).SafeAsync();

            var principal = new ClaimsPrincipal(identity);

            m_logger.TraceEnd();

            return principal;
        }
    }
}
