using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.WebApiCompatShim;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Filters
{
    /// <summary>
    /// Carries the "hd-ticket-context" request header into the request's "ticket-context" property, where the ticket controllers read it.
    /// </summary>
    public class TicketContextFilter : IActionFilter
    {
        public const string HeaderName = "hd-ticket-context";

        public void OnActionExecuting(ActionExecutingContext context)
        {
            if (context.HttpContext.Request.Headers.TryGetValue(HeaderName, out var value) && !string.IsNullOrEmpty(value))
            {
                context.HttpContext.GetHttpRequestMessage().Properties["ticket-context"] = value.ToString();
            }
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
