using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.RestApi.Providers;

namespace Dratavo.DorriRo.Site.Portals.Extensions
{
    public static class HealthChecksFilterExtensions
    {
        /// <summary>
        /// Answers the health check every service answers ("GET healthcheck?types=a,b", see
        /// HealthCheckController) before the request reaches the file servers, which would answer
        /// it with 404. Other requests pass on.
        /// </summary>
        public static IApplicationBuilder UseHealthChecksFilter(this IApplicationBuilder app)
        {
            app.MapWhen(
                context => HttpMethods.IsGet(context.Request.Method) && context.Request.Path.Equals("/healthcheck", StringComparison.OrdinalIgnoreCase),
                healthCheck => healthCheck.Run(async context =>
                {
                    var types = context.Request.Query["types"].SelectMany(value => value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
                    var result = await context.RequestServices.GetRequiredService<IHealthCheckProvider>().HealthCheck(types.ToList(), new Uri(context.Request.GetDisplayUrl()));
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(JsonConvert.SerializeObject(result));
                }));
            return app;
        }
    }
}
