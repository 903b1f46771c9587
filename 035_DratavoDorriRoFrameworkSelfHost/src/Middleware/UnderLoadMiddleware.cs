using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    /// <summary>
    /// Simulates a service under load: holds each request for a random time within the configured range.
    /// </summary>
    public class UnderLoadMiddleware : OwinMiddleware
    {
        public UnderLoadMiddleware(RequestDelegate next, UnderLoadConfigElement underLoad)
            : base(next)
        {
            UnderLoad = underLoad ?? throw new ArgumentNullException(nameof(underLoad));
        }

        private UnderLoadConfigElement UnderLoad { get; }

        public async Task InvokeAsync(HttpContext context)
        {
            var min = Math.Min(UnderLoad.MinDelayInSeconds, UnderLoad.MaxDelayInSeconds);
            var max = Math.Max(UnderLoad.MinDelayInSeconds, UnderLoad.MaxDelayInSeconds);
            await Task.Delay(TimeSpan.FromSeconds(Random.Shared.Next(min, max + 1)), context.RequestAborted);
            await Next(context);
        }
    }
}
