using System;

namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents a summary of a basic credential.
    /// </summary>
    public sealed class BasicCredentialSummary : WebhookCredentialSummary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BasicCredentialSummary"/> class.
        /// </summary>
        /// <param name="referenceId">The unique identifier of the credential.</param>
        /// <param name="name">The name of the credential.</param>
        /// <param name="userName">The username for basic authentication.</param>
        public BasicCredentialSummary(Guid referenceId, string name, string userName) : base(CredentialSummaryKind.BasicCredentialSummary, referenceId, name)
        {
            // The summary keeps only the user name and never the password, so the secret is not
            // returned to callers. A null user name throws, but an empty one is accepted.
            UserName = userName ?? throw new ArgumentNullException(nameof(userName));
        }

        /// <summary>
        /// The UserName in the basic authentication header.
        /// </summary>
        public string UserName { get; }
    }
}
