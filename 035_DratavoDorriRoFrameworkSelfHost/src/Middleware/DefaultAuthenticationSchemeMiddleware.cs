using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Dratavo.DorriRo.Framework.SelfHost.Middleware
{
    /// <summary>
    /// Gives a request that no scheme has authenticated yet the user of the default scheme, when it has one.
    /// </summary>
    public class DefaultAuthenticationSchemeMiddleware : OwinMiddleware
    {
        public DefaultAuthenticationSchemeMiddleware(RequestDelegate next)
            : base(next)
        { }

        public async Task InvokeAsync(HttpContext context)
        {
            if (context.User?.Identity?.IsAuthenticated != true)
            {
                var result = await context.AuthenticateAsync();
                if (result.Succeeded)
                {
                    context.User = result.Principal;
                }
            }

            await Next(context);
        }
    }
}
