using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.Providers.Ado.Implementation.Providers.Ado
{
    /// <summary>
    /// Row shape for one stored session with its MobiControl tokens attached. UserId is nullable,
    /// and McTokens may be empty when the session has no stored tokens.
    /// </summary>
    internal class SessionData
    {
        /// <summary>
        /// Gets or sets the session ID.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the DorriRo user ID.
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// Gets or sets the host ID.
        /// </summary>
        public int HostId { get; set; }

        /// <summary>
        /// Gets or sets the MobiControl session ID.
        /// </summary>
        public string McSessionId { get; set; }

        /// <summary>
        /// Gets or sets the MobiControl user's name.
        /// </summary>
        public string McUserName { get; set; }

        /// <summary>
        /// Gets or sets the MobiControl user's domain.
        /// </summary>
        public string McUserDomain { get; set; }

        /// <summary>
        /// Gets or sets the creation time.
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the expiration time.
        /// </summary>
        public DateTime ExpirationTime { get; set; }

        /// <summary>
        /// Gets or sets the stored MobiControl tokens.
        /// </summary>
        public IEnumerable<McTokenData> McTokens { get; set; }
    }
}
