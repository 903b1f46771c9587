using System;
using System.Xml.Serialization;

namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents a summary of a webhook credential.
    /// </summary>
    [XmlInclude(typeof(BasicCredentialSummary))]
    [XmlInclude(typeof(NoneCredentialSummary))]
    [XmlInclude(typeof(ApiKeyCredentialSummary))]
    public abstract class WebhookCredentialSummary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebhookCredentialSummary"/> class.
        /// </summary>
        /// <param name="credentialSummaryKind">The kind of credential summary.</param>
        /// <param name="referenceId">The unique identifier of the credential.</param>
        /// <param name="name">The name of the credential.</param>
        protected WebhookCredentialSummary(CredentialSummaryKind credentialSummaryKind, Guid referenceId, string name)
        {
            // The kind is passed by each derived class and must match its concrete type. The
            // reference id is stored unchecked, so an empty Guid is accepted. Name must be
            // non-null. The XmlInclude list above must name every concrete summary type so the XML
            // serializer can handle the abstract base.
            CredentialSummaryKind = credentialSummaryKind;
            ReferenceId = referenceId;
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// The credential reference id.
        /// </summary>
        public Guid ReferenceId { get; }

        /// <summary>
        /// The webhook credential name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The summary credential type.
        /// </summary>
        public CredentialSummaryKind CredentialSummaryKind { get; protected set; }
    }
}
