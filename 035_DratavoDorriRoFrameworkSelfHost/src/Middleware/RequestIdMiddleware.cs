using System;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    /// <summary>
    /// Gives each request an id: the caller's X-Request-Id or a new one. It is returned in the response
    /// and logged with every line written while the request runs.
    /// </summary>
    public class RequestIdMiddleware : OwinMiddleware
    {
        public const string RequestIdHeaderName = "X-Request-Id";

        public RequestIdMiddleware(RequestDelegate next)
            : base(next)
        { }

        public async Task InvokeAsync(HttpContext context)
        {
            string requestId = context.Request.Headers[RequestIdHeaderName];
            if (string.IsNullOrWhiteSpace(requestId))
            {
                requestId = Guid.NewGuid().ToString();
            }

            context.TraceIdentifier = requestId;
            context.Response.Headers[RequestIdHeaderName] = requestId;

            using (LogicalThreadContext.Stacks["RequestId"].Push(requestId))
            {
                await Next(context);
            }
        }
    }
}
