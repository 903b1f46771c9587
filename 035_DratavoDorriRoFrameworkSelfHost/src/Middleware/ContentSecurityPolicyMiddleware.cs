/*
 * Adds a Content-Security-Policy header and a reporting header to the response, then passes the
 * request on. Headers are added only when a security headers provider is supplied, the
 * "ContentSecurityPolicy" feature toggle is on, and no policy header is already present.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.SelfHost.Utils;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    public class ContentSecurityPolicyMiddleware
    {
        private readonly RequestDelegate _next;

        public ContentSecurityPolicyMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context, ISecurityHeadersProvider contentSecurityProvider)
        {
            var response = context?.Response;
            // The ContainsKey check leaves a policy set earlier in the pipeline untouched.
            if (contentSecurityProvider != null
                && FeatureToggles.IsEnabled("ContentSecurityPolicy")
                && response != null
                && !response.Headers.ContainsKey(HeaderNames.ContentSecurityPolicy))
            {
                response.Headers.AddUnique(HeaderNames.ContentSecurityPolicy, await contentSecurityProvider.GetContentSecurityPolicy());
                response.Headers.AddUnique(contentSecurityProvider.ReportToHeaderName, contentSecurityProvider.ReportToHeaderValue);
            }

            // The next middleware runs whether or not the headers were added.
            await _next(context);
        }
    }
}
