namespace Dratavo.MobiControl.Webhooks.Web.Contracts
{
    /// <summary>
    /// Represents an request for triggering a webhook.
    /// </summary>
    public class WebhookRequest
    {
        /// <summary>
        /// The webhook unique identifier.
        /// </summary>
        public string WebhookReferenceId { get; set; } = string.Empty;

        /// <summary>
        /// The serialized template message payload.
        /// </summary>
        public string Payload { get; set; } = string.Empty;
    }
}
