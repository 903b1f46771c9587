/*
 * Decides how requests without authentication are answered, through two hooks: one for static-file
 * responses and one for authentication challenges. Both send the browser to GetXbrLoginRedirect,
 * which builds an authorization-code request to /sotixsight/account/connect/authorize on the same
 * scheme and host, with the page to come back to carried in state. StaticFileRedirection acts only
 * on index.html responses outside a set of exempt routes. AjaxRequestRedirection answers XHR and
 * JSON callers with a bare 401 instead. Both read the client settings from the "oAuthConfig"
 * section on every call.
 */
using System.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.StaticFiles;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Security.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Security
{
    public static class UnauthRedirectionHandler
    {
        /// <summary>
        /// Only this page is exempt; it is matched by segment prefix against Path alone, not
        /// PathBase.
        /// </summary>
        private static readonly List<string> ListOfFilesThatMayReturn200WithoutAuth = new List<string>(1)
        {
            @"/assets/did-report/index.html"
        };

        public static string GetXbrLoginRedirect(HttpContext context, JwtAudience client, string returnUrl = null)
        {
            // Without an explicit returnUrl, the "returnUrl" query value of the current request is
            // used.
            if (returnUrl == null)
            {
                returnUrl = context.Request.Query["returnUrl"];
            }

            // A Host header with no port gives 443 whatever the scheme is, so a plain-http request
            // on its default port still gets 443 in these URLs.
            var page = new UriBuilder(context.Request.Scheme, context.Request.Host.Host, context.Request.Host.Port.GetValueOrDefault(443));
            var callback = new UriBuilder(context.Request.Scheme, context.Request.Host.Host, context.Request.Host.Port.GetValueOrDefault(443))
            {
                Path = "/sotixsight/account/login"
            };

            var requestParams = new QueryBuilder();
            requestParams.Add("response_type", "code");
            requestParams.Add("client_id", client.ClientId);

            requestParams.Add("scope", "openid profile offline_access");

            // QueryBuilder encodes values again when it builds the query string, so the return URL
            // reaches the authorize endpoint encoded twice.
            requestParams.Add("state", HttpUtility.UrlEncode(returnUrl));
            requestParams.Add("redirect_uri", callback.ToString());

            page.Path = @"/sotixsight/account/connect/authorize";
            page.Query = requestParams.ToString();

            return page.ToString();
        }

        private static bool IsLogin(HttpRequest request)
        {
            // Segment matching means "/sotixsight/login/x" counts but "/sotixsight/loginx" does
            // not; PathBase and Path are joined so that the rule holds at either level.
            return (request.PathBase + request.Path).StartsWithSegments("/sotixsight/login");
        }

        private static bool IsLogout(HttpRequest request)
        {
            return (request.PathBase + request.Path).StartsWithSegments("/sotixsight/signOut");
        }
        private static bool IsIndexHtml(StaticFileResponseContext context)
        {
            return context.File.Name.Equals("index.html", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Unlike IsLogout, this looks only at PathBase, which must equal the sign-out path
        /// exactly, and it also needs an x_client_id query key.
        /// </summary>
        private static bool IsSignOutAction(HttpRequest request)
        {
            return request.PathBase.Equals("/sotixsight/signOut", StringComparison.InvariantCultureIgnoreCase) &&
                   request.Query.ContainsKey("x_client_id");
        }

        private static bool IsAllowedStaticFile(HttpRequest request)
        {
            return ListOfFilesThatMayReturn200WithoutAuth.Exists(file => request.Path.StartsWithSegments(file));
        }

        private static bool IsTunnelRoute(HttpRequest request)
        {
            // This and IsAuthorizeUrl test PathBase only, so they match only when the app is
            // mounted under these paths.
            return request.PathBase.StartsWithSegments("/sotixsight/tunnel", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsAuthorizeUrl(HttpRequest request)
        {
            return request.PathBase.StartsWithSegments("/sotixsight/account/connect/authorize", StringComparison.InvariantCultureIgnoreCase);
        }

        private static async Task<bool> IsAssumeRoleAuthenticated(HttpContext context)
        {
            // This authenticates against the named scheme without replacing context.User; a null
            // principal or an unauthenticated identity counts as failure.
            var authenticateResult = await context.AuthenticateAsync("AssumeRole");
            var authenticateResultPrincipal = authenticateResult.Principal;
            return authenticateResult.Succeeded && authenticateResultPrincipal?.Identity != null && authenticateResultPrincipal.Identity.IsAuthenticated;
        }

        private static async Task<bool> IsXSAuthenticated(HttpContext context)
        {
            var authenticateResult = await context.AuthenticateAsync("XSAuth");
            var authenticateResultPrincipal = authenticateResult.Principal;
            return authenticateResult.Succeeded && authenticateResultPrincipal?.Identity != null && authenticateResultPrincipal.Identity.IsAuthenticated;
        }

        public static async Task<bool> StaticFileRedirection(StaticFileResponseContext context)
        {
            // XSAuth is tried only when AssumeRole fails, so one success is enough.
            var isAuthenticated = await IsAssumeRoleAuthenticated(context.Context);
            if (!isAuthenticated) isAuthenticated = await IsXSAuthenticated(context.Context);
            // Only unauthenticated index.html responses outside every exempt route are redirected;
            // other static files are served without any check here.
            if (!isAuthenticated &&
                !IsLogin(context.Context.Request) &&
                !IsLogout(context.Context.Request) &&
                IsIndexHtml(context) &&
                !IsAllowedStaticFile(context.Context.Request) &&
                !IsSignOutAction(context.Context.Request) &&
                !IsTunnelRoute(context.Context.Request) &&
                !IsAuthorizeUrl(context.Context.Request)
            )
            {
                // delete content of previous response
                context.Context.Response.ContentLength = 0;
                // Swapping in Stream.Null discards anything the static-file middleware goes on to
                // write; the 401 set next is then overwritten by Redirect, which sets a 302.
                context.Context.Response.Body = Stream.Null;
                context.Context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                // The return URL keeps only PathBase and the query and drops Path, so PathBase
                // "/sotixsight/app" with Path "/index.html" comes back to "/sotixsight/app".
                var uriBuilder = new UriBuilder(context.Context.Request.Scheme, context.Context.Request.Host.Host, context.Context.Request.Host.Port.GetValueOrDefault(443))
                {
                    Path = $"{context.Context.Request.PathBase}",
                    Query = context.Context.Request.QueryString.Value?.TrimStart('?')
                };
                context.Context.Response.Redirect(GetXbrLoginRedirect(context.Context, ConfigurationManager.Default.GetSection<OAuthConfigSection>("oAuthConfig").ValraNixClient, uriBuilder.ToString()));
                // True signals that the response was replaced with a redirect; false leaves the
                // file response untouched.
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Redirect authentication challenge requests according to a set of rules:
        ///  1. XHR-requests will receive a "401 UNAUTHORIZED" response.
        ///  2. requests accepting "application/json" will receive a "401 UNAUTHORIZED" response.
        ///  3. if redirection is disallowed, return a "401 UNAUTHORIZED" response.
        ///  4. all other requests will cause the client to redirect to the login dialog.
        /// </summary>
        /// <typeparam name="TOptions">the AuthenticationSchemeOptions-derivate representing the configuration of the middleware</typeparam>
        /// <param name="context">the Redirect context to process</param>
        /// <param name="isRedirectAllowed">true if redirect is allowed. default true.</param>
        public static void AjaxRequestRedirection<TOptions>(RedirectContext<TOptions> context, bool isRedirectAllowed = true)
            where TOptions : AuthenticationSchemeOptions
        {
            // Either header alone is enough, and so is a disallowed redirect; all three end with a
            // bare 401 and no Location header.
            bool isXHR = context.Request.Headers["X-Requested-With"] == "XMLHttpRequest";
            var acceptHeader = context.Request.Headers["Accept"];
            // This is a substring test, so values such as "text/html, application/json" or
            // "application/json-patch+json" also count as JSON.
            var isJsonRequest = acceptHeader.ToString().Contains("application/json");

            if (isXHR || isJsonRequest || !isRedirectAllowed)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            // Unlike the static-file case, this return URL keeps both PathBase and Path, so the
            // user comes back to the exact page that was challenged.
            var uri = new UriBuilder(context.Request.Scheme, context.Request.Host.Host, context.Request.Host.Port.GetValueOrDefault(443))
            {
                Path = $"{context.Request.PathBase.Value}{context.Request.Path.Value}",
                Query = context.Request.QueryString.Value?.TrimStart('?')
            };
            string redirectUri = GetXbrLoginRedirect(context.HttpContext, ConfigurationManager.Default.GetSection<OAuthConfigSection>("oAuthConfig").ValraNixClient, returnUrl: uri.ToString());

            context.Response.Redirect(redirectUri);
        }
    }
}
