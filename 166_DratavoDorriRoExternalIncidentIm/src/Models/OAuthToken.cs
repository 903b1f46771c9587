namespace Dratavo.DorriRo.ExternalIncident.Implementation.Models
{
    /// <summary>
    /// Defines an OAuth token
    /// </summary>
    internal record OAuthToken
    {
        /// <summary>
        /// Returns the AccessToken
        /// </summary>
        public required string AccessToken { get; init; }

        /// <summary>
        /// Returns the Scope.
        /// </summary>
        public required string Scope { get; init; }

        /// <summary>
        /// Returns the Expiry Date of the Token.
        /// </summary>
        public DateTime ExpiresAt { get; init; }
    }
}
