using Microsoft.AspNetCore.Http;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    /// <summary>
    /// Base of a middleware class: holds the next component of the pipeline.
    /// </summary>
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(RequestDelegate next)
        {
            Next = next;
        }

        protected RequestDelegate Next { get; }
    }
}
