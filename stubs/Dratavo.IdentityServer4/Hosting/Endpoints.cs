// Stand-in for Dratavo.IdentityServer4's endpoint routing (the maker's IdentityServer4 fork, which no registry serves):
// an endpoint is a name, a path and a handler type; the router picks the handler of a request.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Dratavo.IdentityServer4.Hosting
{
    public class Endpoint
    {
        public Endpoint(string name, string path, Type handlerType)
        {
            Name = name;
            Path = path;
            Handler = handlerType;
        }

        public string Name { get; set; }
        public PathString Path { get; set; }
        public Type Handler { get; set; }
    }

    public interface IEndpointResult
    {
        Task ExecuteAsync(HttpContext context);
    }

    public interface IEndpointHandler
    {
        Task<IEndpointResult> ProcessAsync(HttpContext context);
    }

    public interface IEndpointRouter
    {
        IEndpointHandler Find(HttpContext context);
    }

    /// <summary>
    /// Hands each request whose path the router knows to that endpoint's handler.
    /// </summary>
    public class IdentityServerMiddleware
    {
        private readonly RequestDelegate _next;

        public IdentityServerMiddleware(RequestDelegate next) => _next = next;

        public async Task Invoke(HttpContext context, IEndpointRouter router)
        {
            var handler = router.Find(context);
            if (handler == null)
            {
                await _next(context);
                return;
            }

            var result = await handler.ProcessAsync(context);
            if (result != null)
            {
                await result.ExecuteAsync(context);
            }
        }
    }
}
