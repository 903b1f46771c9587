namespace Dratavo.MobiControl.Webhooks.Web.Contracts
{
    /// <summary>
    /// Represents the webhook category.
    /// </summary>
    public enum WebhookCategory
    {
        /// <summary>
        /// Webhook created by the user.
        /// </summary>
        UserManaged = 1,

        /// <summary>
        /// Webhook created by the server.
        /// </summary>
        ServerManaged = 2,

        /// <summary>
        /// Webhook created for the location service.
        /// </summary>
        Location = 3
    }
}
