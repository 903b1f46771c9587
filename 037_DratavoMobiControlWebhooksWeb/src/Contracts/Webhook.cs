using System;

namespace Dratavo.MobiControl.Webhooks.Web.Contracts
{
    /// <summary>
    /// Represents a webhook to register or update.
    /// </summary>
    public class Webhook
    {
        /// <summary>
        /// The webhook name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The api endpoint the webhook calls.
        /// </summary>
        public string TargetUrl { get; set; } = string.Empty;

        /// <summary>
        /// The format of the message payload.
        /// </summary>
        public MessageFormat MessageFormat { get; set; }

        /// <summary>
        /// The webhook category.
        /// </summary>
        public WebhookCategory Category { get; set; }

        /// <summary>
        /// The reference id of the credential used to authenticate with the api endpoint.
        /// </summary>
        public Guid CredentialReferenceId { get; set; }
    }
}
