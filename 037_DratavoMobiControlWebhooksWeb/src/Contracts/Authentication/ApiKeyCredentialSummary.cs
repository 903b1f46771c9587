using System;

namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents a summary of an API key credential.
    /// </summary>
    public sealed class ApiKeyCredentialSummary : WebhookCredentialSummary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApiKeyCredentialSummary"/> class.
        /// </summary>
        /// <param name="referenceId">The unique identifier of the credential.</param>
        /// <param name="name">The name of the credential.</param>
        /// <param name="key">The API key name.</param>
        /// <param name="addTo">The location where the API key is added.</param>
        public ApiKeyCredentialSummary(Guid referenceId, string name, string key, ApiKeyLocation addTo) : base(CredentialSummaryKind.ApiKeyCredentialSummary, referenceId, name)
        {
            // The summary carries the key name and location but no key value, so a caller reading
            // it back gets no secret. Null key names throw, but empty ones pass.
            Key = key ?? throw new ArgumentNullException(nameof(key));
            AddTo = addTo;
        }

        /// <summary>
        /// The API key name.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Indicates where to add the API key (header or query parameters).
        /// </summary>
        public ApiKeyLocation AddTo { get; }
    }
}
