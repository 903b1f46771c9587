using System;

namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents the web hook credential.
    /// </summary>
    public abstract class WebhookCredential
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WebhookCredential"/> class.
        /// </summary>
        /// <param name="authenticationKind">The authentication kind.</param>
        /// <param name="name">The credential name.</param>
        public WebhookCredential(AuthenticationType authenticationKind, string name)
        {
            // The kind is fixed by each derived constructor, not by the caller. A null name throws
            // after the kind has been assigned, so no half-built object escapes. The empty-string
            // default is always overwritten here.
            AuthenticationKind = authenticationKind;
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// The webhook credential name.
        /// </summary>
        public string Name { get; protected set; } = string.Empty;

        /// <summary>
        /// The authentication type to be used for authenticating with the API endpoint.
        /// </summary>
        public AuthenticationType AuthenticationKind { get; protected set; }
    }
}
