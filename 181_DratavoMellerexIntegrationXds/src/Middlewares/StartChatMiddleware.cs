/*
 * Catches requests whose query string carries a startType value and redirects them to a chat
 * route; every other request passes to the next middleware. Each candidate page has an access
 * check. The checks run in the dictionary's enumeration order, and the first one that returns true
 * chooses the redirect target. If no check passes, anonymous users are sent to login and
 * authenticated users to the unauthorized page.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.HelpDesk.Service.Account.RestApi.Services;
using Dratavo.DorriRo.ExternalIncident;
using System.Text.RegularExpressions;

namespace Dratavo.Mellerex.Integration.Xds.Middlewares
{
    public partial class StartChatMiddleware
    {
        private readonly RequestDelegate _next;

        /// <summary>
        /// Matches when "startType=" has at least one character before it (such as the leading '?')
        /// and at least one after it. For example, "?startType=x" matches, but "?startType=" does
        /// not.
        /// </summary>
        [GeneratedRegex("^?.+startType=.+$")]
        private static partial Regex StartChatQueryRegex();

        public StartChatMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context, ILoginService loginService)
        {
            ArgumentNullException.ThrowIfNull(context, nameof(context));
            if (StartChatQueryRegex().IsMatch(context.Request.QueryString.Value!))
            {
                var accessControlService = context.RequestServices.GetRequiredService<IAccessControlService>();
                // Maps a page base path to a lazy access check for the current user, so a later
                // check runs only when every earlier one returned false.
                Dictionary<string, Func<Task<bool>>> pageAccessMappings = new()
                {
                    ["/sotixsight/i"] = async () =>
                    {
                        string[] requiredToSeeIPage = new string[] { "AccessOI", "AccessWL", "AccessPSUtil" };
                        return await accessControlService.IsUserAllowed(context.User.Identity, requiredToSeeIPage);
                    },
                    ["/sotixsight/i/liveView"] = async () =>
                    {
                        string[] requiredToSeeLVPage = new[] { "AccessLV" };
                        return await accessControlService.IsUserAllowed(context.User.Identity, requiredToSeeLVPage);
                    },
                    ["/sotixsight/dashboard"] = async () =>
                    {
                        string[] requiredToSeeIMPage = new[] { "AccessIM" };
                        var hasAccess = await accessControlService.IsUserAllowed(context.User.Identity, requiredToSeeIMPage);
                        // The dashboard is offered only when the user has IM access and the
                        // external incident configuration is not enabled.
                        if (!hasAccess)
                            return false;
                        var extConfigurationService = context.RequestServices.GetRequiredService<IExternalIncidentConfigurationService>();
                        return !extConfigurationService.ConfigIsEnabled();
                    },
                    ["/sotixsight/supportrequests"] = async () =>
                    {
                        string[] requiredToSeeSupportRequestPage = new[] { "AccessSupportRequest" };
                        return await accessControlService.IsUserAllowed(context.User.Identity, requiredToSeeSupportRequestPage);
                    }
                };

                foreach (var mapping in pageAccessMappings)
                {
                    if (await mapping.Value())
                    {
                        // For example, a request to "/abc?startType=x" from a user allowed the
                        // first page redirects to "/sotixsight/i/chat/abc?startType=x".
                        // QueryString already includes its leading '?'.
                        var url = $"{mapping.Key}/chat{context.Request.Path.Value}{context.Request.QueryString}";
                        context.Response.Redirect(url);
                        return;
                    }
                }

                // No page check passed. The login redirect gets a return address on the generic
                // "/sotixsight/chat" path, which keeps the original path and query.
                if (!context.User.Identity!.IsAuthenticated)
                {
                    UriBuilder url = new(context.Request.Scheme, context.Request.Host.Value);
                    url.Path = $"{"/sotixsight"}{"/chat"}{context.Request.Path.Value}";
                    url.Query = context.Request.QueryString.Value;
                    var loginRedirectUrl = loginService.GetXbrLoginRedirect(context, url.ToString());
                    context.Response.Redirect(loginRedirectUrl);
                }
                else
                {
                    context.Response.Redirect("/sotixsight/unauthorized");
                }
            }
            else
            {
                await _next(context);
            }
        }
    }
}
