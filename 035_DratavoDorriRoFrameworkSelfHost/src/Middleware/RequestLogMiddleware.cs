using System.Diagnostics;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    /// <summary>
    /// Logs each request with its status code and duration.
    /// </summary>
    public class RequestLogMiddleware : OwinMiddleware
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RequestLogMiddleware));

        public RequestLogMiddleware(RequestDelegate next)
            : base(next)
        { }

        public async Task InvokeAsync(HttpContext context)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                await Next(context);
            }
            finally
            {
                Log.DebugFormat("{0} {1} answered {2} in {3} ms", context.Request.Method, context.Request.GetDisplayUrl(), context.Response.StatusCode, stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
