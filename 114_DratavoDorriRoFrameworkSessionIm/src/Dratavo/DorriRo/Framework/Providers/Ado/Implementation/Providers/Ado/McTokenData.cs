using System;

namespace Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado
{
    /// <summary>
    /// Row shape for one stored MobiControl token of a session, keyed by SessionId and
    /// McConnectionId. Token deletion uses that same pair, so a session holds at most one token per
    /// connection as far as this code relies on it.
    /// </summary>
    internal class McTokenData
    {
        /// <summary>
        /// Gets or sets the session ID.
        /// </summary>
        public Guid SessionId { get; set; }

        /// <summary>
        /// Gets or sets the MobiControl connection ID.
        /// </summary>
        public int McConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the token ID.
        /// </summary>
        public string TokenId { get; set; }

        /// <summary>
        /// Gets or sets the access token.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the refresh token.
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets or sets the grant type.
        /// </summary>
        public string GrantType { get; set; }

        /// <summary>
        /// Gets or sets the token type.
        /// </summary>
        public string TokenType { get; set; }

        /// <summary>
        /// Gets or sets the creation time.
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the expiration time.
        /// </summary>
        public DateTime ExpirationTime { get; set; }
    }
}
