namespace Dratavo.DorriRo.Framework.RestApi.Controllers
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Microsoft.AspNetCore.Mvc.WebApiCompatShim;
    using Dratavo.DorriRo.Framework.Client.Connection;
    using Dratavo.DorriRo.Framework.Client.Models;

    /// <summary>
    /// Base of the REST controllers: the Web API controller members (Request as an
    /// <see cref="HttpRequestMessage"/>, Context, Content(HttpStatusCode, T), ResponseMessage, ...),
    /// with an <see cref="HttpResponseException"/> or an <see cref="HttpResponseMessage"/> result
    /// written as the response it carries.
    /// </summary>
    public abstract class BasicController : ApiController, IActionFilter
    {
        /// <summary>
        /// Gets no connection: a controller that implements its service's client interface is the
        /// service itself, which it does not call through a connection.
        /// </summary>
        public IConnection Connection => null;

        /// <summary>
        /// Not supported: the service's health is checked through its HealthCheckController.
        /// </summary>
        /// <param name="healthCheckTypes">The health check types.</param>
        /// <returns>Never returns.</returns>
        [NonAction]
        public Task<HealthCheckResult> HealthCheck(params string[] healthCheckTypes) => throw new NotSupportedException();

        /// <summary>
        /// Not supported: the service's health is checked through its HealthCheckController.
        /// </summary>
        /// <param name="healthCheckRequest">The health check request.</param>
        /// <returns>Never returns.</returns>
        [NonAction]
        public Task<HealthCheckResult> HealthCheck(HealthCheckRequestModel healthCheckRequest) => throw new NotSupportedException();

        /// <summary>
        /// Creates a result that answers 403 Forbidden through the authentication schemes.
        /// </summary>
        /// <returns>The forbid result.</returns>
        [NonAction]
        public virtual ForbidResult Forbid()
        {
            return new ForbidResult();
        }

        /// <inheritdoc/>
        [NonAction]
        public virtual void OnActionExecuting(ActionExecutingContext context)
        {
        }

        /// <inheritdoc/>
        [NonAction]
        public virtual void OnActionExecuted(ActionExecutedContext context)
        {
            if (context.Exception is HttpResponseException exception && !context.ExceptionHandled)
            {
                context.Result = new ObjectResult(exception.Response);
                context.ExceptionHandled = true;
            }

            if (context.Result is ObjectResult { Value: HttpResponseMessage } result)
            {
                result.Formatters.Add(new HttpResponseMessageOutputFormatter());
            }
        }
    }
}
