using System.Collections.Generic;
using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Webhooks.Web.Contracts;

namespace Dratavo.MobiControl.Webhooks.Web.Controllers
{
    /// <summary>
    /// APIs related to webhook registration.
    /// </summary>
    [RoutePrefix("webhooks")]
    [Authorize]
    public interface IWebhooksController
    {
        /// <summary>
        /// Registers a webhook with an api endpoint.
        /// </summary>
        /// <param name="webhook">The webhook to register.</param>
        /// <returns>The webhook reference identifier.</returns>
        [HttpPost, Route("")]
        WebhookSummary Create(Webhook webhook);

        /// <summary>
        /// Retrieves all webhooks.
        /// </summary>
        /// <returns>The webhook summaries.</returns>
        [HttpGet]
        IReadOnlyCollection<WebhookSummary> GetAll();

        /// <summary>
        /// Retrieves a webhook.
        /// </summary>
        /// <param name="referenceId">The webhook unique identifier.</param>
        /// <returns>The webhook summary.</returns>
        [HttpGet, Route("{referenceId}")]
        WebhookSummary Get(string referenceId);

        /// <summary>
        /// Deletes a webhook.
        /// </summary>
        /// <param name="referenceId">The webhook unique identifier.</param>
        [HttpDelete, Route("{referenceId}")]
        void Delete(string referenceId);

        /// <summary>
        /// Updates a webhook.
        /// </summary>
        /// <param name="referenceId">The webhook unique identifier.</param>
        /// <param name="updatedWebhook">The updated webhook.</param>
        /// <returns>The webhook reference identifier.</returns>
        [HttpPut, Route("{referenceId}")]
        WebhookSummary Update(string referenceId, Webhook updatedWebhook);

        /// <summary>
        /// Updates a webhook status.
        /// </summary>
        /// <param name="referenceId">The webhook unique identifier.</param>
        /// <param name="status">The status to update.</param>
        /// <returns>True if the status was updated.</returns>
        [HttpPut, Route("status/{referenceId}")]
        bool UpdateStatus(string referenceId, WebhookStatus status);

        /// <summary>
        /// Tests a webhook.
        /// </summary>
        /// <param name="webhook">The webhook to test.</param>
        /// <returns>True if the test webhook call was successful.</returns>
        [HttpPost, Route("test")]
        bool Test(Webhook webhook);
    }
}
