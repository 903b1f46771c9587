using System;

namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents a summary of a none credential.
    /// </summary>
    public sealed class NoneCredentialSummary : WebhookCredentialSummary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoneCredentialSummary"/> class.
        /// </summary>
        /// <param name="referenceId">The unique identifier of the credential.</param>
        /// <param name="name">The name of the credential.</param>
        public NoneCredentialSummary(Guid referenceId, string name) : base(CredentialSummaryKind.NoneCredentialSummary, referenceId, name)
        {

        }
    }
}
