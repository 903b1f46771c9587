namespace Dratavo.MobiControl.Webhooks.Web.Contracts
{
    /// <summary>
    /// Represents the status of the webhook.
    /// </summary>
    public enum WebhookStatus
    {
        /// <summary>
        /// The webhook is enabled.
        /// </summary>
        Enabled = 1,

        /// <summary>
        /// The webhook is disabled.
        /// </summary>
        Disabled,

        /// <summary>
        /// The webhook has been deleted.
        /// </summary>
        Deleted,

        /// <summary>
        /// The name callers use for <see cref="Enabled"/>.
        /// </summary>
        Active = Enabled
    }
}
