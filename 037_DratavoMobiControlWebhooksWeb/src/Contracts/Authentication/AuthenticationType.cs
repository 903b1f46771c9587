namespace Dratavo.MobiControl.Webhooks.Web.Contracts.Authentication
{
    /// <summary>
    /// Represents the authentication type for a webhook.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// No authentication required.
        /// </summary>
        None,

        /// <summary>
        /// Basic authentication, using username and password.
        /// </summary>
        Basic,

        /// <summary>
        /// API key-based authentication.
        /// </summary>
        ApiKey,

        /// <summary>
        /// OAuth-based authentication, including bearer tokens.
        /// </summary>
        OAuth
    }
}
