namespace Dratavo.MobiControl.Webhooks.Web.Contracts
{
    /// <summary>
    /// Represents the status codes of webhook calls.
    /// </summary>
    public enum WebhookCallStatusCode
    {
        /// <summary>
        /// Failed is zero and is therefore the default value. Reordering these changes their
        /// numbers.
        /// </summary>
        Failed,
        Successful,
        Queued,
        WebhookDisabled,
        WebhookDeleted
    }
}
