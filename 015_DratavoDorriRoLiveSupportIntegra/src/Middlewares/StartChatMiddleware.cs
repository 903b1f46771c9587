/*
 * Catches requests whose query string carries a `startType=` parameter and redirects them to a
 * chat page instead of letting them continue. The user's identity is checked against a table of
 * chat paths, each guarded by a permission check, and the first path that passes becomes the
 * target. If none passes, an anonymous user is sent to login with a return URL back to chat, and a
 * signed-in user is sent to the unauthorized page. Requests without the parameter go to the next
 * middleware untouched. `ILoginService` is taken per request as an `InvokeAsync` parameter rather
 * than through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.Service.Account.RestApi.Services;
using Dratavo.DorriRo.Service.Contracts.Account;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Middlewares
{
    public partial class StartChatMiddleware
    {
        private readonly RequestDelegate _next;
        
        /// <summary>
        /// Needs at least one character before `startType=` and at least one after it, so
        /// `?startType=x` matches but `?startType=` with an empty value does not.
        /// </summary>
        [GeneratedRegex("^?.+startType=.+$")]
        private static partial Regex QueryStringCheckerRegex();

        public StartChatMiddleware( RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(
            HttpContext context,
            ILoginService loginService)
        {
            ArgumentNullException.ThrowIfNull(context, nameof(context));

            if (QueryStringCheckerRegex().IsMatch(context.Request.QueryString.Value))
            {
                var accessControlService = context.RequestServices.GetRequiredService<Framework.Security.UserAccessControl.IAccessControlService>();
                
                // AES.13.3.3: When a user clicks on chat icon, it should redirect to the relevant page w/ startType path
                var urlMapping = new Dictionary<string, Func<Task<bool>>>
                {
                    { "/sotixsight/i", async () => (await accessControlService.IsUserAllowed(context.User.Identity, ["AccessOI", "AccessWL", "AccessPSUtil"])) },
                    //AES.13.3.2 and AES.13.3.4
                    { "/sotixsight/i/liveView", async () => (await accessControlService.IsUserAllowed(context.User.Identity, ["AccessLV"]))},
                    { "/sotixsight/dashboard", async () => (await accessControlService.IsUserAllowed(context.User.Identity, ["AccessIM"]) && !context.RequestServices.GetRequiredService<IExternalIncidentConfigurationService>().ConfigIsEnabled()) },
                    { "/sotixsight/supportrequests", async () => ( await accessControlService.IsUserAllowed(context.User.Identity, ["AccessSupportRequest"])) },
                };

                // The checks run one at a time and stop at the first success, so later permission
                // lookups and the external incident check only run when the earlier ones fail.
                foreach (var mapping in urlMapping)
                {
                    if (await mapping.Value())
                    {
                        // With request `/abc?startType=x` and only AccessLV, this gives
                        // `/sotixsight/i/liveView/chat/abc?startType=x`; `QueryString` keeps its
                        // leading `?`.
                        context.Response.Redirect(
                            $"{mapping.Key}/chat{context.Request.Path.Value}{context.Request.QueryString}");
                        return;
                    }
                }

                if (!context.User.Identity.IsAuthenticated)
                {
                    // Builds an absolute return URL under `/sotixsight/chat`. The `?` is trimmed
                    // because `UriBuilder` adds its own.
                    var redirectUri = new UriBuilder(context.Request.Scheme, context.Request.Host.Value)
                    {
                        Path = $"{"/sotixsight"}/chat{context.Request.Path.Value}",
                        Query = context.Request.QueryString.Value?.TrimStart('?')
                    };

                    var uri = loginService.GetXbrLoginRedirect(context, redirectUri.ToString());

                    context.Response.Redirect(uri);
                    return;
                }

                // The user is authenticated but has none of the mapped permissions.
                context.Response.Redirect("/sotixsight/unauthorized");

                return;
            }

            await _next(context);
        }
    }
}
