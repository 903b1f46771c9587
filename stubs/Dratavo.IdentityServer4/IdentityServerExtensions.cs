// Stand-in for Dratavo.IdentityServer4's registration (the maker's IdentityServer4 fork, which no registry serves):
// AddIdentityServer registers the options, the token endpoint, a router and the default claims and profile services;
// UseIdentityServer puts the endpoint middleware into the pipeline.
using System;
using System.Linq;
using Dratavo.IdentityServer4.Configuration;
using Dratavo.IdentityServer4.Hosting;
using Dratavo.IdentityServer4.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Dratavo.IdentityServer4
{
    public static class IdentityServerExtensions
    {
        public static IServiceCollection AddIdentityServer(this IServiceCollection services, Action<IdentityServerOptions> setup = null)
        {
            var options = new IdentityServerOptions();
            setup?.Invoke(options);
            services.AddSingleton(options);
            services.AddSingleton(new Endpoint("Token", "/connect/token", typeof(TokenEndpoint)));
            services.AddTransient<TokenEndpoint>();
            services.TryAddTransient<IProfileService, DefaultProfileService>();
            services.TryAddTransient<IClaimsService, DefaultClaimsService>();
            services.TryAddTransient<IEndpointRouter, PathEndpointRouter>();
            return services;
        }

        public static IApplicationBuilder UseIdentityServer(this IApplicationBuilder app) => app.UseMiddleware<IdentityServerMiddleware>();

        /// <summary>The default router: the endpoint whose path is the request's path.</summary>
        private class PathEndpointRouter : IEndpointRouter
        {
            private readonly System.Collections.Generic.IEnumerable<Endpoint> _endpoints;

            public PathEndpointRouter(System.Collections.Generic.IEnumerable<Endpoint> endpoints) => _endpoints = endpoints;

            public IEndpointHandler Find(Microsoft.AspNetCore.Http.HttpContext context)
            {
                var endpoint = _endpoints.FirstOrDefault(e => context.Request.Path.Equals(e.Path, StringComparison.OrdinalIgnoreCase));
                return endpoint == null ? null : context.RequestServices.GetService(endpoint.Handler) as IEndpointHandler;
            }
        }
    }
}
