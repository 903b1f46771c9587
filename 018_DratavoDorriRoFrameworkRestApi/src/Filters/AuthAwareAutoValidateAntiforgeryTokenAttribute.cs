namespace Dratavo.DorriRo.Framework.RestApi.Filters
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Antiforgery;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Net.Http.Headers;

    /// <summary>
    /// Validates the antiforgery token of an unsafe request (not GET, HEAD, OPTIONS or TRACE) made
    /// by a signed-in browser, i.e. one authenticated without an Authorization header: a bearer
    /// token cannot be forged across sites, a cookie can. A missing or wrong token answers 400.
    /// Actions marked [IgnoreAntiforgeryToken] are not checked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AuthAwareAutoValidateAntiforgeryTokenAttribute : Attribute, IAsyncAuthorizationFilter, IOrderedFilter
    {
        /// <summary>
        /// Gets or sets the order of the filter; it runs after authentication and the authorization filters.
        /// </summary>
        public int Order { get; set; } = 1000;

        /// <inheritdoc/>
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var request = context.HttpContext.Request;
            if (HttpMethods.IsGet(request.Method) || HttpMethods.IsHead(request.Method) || HttpMethods.IsOptions(request.Method) || HttpMethods.IsTrace(request.Method)
                || context.HttpContext.User?.Identity?.IsAuthenticated != true
                || request.Headers.ContainsKey(HeaderNames.Authorization)
                || context.FindEffectivePolicy<IAntiforgeryPolicy>() is IgnoreAntiforgeryTokenAttribute)
            {
                return;
            }

            try
            {
                await context.HttpContext.RequestServices.GetRequiredService<IAntiforgery>().ValidateRequestAsync(context.HttpContext);
            }
            catch (AntiforgeryValidationException)
            {
                context.Result = new AntiforgeryValidationFailedResult();
            }
        }
    }
}
