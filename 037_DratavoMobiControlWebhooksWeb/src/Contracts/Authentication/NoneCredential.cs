namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents a webhook request with no authentication.
    /// </summary>
    public sealed class NoneCredential : WebhookCredential
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoneCredential"/> class.
        /// </summary>
        /// <param name="name">The credential name.</param>
        public NoneCredential(string name) : base(AuthenticationType.None, name)
        {

        }
    }
}
