/*
 * Clears the request's cookies when the first Referer header value contains "/swagger", then
 * always calls the next component.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    public class SwaggerCookieMiddleware : OwinMiddleware
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SwaggerCookieMiddleware));
        public SwaggerCookieMiddleware(RequestDelegate next)
            : base(next)
        { }

        public async Task InvokeAsync(HttpContext context)
        {
            _logger.TraceBegin();

            if (context.Request.Headers.TryGetValue("Referer", out StringValues referers))
            {
                var referer = referers.FirstOrDefault();
                // A case-sensitive substring test, so "/swagger" anywhere in the referring URL
                // triggers it; a missing or null referer leaves the cookies alone.
                if (referer != null && referer.Contains("/swagger"))
                {
                    context.Request.Cookies = null;
                }
            }

            await Next(context);

            _logger.TraceEnd();
        }
    }
}
