using System;

namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents a basic authentication credential.
    /// </summary>
    public sealed class BasicCredential : WebhookCredential
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BasicCredential"/> class.
        /// </summary>
        /// <param name="name">The credential name.</param>
        /// <param name="userName">The username for basic authentication.</param>
        /// <param name="password">The password for basic authentication.</param>
        public BasicCredential(string name, string userName, string password) : base(AuthenticationType.Basic, name)
        {
            // Both user name and password must be non-null. Empty strings pass this check. The
            // base constructor has already rejected a null name and set the kind to Basic before
            // these run.
            UserName = userName ?? throw new ArgumentNullException(nameof(userName));
            Password = password ?? throw new ArgumentNullException(nameof(password));
        }

        /// <summary>
        /// The UserName in the basic authentication header.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// The password in the basic authentication header.
        /// </summary>
        public string Password { get; }
    }
}
