using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Framework.RestApi.Security;
using System.Linq;
using System;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    public static class CorsMiddlewareExtensions
    {
        public static IApplicationBuilder UseCorsMiddleware(this IApplicationBuilder app)
        {
            // The provider is resolved on every request, so the CORS handling follows whatever the
            // container currently returns.
            return app.Use(async (context, next) =>
            {
                // Retrieve ISecurityHeadersProvider from DI container
                var securityHeadersProvider =
                    app?.ApplicationServices.GetService(typeof(ISecurityHeadersProvider)) as ISecurityHeadersProvider;

                // Apply CORS headers only if provider is available
                if (securityHeadersProvider is not null)
                {
                    // Get request origin
                    var requestOrigin = context.Request.Headers["Origin"].ToString();
                    if (!string.IsNullOrEmpty(requestOrigin))
                    {
                        // Apply CORS headers only if the requested origin is allowed
                        var allowedOrigins = await securityHeadersProvider.GetCorsOrigins();
                        // An origin matches either exactly, or through a pattern such as
                        // "*.example.com". A bare "*" is excluded here and handled as any-origin.
                        var originListed = allowedOrigins.Contains(requestOrigin)
                            || allowedOrigins.Any(o => o != "*" && WildcardMatch(o, requestOrigin));
                        var anyOriginAllowed = allowedOrigins.Contains("*");
                        if (originListed || anyOriginAllowed)
                        {
                            // A listed origin is echoed back so credentials can be allowed.
                            // Origins matched only through "*" get the literal "*".
                            context.Response.Headers["Access-Control-Allow-Origin"] = originListed ? requestOrigin : "*";
                            context.Response.Headers["Access-Control-Allow-Headers"] = string.Join(", ", securityHeadersProvider.AllowedCorsHeaders);
                            context.Response.Headers["Access-Control-Allow-Methods"] = string.Join(", ", securityHeadersProvider.AllowedCorsMethods);
                            // Include credentials only if configured and the origin is listed explicitly
                            if (originListed && securityHeadersProvider.AllowCorsCredentials)
                            {
                                context.Response.Headers["Access-Control-Allow-Credentials"] = "true";
                            }
                        }
                    }

                    // Return early for pre-flight request
                    if (context.Request.Method == "OPTIONS")
                    {
                        // Every OPTIONS request ends here with 200, even when the origin was
                        // refused, and later middleware never runs. When no provider is
                        // registered, OPTIONS requests continue down the pipeline.
                        context.Response.StatusCode = 200;
                        return;
                    }
                }

                await next();
            });
        }

        private static bool WildcardMatch(string pattern, string origin)
        {
            // A bare "*" pattern matches any origin.
            if (pattern == "*")
                return true;

            // If pattern has wildcard subdomain
            int starIndex = pattern.IndexOf("*.", StringComparison.Ordinal);
            if (starIndex >= 0)
            {
                // Get suffix, e.g, ".example.com" from "*.example.com"
                string suffix = pattern.Substring(starIndex + 1);
                // Scheme or other text before the wildcard, e.g. "https://"
                string prefix = pattern.Substring(0, starIndex);
                // Request origin must start with prefix and end with suffix
                return origin.Length > prefix.Length + suffix.Length
                    && origin.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                    && origin.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
            }

            // Otherwise exact match
            return string.Equals(pattern, origin, StringComparison.OrdinalIgnoreCase);
        }
    }
}
