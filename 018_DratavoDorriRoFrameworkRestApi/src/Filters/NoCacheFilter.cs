namespace Dratavo.DorriRo.Framework.RestApi.Filters
{
    using Microsoft.AspNetCore.Mvc.Filters;
    using Microsoft.Net.Http.Headers;

    /// <summary>
    /// Tells clients and proxies not to cache an API response, unless the action set its own
    /// Cache-Control (e.g. with [ResponseCache]).
    /// </summary>
    public class NoCacheFilter : IResultFilter
    {
        /// <inheritdoc/>
        public void OnResultExecuting(ResultExecutingContext context)
        {
            var headers = context.HttpContext.Response.Headers;
            if (!headers.ContainsKey(HeaderNames.CacheControl))
            {
                headers[HeaderNames.CacheControl] = "no-cache, no-store";
                headers[HeaderNames.Pragma] = "no-cache";
                headers[HeaderNames.Expires] = "-1";
            }
        }

        /// <inheritdoc/>
        public void OnResultExecuted(ResultExecutedContext context)
        {
        }
    }
}
