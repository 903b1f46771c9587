namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// An HTTP response result to forward the response from the API to the client.
    /// </summary>
    public class HttpResponseMessageResult : IActionResult
    {
        private readonly HttpResponseMessage responseMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpResponseMessageResult"/> class.
        /// </summary>
        /// <param name="responseMessage">The response message.</param>
        public HttpResponseMessageResult(HttpResponseMessage responseMessage)
        {
            this.responseMessage = responseMessage;
        }

        /// <summary>
        /// Executes the result action.
        /// </summary>
        /// <param name="context">The <see cref="ActionContext"/>.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public async Task ExecuteResultAsync(ActionContext context)
        {
            // Status Code
            context.HttpContext.Response.StatusCode = (int)this.responseMessage.StatusCode;

            // Headers
            foreach (var header in this.responseMessage.Headers)
            {
                // The server applies its own framing to the body it writes.
                if (string.Equals(header.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Headers.Add throws if the key is already present, so a header repeated between
                // message and content headers fails the response.
                context.HttpContext.Response.Headers.Add(header.Key, header.Value.ToArray());
            }

            // Content
            if (this.responseMessage.Content != null)
            {
                // Headers
                foreach (var responseHeader in this.responseMessage.Content.Headers)
                {
                    // Content headers such as Content-Type and Content-Length live apart from the
                    // message headers and must be copied separately.
                    context.HttpContext.Response.Headers.Add(responseHeader.Key, responseHeader.Value.ToArray());
                }

                // Stream
                using (var requestContentStream = await this.responseMessage.Content.ReadAsStreamAsync())
                {
                    // The status code and headers must be set before the body is written, because
                    // the first write starts the response.
                    await requestContentStream.CopyToAsync(context.HttpContext.Response.Body);
                    await context.HttpContext.Response.Body.FlushAsync();
                }
            }
        }
    }
}
