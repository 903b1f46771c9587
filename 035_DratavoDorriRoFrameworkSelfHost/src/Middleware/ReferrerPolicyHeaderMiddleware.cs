using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Framework.SelfHost.Utils;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    /// <summary>
    /// Sends only the origin as referrer to other sites, and none from https to http.
    /// </summary>
    public class ReferrerPolicyHeaderMiddleware : OwinMiddleware
    {
        public const string ReferrerPolicyHeaderName = "Referrer-Policy";

        public ReferrerPolicyHeaderMiddleware(RequestDelegate next)
            : base(next)
        { }

        public async Task InvokeAsync(HttpContext context)
        {
            context.Response.Headers.AddUnique(ReferrerPolicyHeaderName, "strict-origin-when-cross-origin");
            await Next(context);
        }
    }
}
