namespace Dratavo.DorriRo.Framework.RestApi.Filters
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Options;

    /// <summary>
    /// Refuses a request whose arguments do not bind or validate, with the service's invalid model
    /// state response (<see cref="ApiBehaviorOptions.InvalidModelStateResponseFactory"/>), for every
    /// controller and not only those marked [ApiController].
    /// </summary>
    public class ContractValidationFilter : IActionFilter
    {
        /// <inheritdoc/>
        public void OnActionExecuting(ActionExecutingContext context)
        {
            if (!context.ModelState.IsValid)
            {
                var options = context.HttpContext.RequestServices.GetRequiredService<IOptions<ApiBehaviorOptions>>().Value;
                context.Result = options.InvalidModelStateResponseFactory(context);
            }
        }

        /// <inheritdoc/>
        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
