using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Controllers
{
    /// <summary>
    ///     Workaround for known issue with Microsoft.AspNetCore.Mvc.WebApiCompatShim package that does not provide 
    ///     IActionResult implementation for HttpResponseMessage https://github.com/aspnet/Mvc/issues/6009
    /// </summary>
    public class HttpResponseMessageResult : IActionResult
    {
        private readonly HttpResponseMessage m_responseMessage;

        /// <summary>
        ///     Creates a new instance of the <see cref="HttpResponseMessageResult"/> used by API controllers to return
        ///     <see cref="HttpResponseMessage"/> via inbuilt Asp.Net Core execution pipeline.
        /// </summary>
        /// <param name="responseMessage">The HTTP response message.</param>
        public HttpResponseMessageResult(HttpResponseMessage responseMessage)
        {
            m_responseMessage = responseMessage;
        }

        /// <inheritdoc />
        public async Task ExecuteResultAsync(ActionContext context)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException(nameof(context));
            }

            context.HttpContext.Response.StatusCode = (int)m_responseMessage.StatusCode;
            foreach (var responseHeader in m_responseMessage.Headers)
            {
                context.HttpContext.Response.Headers.Add(responseHeader.Key, new Microsoft.Extensions.Primitives.StringValues(System.Linq.Enumerable.ToArray(responseHeader.Value)));
            }

            if (m_responseMessage.Content != null)
            {
                foreach (var contentHeader in m_responseMessage.Content.Headers)
                {
                    context.HttpContext.Response.Headers[contentHeader.Key] = new Microsoft.Extensions.Primitives.StringValues(System.Linq.Enumerable.ToArray(contentHeader.Value));
                }

                using (var stream = await m_responseMessage.Content.ReadAsStreamAsync())
                {
                    await stream.CopyToAsync(context.HttpContext.Response.Body);
                    await context.HttpContext.Response.Body.FlushAsync();
                }
            }
        }
    }
}
