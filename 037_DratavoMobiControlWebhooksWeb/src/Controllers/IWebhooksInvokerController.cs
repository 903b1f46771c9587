using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Webhooks.Web.Contracts;

namespace Dratavo.MobiControl.Webhooks.Web.Controllers
{
    /// <summary>
    /// APIs related to webhook invocation.
    /// </summary>
    [RoutePrefix("webhooks/invoke")]
    [Authorize]
    public interface IWebhooksInvokerController
    {
        /// <summary>
        /// Triggers a webhook.
        /// </summary>
        /// <param name="webhookRequest">The request to trigger a webhook.</param>
        /// <returns>The webhook call status code.</returns>
        [HttpPost, Route("")]
        WebhookCallStatusCode Invoke(WebhookRequest webhookRequest);
    }
}
