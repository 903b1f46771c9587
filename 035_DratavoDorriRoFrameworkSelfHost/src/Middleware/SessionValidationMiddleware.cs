/*
 * Gates each request on whether the caller may proceed, and rejects the rest with 401 after
 * signing out. A request passes when its route is a login or logout route, or its endpoint carries
 * AllowAnonymousAttribute. It also passes when its identity is an anonymous Windows identity,
 * carries the bridge claims, is a service or administrator identity, has a valid session for the
 * request's device id, or belongs to a client-credentials API client. Separately, a request with
 * the hd-validate: mcsession header has its MCSessionId cookie compared with the session id from
 * the session service. A failed comparison signs out and returns 401 with the validation result as
 * JSON, even when the first checks passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Extensions;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using IApiClientProvider = Dratavo.DorriRo.Framework.Security.Providers.IReadOnlyApiClientProvider;
using Dratavo.DorriRo.Framework.Session.Model;
using Dratavo.DorriRo.Framework.Session.Services;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    public class SessionValidationMiddleware : OwinMiddleware
    {
        public const string ValidateHeaderName = "hd-validate";
        public const string ValidateHeaderValue = "mcsession";
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SessionValidationMiddleware));

        public SessionValidationMiddleware(RequestDelegate next)
            : base(next)
        { }

        /// <summary>
        /// Walks from headers to a verdict. It finds a Cookie header value containing
        /// "MCSessionId=", splits it on ';' and space, takes the value after '=', and compares it
        /// ordinally with the id the session service returns for the identity; each failed step
        /// sets its own Reason. Example: cookie "lang=en; MCSessionId=abc" and service value
        /// "MCSessionId=abc; path=/" both reduce to "abc", so IsValid is true.
        /// </summary>
        public static async Task<McSessionValidation> IsMobiControlSessionValid(IDictionary<string, Microsoft.Extensions.Primitives.StringValues> headers, IIdentity userIdentity, ISessionService sessionService)
        {
            // default value for response.
            var validation = new McSessionValidation { IsValid = false };

            // find cookie
            var cookieName = "MCSessionId=";
            // For each Cookie entry, picks the first string containing the cookie name, then keeps
            // the first such entry; the result is null when none matches.
            var cookieHeader = headers
                .Where(pair => pair.Key.Equals("Cookie", StringComparison.OrdinalIgnoreCase))
                .Select(pair => pair.Value)
                .Select(cookies => cookies.FirstOrDefault(cookie => cookie.IndexOf(cookieName, StringComparison.OrdinalIgnoreCase) > -1))
                .FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(cookieHeader))
            {
                var individualCookies = cookieHeader.Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var mcSessionIdCookie =
                    individualCookies.FirstOrDefault(cookie => cookie.StartsWith("MCSessionId",
                        StringComparison.OrdinalIgnoreCase));
                var mcSessionIdCookieValue = GetMcSessionId(mcSessionIdCookie);   // don't compare the full cookie as it might include the path.

                if (!string.IsNullOrWhiteSpace(mcSessionIdCookieValue))
                {
                    try
                    {
                        // Null when the identity is not a ClaimsIdentity, which leads to the
                        // NoSessionIdInClaim branch below.
                        var hasMcSessionIdClaim = (userIdentity as ClaimsIdentity)?.HasClaim(claim => claim.Type == "MobiControlSessionId");
                        
                        if(hasMcSessionIdClaim != null && hasMcSessionIdClaim.Value)
                        {
                            // Any exception from here on, whether from the service or from a null
                            // returned id, is caught below and reported as NoSessionIdInClaim.
                            var requestSessionId = await sessionService?.GetMobiControlSessionId(userIdentity);           
                            // Only the part before the first ';' is kept, dropping attributes such
                            // as "path=/"; the name is then stripped the same way as for the
                            // cookie.
                            var requestMcSessionIdClaim = GetMcSessionId(requestSessionId.Split(';')[0]);

                            validation.IsValid = mcSessionIdCookieValue == requestMcSessionIdClaim;

                            if (!validation.IsValid)
                            {
                                validation.Reason = ValidationReason.Mismatch;
                            }

                            _logger.Debug("Parsed MobiControl Session ID from the cookie and the token");
                        }
                        else
                        {
                            validation.Reason = ValidationReason.NoSessionIdInClaim;
                            _logger.Error("Failed to get the MobiControl Session ID from the ValraNix Token");
                        }

                    }
                    catch (Exception ex)
                    {
                        validation.Reason = ValidationReason.NoSessionIdInClaim;
                        _logger.Error("Unexpected error retrieving the MobiControl Session ID from the ValraNix Token", ex);
                    }
                }
                else
                {
                    _logger.Debug("MobiControl Session ID Cookie is not set");
                    validation.Reason = ValidationReason.InvalidCookie;
                }
            }
            else
            {
                _logger.Debug("MobiControl Session ID Cookie is not set");
                validation.Reason = ValidationReason.CookieNotFound;
            }

            return validation;
        }

        /// <summary>
        /// Returns false for a null identity or when the service has no session for it; otherwise
        /// the session decides, given the device id, which may be null.
        /// </summary>
        private static async Task<bool> IsSessionValid(IIdentity userIdentity, ISessionService sessionService, string deviceId = null)
        {
            if (sessionService == null)
            {
                throw new ArgumentNullException(nameof(sessionService));
            }

            var sessionValid = false;
            if (userIdentity != null)
            {
                var dorriRoSession = await sessionService?.GetSession(userIdentity);
                if (dorriRoSession != null)
                {
                    sessionValid = dorriRoSession.IsValid(deviceId);
                }
            }

            return sessionValid;
        }

        /// <summary>
        /// Both checks are extension methods on the identity; the caller in this class passes a
        /// non-null identity.
        /// </summary>
        public static bool IsServiceIdentity(IIdentity identity)
        {
            return identity.IServiceIdentity() || identity.IsSystemAdministrator();
        }

        /// <summary>
        /// Only a WindowsIdentity can report itself anonymous here; every other identity type
        /// counts as not anonymous.
        /// </summary>
        private static bool IsAnonymousUser(IIdentity identity)
        {
            if (identity is WindowsIdentity winIdentity)
            {
                return winIdentity.IsAnonymous;
            }
            return false;
        }

        /// <summary>
        /// Returns false when no endpoint has been selected for the request. The type comparison is
        /// exact, so a subclass of AllowAnonymousAttribute does not count.
        /// </summary>
        private static bool HasAllowAnonymousAttribute(HttpContext context)
        {
            var endpoint = context.GetEndpoint();

            if (endpoint is null) return false;

            return endpoint.Metadata.Any(x => x.GetType() == typeof(AllowAnonymousAttribute));
        }

        /// <summary>
        /// PathBase and Path are joined so the checks still hit when the app is mounted under a
        /// base path; they are case-insensitive substring tests anywhere in the route.
        /// </summary>
        private static bool IsLoginLogoutRoute(HttpContext context)
        {
            //asp.net new identity doesn't use controllers for the authenticate actions
            var route = context.Request.PathBase.Value + context.Request.Path.Value;
            return route.Contains("account/connect", StringComparison.OrdinalIgnoreCase) ||
                   route.Contains("/account/login", StringComparison.OrdinalIgnoreCase) ||
                   route.Contains("/account/logout", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Needs a non-empty client_id claim; the client is looked up through the provider and must
        /// allow the ClientCredentials grant type.
        /// </summary>
        private static async Task<bool> IsClientCredentialsFlow(IIdentity userIdentity, IApiClientProvider apiClientProvider)
        {
            if (userIdentity is ClaimsIdentity claimsIdentity &&
                claimsIdentity.FindFirst("client_id")?.Value is { } clientId
                && !string.IsNullOrEmpty(clientId))
            {
                // A client_id claim with no registered client is not treated as client credentials.
                ApiClientModel client = await apiClientProvider.GetByClientIdAsync(clientId);
                return client?.AllowedGrantTypes.HasFlag(ApiClientGrantTypes.ClientCredentials) == true;
            }
            return false;
        }

        /// <summary>
        /// Only the presence of both claim types is checked, not their values.
        /// </summary>
        private static bool IsMantisBridge(IIdentity userIdentity)
        {
            if (userIdentity is ClaimsIdentity claimsIdentity && 
                claimsIdentity.HasClaim(c => c.Type == "MCGrantType") &&
                claimsIdentity.HasClaim(c => c.Type == "UserName"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The extra parameters are supplied per request from the request services, by the ASP.NET
        /// Core middleware convention.
        /// </summary>
        public async Task InvokeAsync(HttpContext context, 
            ISessionService sessionService, 
            ILogoutProvider logoutProvider,
            IApiClientProvider apiClientProvider)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            _logger.TraceBegin();

            // The device id feeds the session check. The checks in isValid run in order and stop
            // at the first that passes, so the session and client providers are called only when
            // earlier checks fail. A request without an identity passes only by route or
            // attribute. isValid is computed before the header check below but acted on only after
            // it.
            var deviceId = context.GetXDeviceIdHeaderOrQueryValue();

            // Allow anonymous to login/logout and any routes with [AllowAnonymous] attributes as well.
            var isValid = IsLoginLogoutRoute(context) || HasAllowAnonymousAttribute(context) ||
                (context?.User.Identity is IIdentity userIdentity && 
                (IsAnonymousUser(userIdentity) ||
                IsMantisBridge(userIdentity) ||
                IsServiceIdentity(userIdentity) ||
                await IsSessionValid(userIdentity, sessionService, deviceId) ||
                await IsClientCredentialsFlow(userIdentity, apiClientProvider)
                )
            );

            // Note that it MUST return "MCSessionId=XXXX; path=/" for a match to take place
            if (context.Request.Headers.Any(pair =>
                    pair.Key.Equals(ValidateHeaderName, StringComparison.OrdinalIgnoreCase) &&
                    pair.Value.Any(value =>
                        value.Equals(ValidateHeaderValue, StringComparison.OrdinalIgnoreCase))))
            {
                // Without an identity the result stays BadConfiguration and the request is
                // rejected.
                IIdentity identity = context?.User?.Identity;
                var validation = new McSessionValidation { IsValid = false, Reason = ValidationReason.BadConfiguration };
                if(identity != null)
                {
                    identity = context.User.Identity;
                    validation = await IsMobiControlSessionValid(context.Request.Headers, identity, sessionService);
                }

                // A failed cookie comparison ends the request here with 401 and the serialized
                // validation, without calling the next component, whatever isValid held.
                if (!validation.IsValid)
                {
                    // Assume authenticated token is refreshing, and signout user.
                    await logoutProvider.SignOut(context);

                    context.Response.StatusCode                   = (int)HttpStatusCode.Unauthorized;
                    var stringValidation                   = JsonConvert.SerializeObject(validation);
                    var writer                             = new System.IO.StreamWriter(context.Response.Body);
                    await writer.WriteAsync(stringValidation);
                    // The flush pushes the writer's buffered JSON into the response body before
                    // returning.
                    await writer.FlushAsync();                    
                    _logger.TraceEnd();
                    return;
                }
            }


            // Only a valid request reaches the rest of the pipeline.
            if(isValid)
            {   
                await Next.Invoke(context);
            }
            else
            {   
                // Rejected requests are signed out and get 401 with an empty body; the new writer
                // holds nothing, so the flush writes no bytes.
                await logoutProvider.SignOut(context);
                context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                await new System.IO.StreamWriter(context.Response.Body).FlushAsync();
            }

            _logger.TraceEnd();
        }
       
        /// <summary>
        /// Folds the characters TakeAfter yields for the '=' predicate back into a string, starting
        /// from an empty string.
        /// </summary>
        private static string GetMcSessionId(string input) =>
            input.TakeAfter(character => character == '=').Aggregate(string.Empty, (value, character) => $"{value}{character}");
    }
}
