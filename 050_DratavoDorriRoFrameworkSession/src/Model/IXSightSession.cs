using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Session.Model
{
    /// <summary>
    /// Provides mechanisms for accessing user session information.
    /// </summary>
    public interface IXSightSession
    {
        /// <summary>
        /// Gets the Unique Identifier of the User Session.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the identifier of the user associated with the session.
        /// </summary>
        Guid? UserId { get; }

        /// <summary>
        /// Returns the management-server session identifier recorded when the session was created.
        /// </summary>
        string MCSessionId { get; }
        McToken DefaultToken { get; }
        string McUserName { get; }
        string McUserDomain { get; }
        DateTime CreationTime { get; }
        DateTime ExpirationTime { get; }
        /// <summary>
        /// A non-null assumeRoleTokenId asks whether that role-based token is still valid. Null
        /// checks the session itself.
        /// </summary>
        bool IsValid(string assumeRoleTokenId = null);
        /// <summary>
        /// Returns the token for one connection. A non-null assumeRoleTokenId selects the
        /// role-based token added under that id.
        /// </summary>
        Task<McToken> GetMobiControlToken(int mcConnectionId, string assumeRoleTokenId = null);
        Task<IReadOnlyDictionary<int, McToken>> GetAllMobiControlTokens(string assumeRoleTokenId = null);
        /// <summary>
        /// Role-based tokens are keyed by tokenId, and removal uses the same key.
        /// </summary>
        Task AddRoleBasedToken(string tokenId, McToken token);
        Task RemoveRoleBasedToken(string tokenId);
    }
}
