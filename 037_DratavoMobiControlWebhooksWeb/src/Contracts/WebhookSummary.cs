using System;
using Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication;

namespace Dratavo.MobiControl.Webhooks.Web.Contracts
{
    /// <summary>
    /// Represents a summary of a registered webhook.
    /// </summary>
    public class WebhookSummary
    {
        /// <summary>
        /// The webhook reference id.
        /// </summary>
        public Guid ReferenceId { get; set; }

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
        /// The authentication type of the webhook's credential.
        /// </summary>
        public AuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// The reference id of the credential used to authenticate with the api endpoint.
        /// </summary>
        public Guid CredentialReferenceId { get; set; }

        /// <summary>
        /// The webhook status.
        /// </summary>
        public WebhookStatus Status { get; set; }
    }
}
