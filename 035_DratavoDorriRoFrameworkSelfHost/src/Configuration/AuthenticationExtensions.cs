/*
 * Registers the server's sign-in schemes: two encrypted cookie schemes and a bearer-token scheme,
 * behind a policy scheme that is the default for both authenticate and challenge. Every request
 * first reaches the policy scheme, whose selector forwards it to exactly one handler based on the
 * Authorization header, a device id and the assumed-role cookie. Both cookies use the same
 * encryption manager and the same lifetime. For an unauthenticated controller call, the login
 * handler allows a redirect only when the action carries AllowLoginRedirectAttribute and the
 * request is a GET.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;
using Dratavo.IdentityServer4;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.RestApi.Extensions;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Formats;
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.SelfHost.Configuration
{
    public static class AuthenticationExtensions
    {
        /// <summary>
        /// Returns the builder so callers can chain more schemes; tokenExpireSeconds sets both
        /// cookie and ticket lifetime, e.g. 3600 gives one hour for each.
        /// </summary>
        public static AuthenticationBuilder AddDorriRoAuthenticationSchemes ( this IServiceCollection services, IEncryptionManager encryptionManager, int tokenExpireSeconds )
        {
            return services.AddAuthentication ( options =>
            {
                // Both defaults name the policy scheme registered last, so these strings must
                // match its AddPolicyScheme name exactly.
                options.DefaultScheme = "JWT_OR_COOKIE";
                options.DefaultChallengeScheme = "JWT_OR_COOKIE";
            } )
            // Default Cookie Authentication Scheme
            .AddCookie ( "XSAuth", options =>
                {
                    options.Cookie.Name = "XSAuth";
                    options.Cookie.Path = "/";
                    options.Cookie.HttpOnly = true; //can be true or false
                    options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
                    options.Cookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
                    options.Cookie.IsEssential = true;
                    // Replaces the default ticket format, so any instance reading this cookie must
                    // build it with an equivalent encryption manager.
                    options.TicketDataFormat = new EncryptedCookieSecureDataFormat ( encryptionManager );
                    // MaxAge makes the browser drop the cookie and ExpireTimeSpan makes the server
                    // reject the ticket after the same span.
                    options.Cookie.MaxAge = TimeSpan.FromSeconds ( tokenExpireSeconds );
                    options.ExpireTimeSpan = TimeSpan.FromSeconds ( tokenExpireSeconds );
                    options.Events.OnRedirectToLogin = async context =>
                    {
                        // When routing matched nothing, endpoint is null, so isController is false
                        // and allowRedirect short-circuits to true without touching
                        // endpoint.Metadata.
                        var endpoint = context.HttpContext.GetEndpoint ();
                        var isController = endpoint?.Metadata.GetMetadata<ControllerActionDescriptor> () != null;
                        var isGetRequest = HttpMethods.IsGet ( context.HttpContext.Request.Method );
                        // Example: a POST to a controller action with AllowLoginRedirectAttribute
                        // gives false, while a GET to that action gives true.
                        var allowRedirect = !isController
                                            || ( endpoint.Metadata.GetMetadata<AllowLoginRedirectAttribute> () != null && isGetRequest );

                        UnauthRedirectionHandler.AjaxRequestRedirection ( context, allowRedirect );
                        // Ends the response after the handler has set it, so later pipeline stages
                        // cannot write to it.
                        await context.Response.CompleteAsync ();
                    };

                    options.Events.OnRedirectToAccessDenied = context =>
                    {
                        // Sends a bare 403 status instead of redirecting to an access-denied page.
                        context.Response.StatusCode = 403;
                        return Task.CompletedTask;
                    };
                }
            )
            // Cookie Scheme to Assume DorriRo Role
            .AddCookie ( "AssumeRole", options =>
                {
                    // The policy selector below checks for this exact name, so renaming one
                    // requires renaming the other.
                    options.Cookie.Name = "XsAssumeRole";
                    options.Cookie.Path = "/";
                    options.Cookie.HttpOnly = true; //can be true or false
                    options.Cookie.SecurePolicy = CookieSecurePolicy.Always;
                    options.Cookie.SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Lax;
                    options.Cookie.IsEssential = true;
                    options.TicketDataFormat = new EncryptedCookieSecureDataFormat ( encryptionManager );
                    options.Cookie.MaxAge = TimeSpan.FromSeconds ( tokenExpireSeconds );
                    options.ExpireTimeSpan = TimeSpan.FromSeconds ( tokenExpireSeconds );
                    options.Events.OnRedirectToLogin = context =>
                    {
                        // Unlike the XSAuth handler, this always allows the redirect and does not
                        // complete the response.
                        UnauthRedirectionHandler.AjaxRequestRedirection ( context, true );
                        return Task.CompletedTask;
                    };

                    options.Events.OnRedirectToAccessDenied = context =>
                    {
                        context.Response.StatusCode = 403;
                        return Task.CompletedTask;
                    };
                }
            )
            // Bearer Token Scheme
            .AddJwtBearer ( "IdentityServerJwtBearer" )
            // Policy Scheme to forward to JWT or Cookies
            .AddPolicyScheme ( "JWT_OR_COOKIE", "JWT_OR_COOKIE", options =>
            {
                options.ForwardDefaultSelector = context =>
                {
                    // A missing header yields an empty string, which the check below treats as no
                    // token.
                    string authorization = context.Request.Headers [ HeaderNames.Authorization ].ToString ();
                    // Case-insensitive prefix with a trailing space, so "bearer abc" matches but
                    // "Bearer" alone or "BearerX" does not.
                    if ( !string.IsNullOrEmpty ( authorization ) && authorization.StartsWith ( "Bearer ", StringComparison.OrdinalIgnoreCase ) )
                    {
                        return "IdentityServerJwtBearer";
                    }

                    // Runs after the bearer test, so a token wins over the cookie; both a device
                    // id value and the assumed-role cookie must be present.
                    if ( !string.IsNullOrEmpty ( context.GetXDeviceIdHeaderOrQueryValue () ) && context.Request.Cookies.ContainsKey ( "XsAssumeRole" ) )
                    {
                        return "AssumeRole";
                    }

                    // Fallback for every other request, including one with the assumed-role cookie
                    // but no device id.
                    return "XSAuth";
                };
            } );
        }
    }
}
