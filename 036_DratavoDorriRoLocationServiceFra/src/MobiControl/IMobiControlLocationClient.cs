/*
 * Declares the client contract for one MobiControl server: requesting locations for a set of
 * device ids, and getting, creating, updating and testing webhooks and their basic credentials.
 * Every webhook and credential call takes a cancellation token. Updates address an existing item
 * by its reference id, and summaries come back for reads and writes.
 */
using Dratavo.MobiControl.Webhooks.Web.Contracts;
using Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

public interface IMobiControlLocationClient
{
    /// <summary>
    /// The session id is optional and is null when left out; the call returns no result.
    /// </summary>
    Task Locate(IEnumerable<string> deviceIds, int? sessionId = default);
    Task<WebhookSummary> GetWebhook(string referenceId, CancellationToken cancellationToken);
    Task<WebhookSummary> CreateWebhook(Webhook webhook, CancellationToken cancellationToken);
    Task<WebhookSummary> UpdateWebhook(string referenceId, Webhook webhook, CancellationToken cancellationToken);
    Task<BasicCredentialSummary> CreateWebhookCredential(BasicCredential credential, CancellationToken cancellationToken);
    Task<BasicCredentialSummary> UpdateWebhookCredential(string referenceId, BasicCredential credential, CancellationToken cancellationToken);
    Task<bool> TestWebhook(Webhook webhook, CancellationToken cancellationToken);
}
