using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;
using Dratavo.DorriRo.Service.SignalR.RestApi.Models;

namespace Dratavo.DorriRo.Service.SignalR.RestApi
{
    public interface IClientCredentialsProvider
    {
        /// <summary>
        /// Generates short-term password for current user to use for WebSocket connection
        /// </summary>
        /// <remarks>
        /// This method should be called by user with regular JWT token. The result of this method
        /// should be used to connect to SignalR API. Short-term password expires in few seconds after it was requested,
        /// so generated token should be used immediately.
        /// </remarks>
        /// <param name="user">Current user principal</param>
        /// <returns>Short-term password</returns>
        string GetShortTermPassword(IPrincipal user);

        /// <summary>
        /// Returns a list of all active connections that specified user has
        /// </summary>
        /// <returns>Connection IDs of the user's current connections</returns>
        IEnumerable<string> ResolveConnections(int userId);

        /// <summary>
        /// Same as the integer overload, looked up by the user's public id.
        /// </summary>
        IEnumerable<string> ResolveConnections(Guid userPublicId);

        /// <summary>
        /// Checks whether current password has valid timestamp
        /// </summary>
        /// <param name="password">Password to check. Password should be short-term password, that was previously requested by client</param>
        /// <returns>Client principal, if password is valid; otherwise returns null</returns>
        IPrincipal CheckShortTermPassword(string password);

        /// <summary>
        /// Callback method for when client connects to SignalR API
        /// </summary>
        /// <remarks>
        /// This method also removes short-term password from the list of valid passwords
        /// </remarks>
        /// <param name="connectEvent">Connect event object, that contains reference to connected user and connection ID</param>
        void OnClientConnected(ClientConnectEvent connectEvent);

        /// <summary>
        /// Callback method for when client disconnects from SignalR API
        /// </summary>
        /// <param name="disconnectEvent">Disconnect event object, that contains reference to disconnected user and connection ID</param>
        void OnClientDisconnected(ClientDisconnectEvent disconnectEvent);

        /// <summary>
        /// Called when a known connection returns; updates its credentials rather than failing as a
        /// duplicate connect would.
        /// </summary>
        void OnClientReconnected(ClientReconnectEvent reconnectEvent);

        /// <summary>
        /// True while any user still has state held.
        /// </summary>
        bool HasUsers { get; }

        /// <summary>
        /// Applies a new token to one connection only if the caller is the principal that owns it.
        /// </summary>
        void UpdateAccessToken(IPrincipal currentUser, string connectionId, string token);

        /// <summary>
        /// Returns the identity behind a connection id.
        /// </summary>
        ClaimsIdentity GetUserIdentity(string connectionId);
    }
}
