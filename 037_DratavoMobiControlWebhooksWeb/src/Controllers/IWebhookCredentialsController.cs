using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication;

namespace Dratavo.MobiControl.Webhooks.Web.Controllers
{
    /// <summary>
    /// APIs related to webhook credentials.
    /// </summary>
    [RoutePrefix("webhookCredentials")]
    [Authorize]
    public interface IWebhookCredentialsController
    {
        /// <summary>
        /// Creates a basic authentication credential for a webhook.
        /// </summary>
        /// <param name="basicCredential">Basic credential.</param>
        /// <returns>The created basic credential summary.</returns>
        [HttpPost, Route("basic")]
        BasicCredentialSummary CreateBasic(BasicCredential basicCredential);

        /// <summary>
        /// Creates an API key credential for a webhook.
        /// </summary>
        /// <param name="apiKeyCredential">API key credential.</param>
        /// <returns>The created API key credential summary.</returns>
        [HttpPost, Route("apiKey")]
        ApiKeyCredentialSummary CreateApiKey(ApiKeyCredential apiKeyCredential);

        /// <summary>
        /// Creates a none credential for a webhook.
        /// </summary>
        /// <param name="noneCredential">None credential.</param>
        /// <returns>The created none credential summary.</returns>
        [HttpPost, Route("none")]
        NoneCredentialSummary CreateNone(NoneCredential noneCredential);

        /// <summary>
        /// Retrieves a webhook credential.
        /// </summary>
        /// <param name="referenceId">The credential reference unique identifier.</param>
        /// <returns>The webhook credential.</returns>
        [HttpGet, Route("{referenceId}")]
        WebhookCredentialSummary Get(string referenceId);

        /// <summary>
        /// Deletes a webhook credential.
        /// </summary>
        /// <param name="referenceId">The credential reference unique identifier.</param>
        [HttpDelete, Route("{referenceId}")]
        void Delete(string referenceId);

        /// <summary>
        /// Updates a basic webhook credential.
        /// </summary>
        /// <param name="referenceId">The credential reference unique identifier.</param>
        /// <param name="basicCredential">The basic credential to update.</param>
        /// <returns>The updated basic credential summary.</returns>
        [HttpPut, Route("basic/{referenceId}")]
        BasicCredentialSummary UpdateBasic(string referenceId, BasicCredential basicCredential);

        /// <summary>
        /// Updates an API key webhook credential.
        /// </summary>
        /// <param name="referenceId">The credential reference unique identifier.</param>
        /// <param name="apiKeyCredential">The API key credential to update.</param>
        /// <returns>The updated API key credential summary.</returns>
        [HttpPut, Route("apiKey/{referenceId}")]
        ApiKeyCredentialSummary UpdateApiKey(string referenceId, ApiKeyCredential apiKeyCredential);

        /// <summary>
        /// Updates a none webhook credential.
        /// </summary>
        /// <param name="referenceId">The credential reference unique identifier.</param>
        /// <param name="noneCredential">The none credential to update.</param>
        /// <returns>The updated none credential summary.</returns>
        [HttpPut, Route("none/{referenceId}")]
        NoneCredentialSummary UpdateNone(string referenceId, NoneCredential noneCredential);
    }
}
