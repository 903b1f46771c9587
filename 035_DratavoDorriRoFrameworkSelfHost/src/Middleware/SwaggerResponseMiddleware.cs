/*
 * Hides operations marked internal from the Swagger JSON documents. Requests under /swagger/docs/
 * that lack a non-empty includeInternalOperations query value get filtered. For these, the
 * downstream response is captured in a memory buffer, parsed, stripped of operations carrying the
 * "x-dratavo-internal" property and of paths left empty by that, and written to the real response
 * stream. Other requests pass straight through.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    public class SwaggerResponseMiddleware : OwinMiddleware
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SwaggerResponseMiddleware));
        private const string SwaggerUrlPrefix = "/swagger/docs/";
        private const string ParamIncludeInternalOperations = "includeInternalOperations";

        public SwaggerResponseMiddleware(RequestDelegate next)
            : base(next)
        { }

        public async Task InvokeAsync(HttpContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The body is swapped before calling next so every downstream write lands in the
            // buffer, while the original stream is kept for the rewritten JSON.
            if (ShouldFilterInternalPaths(context))
            {
                var outputResponseStream = context.Response.Body;
                var bufferedOutputResponse = new MemoryStream();
                context.Response.Body = bufferedOutputResponse;

                await Next(context);

                await FilterInternalEndpointsAndRewriteResponseBody(bufferedOutputResponse, outputResponseStream);
            }
            else
            {
                await Next(context);
            }
        }
        
        private static async Task FilterInternalEndpointsAndRewriteResponseBody(MemoryStream bufferedOutputResponse, Stream outputResponse)
        {
            // Rewinds the buffer the downstream component just wrote. The body must be a JSON
            // object with a "paths" object; otherwise parsing or the property access throws.
            bufferedOutputResponse.Seek(0, SeekOrigin.Begin);
            var swaggerJson = JObject.Parse(new StreamReader(bufferedOutputResponse).ReadToEnd());

            var paths = (JObject)swaggerJson["paths"];
            // Names are copied with ToList first so properties can be removed while looping.
            foreach (var path in paths.Properties().Select(p => p.Name).ToList())
            {
                var hasInternalOperations = false;
                var pathMethods = (JObject)paths[path];

                foreach (var method in pathMethods.Properties().Select(p => p.Name).ToList())
                {
                    // Only the property's presence counts, matched by exact case-sensitive name;
                    // its value is ignored.
                    if (((JObject)pathMethods[method]).Properties().Any(p => string.Equals(p.Name, "x-dratavo-internal",
                        StringComparison.Ordinal)))
                    {
                        pathMethods.Remove(method);
                        hasInternalOperations = true;
                    }
                }

                // A path is dropped only when removing internal operations emptied it; a path that
                // had no operations to begin with is kept. Example: an internal get and a public
                // post leave only post.
                if (hasInternalOperations && !pathMethods.Properties().Any())
                {
                    paths.Remove(path);
                }
            }

            // leaveOpen keeps the original response stream open for the server after the writer is
            // disposed. Writes and the final flush are asynchronous, as servers disallow synchronous
            // I/O by default; CloseOutput off leaves that flush to the stream writer's async dispose.
            await using (var streamWriter = new StreamWriter(outputResponse, Encoding.UTF8, 1024, leaveOpen: true))
            using (var jsonTextWriter = new JsonTextWriter(streamWriter) { CloseOutput = false })
            {
                await swaggerJson.WriteToAsync(jsonTextWriter);
            }

            _logger.TraceEnd();
        }

        private static bool ShouldFilterInternalPaths(HttpContext context)
        {
            // The path test is case-sensitive and a null path counts as no match. Example:
            // "?includeInternalOperations=true" returns the document unfiltered, while an empty or
            // absent value filters it.
            var isSwaggerJsonDocsUrl = context.Request.Path.Value?.Contains(SwaggerUrlPrefix, StringComparison.Ordinal) == true;
            StringValues includeInternalPathsQueryParameterValue = context.Request.Query[ParamIncludeInternalOperations];
            return isSwaggerJsonDocsUrl && (includeInternalPathsQueryParameterValue.Count == 0 || string.IsNullOrEmpty(includeInternalPathsQueryParameterValue[0]));
        }
    }
}
