/*
 * Keeps the state of one user: short-term passwords issued to that user with their issue times,
 * and the user's open SignalR connections keyed by connection id. A password check succeeds only
 * while the password's age is below the configured timeout, and then returns the holder's
 * principal. Connections are added on connect and reconnect and removed on disconnect.
 * Access-token updates are applied to a connection only when the caller's identity matches the
 * holder's. A replaceable static clock supplies every timestamp used for password expiry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Formats;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.Models;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Handlers
{
    internal class ClientHolder
    {
        /// <summary>
        /// The clock is static and so shared by all holders; when it is unset or set to null, it
        /// falls back to DateTime.UtcNow.
        /// </summary>
        internal static Func<DateTime> GetUtcDate
        {
            get => getUtcDate ?? (() => DateTime.UtcNow);
            set => getUtcDate = value;
        }

        private SignalRConfiguration Configuration { get; }

        private IPrincipal Principal { get; }

        public bool HasConnections => Connections.Any();

        public Guid UserPublicId => Principal.Identity.GetUserInfoPublicId();

        /// <summary>
        /// Maps each password to the UTC time it was registered. Expiry is checked when a password
        /// is read, not by removing the entry.
        /// </summary>
        private ConcurrentDictionary<string, DateTime> ShortTermPasswords { get; } = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Connection holders keyed by SignalR connection id.
        /// </summary>
        private ConcurrentDictionary<string, ConnectionCredentialsHolder> Connections { get; } = new ConcurrentDictionary<string, ConnectionCredentialsHolder>();

        internal ClientHolder(SignalRConfiguration configuration, IPrincipal principal, CustomJwtFormat jwtFormat)
        {
            this.jwtFormat = jwtFormat ?? throw new ArgumentNullException(nameof(jwtFormat));
            this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.Principal = principal ?? throw new ArgumentNullException(nameof(principal));
        }

        /// <summary>
        /// Registers the connect event's connection at once, so the holder is created with one
        /// connection.
        /// </summary>
        internal ClientHolder(SignalRConfiguration configuration, ClientConnectEvent connectEvent, CustomJwtFormat jwtFormat) : this(configuration, connectEvent.Principal, jwtFormat)
        {
            RegisterConnection(connectEvent);
        }

        internal ClientHolder(SignalRConfiguration configuration, ClientReconnectEvent reconnectEvent, CustomJwtFormat jwtFormat) : this(configuration, reconnectEvent.Principal, jwtFormat)
        {
            RegisterConnection(reconnectEvent);
        }

        public bool IsSamePrincipal(IPrincipal principal)
        {
            var result = false;

            // Only claims identities are compared; if either side is a different identity type,
            // the result is false.
            if (principal.Identity is ClaimsIdentity targetIdentity && Principal.Identity is ClaimsIdentity currentIdentity)
            {
                var currentId = getIdentityId(currentIdentity);
                var candidateId = getIdentityId(targetIdentity);

                result = currentId.Equals(candidateId, StringComparison.Ordinal);
            }

            return result;
        }

        internal void RegisterShortTermPassword(string password)
        {
            // Registering the same password again overwrites its timestamp and so restarts its
            // lifetime.
            ShortTermPasswords[password] = GetUtcDate();
        }

        public IPrincipal CheckShortTermPassword(string password)
        {
            var currentDate = GetUtcDate();
            IPrincipal result = null;
            // Unknown and expired passwords both yield null. Example: with a 5-second timeout, a
            // password registered at 12:00:00 is accepted at 12:00:04.9 and refused from 12:00:05
            // on.
            if (ShortTermPasswords.ContainsKey(password) && isPasswordStillValid(ShortTermPasswords[password], currentDate))
            {
                result = Principal;
            }

            return result;
        }

        private bool isPasswordStillValid(DateTime passwordTimestamp, DateTime currentDate)
        {
            // PasswordTimeout is read as seconds, and the comparison is strict, so a password of
            // exactly that age is already invalid.
            return passwordTimestamp.AddSeconds(Configuration.PasswordTimeout) > currentDate;
        }

        public ConnectionCredentialsHolder[] GetConnections()
        {
            // Returns a snapshot array, so callers can iterate while connections are being added
            // or removed.
            return Connections.Values.ToArray();
        }

        internal void UnregisterConnection(ClientDisconnectEvent disconnectEvent)
        {
            // An unknown connection id is ignored rather than reported.
            Connections.TryRemove(disconnectEvent.ConnectionId, out _);
        }

        /// <summary>
        /// A reconnect to a known connection only swaps its current credentials, which also
        /// refreshes its update time. An unknown id is stored as a new holder built from the event.
        /// </summary>
        internal void RegisterConnection(ClientReconnectEvent reconnectEvent)
        {
            var holder = new ConnectionCredentialsHolder(reconnectEvent.ConnectionId, reconnectEvent.Principal);
            if (Connections.TryGetValue(reconnectEvent.ConnectionId, out var connectionHolder))
            {
                connectionHolder.CurrentCredentials = reconnectEvent.Principal;
            }
            else
            {
                Connections[reconnectEvent.ConnectionId] = holder;
            }
        }

        internal void RegisterConnection(ClientConnectEvent connectEvent)
        {
            var holder = new ConnectionCredentialsHolder(connectEvent.ConnectionId, connectEvent.Principal);
            // Connecting twice with the same id throws ArgumentException and keeps the first
            // holder.
            if (!Connections.TryAdd(connectEvent.ConnectionId, holder))
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Connection with ID \"{0}\" already registered", connectEvent.ConnectionId);
                throw new ArgumentException(message);
            }
        }

        private static string getIdentityId(ClaimsIdentity identity)
        {
            // The key is the identity name followed by the optional "UserId" claim value. With
            // name "ann" and claim "7" it is "ann7"; without the claim it is "ann".
            var userIdClaim = identity.Claims.FirstOrDefault(x => x.Type == "UserId");
            return $"{identity.Name}{userIdClaim?.Value}";
        }
        
        public void UpdateAccessToken(IPrincipal currentUser, string connectionId, string token)
        {
            // Requests from another user are ignored silently; nothing is logged or thrown.
            if (IsSamePrincipal(currentUser))
            {
                // The token is validated before the connection is looked up. The connection is
                // then found by a linear search over a snapshot of the connections.
                var newCredentials = getPrincipal(token);
                var connection = GetConnections().FirstOrDefault(x => x.Id == connectionId);

                if (connection != null)
                {
                    connection.CurrentCredentials = newCredentials;
                }
                else
                {
                    // A matching user with an unknown connection id only produces a warning.
                    log.Warn(string.Format(CultureInfo.InvariantCulture, "Could not find connection \"{0}\" for User \"{1}\"", connectionId, currentUser.Identity));
                }
            }
        }

        private IPrincipal getPrincipal(string token)
        {
            return this.jwtFormat.ValidateToken(token, true);
        }

        public IEnumerable<string> GetPasswords()
        {
            // Returns a copy of the current password keys, expired ones included.
            return ShortTermPasswords.Keys.ToArray();
        }

        #region privates

        private static readonly ILog log = LogManager.GetLogger(typeof(ClientHolder));
        private static Func<DateTime> getUtcDate;
        private readonly CustomJwtFormat jwtFormat;

        #endregion
    }
}
