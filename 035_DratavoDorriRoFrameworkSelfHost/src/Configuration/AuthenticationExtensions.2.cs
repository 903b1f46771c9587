/*
 * Sets up sign-in for the host so that each request is authenticated by one of three schemes: a
 * JWT bearer scheme, an assume-role cookie or the main session cookie. A policy scheme is made the
 * default for both authenticating and challenging, and its selector chooses the real scheme per
 * request. Both cookie schemes encrypt their tickets through the supplied encryption manager and
 * expire after the given number of seconds. An unauthenticated request gets a login redirect or a
 * plain answer, and a forbidden one gets a bare 403 status.
 */
#region

using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;

using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.RestApi.Extensions;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Formats;

#endregion
namespace Dratavo.DorriRo.Framework.SelfHost.Configuration {
    /// <summary>
    /// Extension methods for the <see cref="IServiceCollection" /> type.
    /// </summary>
    public static class AuthenticationExtensions {
        /// <summary>
        /// Returns the builder so callers can chain further scheme setup; tokenExpireSeconds sets
        /// both cookie lifetimes, e.g. 3600 gives one hour.
        /// </summary>
        public static AuthenticationBuilder AddDorriRoAuthenticationSchemes(this IServiceCollection services, IEncryptionManager encryptionManager, int tokenExpireSeconds) {
           return services.AddAuthentication(options =>
                         {
                            // These names must match the policy scheme registered with
                            // AddPolicyScheme below, or no scheme is resolved.
                            options.DefaultScheme = "JWT_OR_COOKIE";
                            options.DefaultChallengeScheme = "JWT_OR_COOKIE";

                         })
                      .AddCookie("XSAuth", options =>
                      {
                         options.Cookie.Name = "XSAuth";
                         options.Cookie.Path = "/";
                         options.Cookie.HttpOnly = true;
                         options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
                         options.Cookie.SameSite = SameSiteMode.Lax;
                         options.Cookie.IsEssential = true;
                         // The ticket is serialized through encryptionManager, so the cookie only
                         // reads back where the same encryption setup is used.
                         options.TicketDataFormat = new EncryptedCookieSecureDataFormat(encryptionManager);
                         // MaxAge makes the browser keep the cookie for the same span that
                         // ExpireTimeSpan gives the ticket, so neither outlives the other.
                         options.Cookie.MaxAge = TimeSpan.FromSeconds(tokenExpireSeconds);
                         options.ExpireTimeSpan = TimeSpan.FromSeconds(tokenExpireSeconds);
                         options.Events.OnRedirectToLogin = async context => {
                            // True only when the matched endpoint is an MVC controller action.
                            bool isControllerAction = context.HttpContext.GetEndpoint()?.Metadata.GetMetadata<ControllerActionDescriptor>() != null;
                            bool isGetRequest = HttpMethods.IsGet(context.HttpContext.Request.Method);
                            // Non-controller endpoints always redirect; a controller action
                            // redirects only if it carries AllowLoginRedirectAttribute and the
                            // request is GET, so a POST to such an action gives false.
                            bool shouldRedirect = !isControllerAction || ((context.HttpContext.GetEndpoint()?.Metadata.GetMetadata<AllowLoginRedirectAttribute>() != null) & isGetRequest);

                            // The handler receives the decision and builds the response from it.
                            UnauthRedirectionHandler.AjaxRequestRedirection(context, shouldRedirect);
                            // Completing the response here stops the pipeline from writing
                            // anything more.
                            await context.Response.CompleteAsync();
                         };

                         options.Events.OnRedirectToAccessDenied = context =>
                         {
                            // Sends a bare 403 status instead of redirecting to an access-denied
                            // page.
                            context.Response.StatusCode = StatusCodes.Status403Forbidden;
                            return Task.CompletedTask;
                         };
                      })
                      .AddCookie("AssumeRole", options =>
                      {
                         options.Cookie.Name = "XsAssumeRole";
                         options.Cookie.Path = "/";
                         options.Cookie.HttpOnly = true;
                         options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
                         options.Cookie.SameSite = SameSiteMode.Lax;
                         options.Cookie.IsEssential = true;
                         options.TicketDataFormat = new EncryptedCookieSecureDataFormat(encryptionManager);
                         options.Cookie.MaxAge = TimeSpan.FromSeconds(tokenExpireSeconds);
                         options.ExpireTimeSpan = TimeSpan.FromSeconds(tokenExpireSeconds);
                         options.Events.OnRedirectToLogin = context =>
                         {
                            // Unlike the main cookie, this scheme always passes true, whatever the
                            // endpoint or method.
                            UnauthRedirectionHandler.AjaxRequestRedirection(context, true);
                            return Task.CompletedTask;
                         };
                         options.Events.OnRedirectToAccessDenied = context =>
                         {
                            context.Response.StatusCode = StatusCodes.Status403Forbidden;
                            return Task.CompletedTask;
                         };
                      }).AddJwtBearer("IdentityServerJwtBearer")
                      .AddPolicyScheme("JWT_OR_COOKIE", "JWT_OR_COOKIE", options =>
                      {
                         options.ForwardDefaultSelector = context =>
                         {
                            string authorization = context.Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Authorization].ToString();

                            // The prefix test ignores case, so "bearer abc" also goes to the JWT
                            // scheme.
                            if (!string.IsNullOrEmpty(authorization) && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                            {
                               return "IdentityServerJwtBearer";
                            }

                            if (!string.IsNullOrEmpty(context.GetXDeviceIdHeaderOrQueryValue())
                                   && context.Request.Cookies.ContainsKey("XsAssumeRole"))
                            {
                               return "AssumeRole";
                            }

                            // Any request matching neither case, including one with no
                            // credentials, is handled by the main cookie scheme.
                            return "XSAuth";
                         };
                      });
        }
    }
}
