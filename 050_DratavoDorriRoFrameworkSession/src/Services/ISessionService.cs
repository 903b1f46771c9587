using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Session.Model;

namespace Dratavo.DorriRo.Framework.Session.Services
{
    /// <summary>
    /// Provides authenticated user session cached data services.
    /// </summary>
    public interface ISessionService
    {
        /// <summary>
        /// Gets dorriRo session lifetime duration.
        /// </summary>
        TimeSpan SessionLifetime { get; }
        /// <summary>
        /// Returns a service token for a single management-server connection, separate from any
        /// user session.
        /// </summary>
        Task<JsonWebTokenResponse> GetMcServiceToken(int connectionId);
        Task<JsonWebTokenResponse> GetDefaultMcServiceToken();
        Task<string> GetDefaultMcServiceSessionId();
        /// <summary>
        /// Looks a session up by its own Guid, with no identity required.
        /// </summary>
        Task<IXSightSession> GetSessionById(Guid dorriRoSessionId);
        Task<IXSightSession> GetSession(IIdentity identity);
        /// <summary>
        /// Each tuple holds a connection id, a string and a token response. defaultMcConnectionId
        /// should match one of the tuples so that DefaultToken can be resolved. mcGrantType is
        /// recorded on every token, and that grant type is what later decides whether a token
        /// counts as full-session or role-based.
        /// </summary>
        Task<IXSightSession> CreateSession(Guid? publicUserId, int defaultMcConnectionId, string mcSessionId, IList<Tuple<int, string, JsonWebTokenResponse>> tokens, string mcGrantType, string mcUserName, string mcUserDomain, string requestHost, DateTime creationTime);

        /// <summary>
        /// Extends session expiration time when user session is close to expire.
        /// </summary>
        /// <param name="sessionId">User session Unique Identifier</param>
        /// <param name="endSessionTime">New session end time(date and time).</param>
        /// <param name="assumeRoleTokenId">Expected Token Id Access token used by client</param>
        /// <returns>Task <see cref="bool"/>True or False if session expired. assumeRoleTokenId provided and does not match session default Id</returns>
        Task<bool> ExtendSessionUntil(Guid sessionId, DateTime endSessionTime, string assumeRoleTokenId = null);

        /// <summary>
        /// Removes session from cached.
        /// </summary>
        /// <param name="sessionId">User session Unique Identifier.</param>
        /// <param name="assumeRoleTokenId">Expected Token Id Access token used by client</param>
        Task RemoveSession(Guid sessionId, string assumeRoleTokenId = null);

        /// <summary>
        /// Removes sessions by user identifier.
        /// </summary>
        /// <param name="userId">User Unique Identifier</param>
        Task RemoveSessionsByUserId(Guid userId);

        /// <summary>
        /// Removes sessions from user cache by user identifier.
        /// </summary>
        /// <param name="userId">User Unique Identifier</param>
        void RemoveSessionsFromCacheByUserId(Guid userId);

        /// <summary>
        /// Gets session data.
        /// </summary>
        /// <param name="identity">Claims-Based identity.</param>
        /// <returns>Task <see cref="string"/>Unique identifier of the MobiControl session.</returns>
        Task<string> GetMobiControlSessionId(IIdentity identity);

        /// <summary>
        /// Returns MobiControl access token associated with a specific mobiControl connection
        /// </summary>
        /// <param name="assumeRoleTokenId">Expected Token Id Access token used by client</param>
        Task<string> GetDefaultMobiControlAccessToken(IIdentity identity, string assumeRoleTokenId = null);
        
        /// <summary>
        /// Returns the full token response for the default connection, including the refresh token,
        /// not just the access token string.
        /// </summary>
        Task<JsonWebTokenResponse> GetDefaultMobiControlTokens(IIdentity identity);

        /// <summary>
        /// Returns all MobiControl access tokens associated with a specific user session
        /// </summary>
        /// <param name="assumeRoleTokenId">Expected Token Id Access token used by client</param>
        Task<IDictionary<int, string>> GetAllMobiControlAccessTokens(IIdentity identity, string assumeRoleTokenId = null);

        /// <summary>
        /// Returns MobiControl access token associated with the specified connectionId
        /// </summary>
        /// <param name="assumeRoleTokenId">Expected Token Id Access token used by client</param>
        Task<string> GetMobicontrolAccessTokenByConnectionId(IIdentity identity, int connectionId, string assumeRoleTokenId = null);

        /// <summary>
        /// Gets GrantType associated with the specified hostname
        /// </summary>
        Task<string> GetGrantTypeByHostName(string hostName);

        /// <summary>
        /// Decides per host name, the same key used by GetGrantTypeByHostName.
        /// </summary>
        Task<bool> IsPasswordGrantEnabled(string hostName);
        /// <summary>
        /// Flags every cached session so that its permissions must be set up again.
        /// </summary>
        void ResetAllSessionsPermissions();
        /// <summary>
        /// Reports whether the session is currently flagged for permission setup.
        /// </summary>
        bool IsSetupPermissionRequired(Guid sessionId);
        /// <summary>
        /// Applies the flag to all of the user's sessions. False clears it.
        /// </summary>
        void UpdateUserSessionRequirePermissionSetup(Guid userId, bool requiresPermissionCheck);
    }
}
