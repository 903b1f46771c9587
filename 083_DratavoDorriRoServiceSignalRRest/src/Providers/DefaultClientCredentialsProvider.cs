/*
 * Tracks which connections and short-term passwords belong to each user, with one ClientHolder per
 * user keyed by public id. A holder is created when a password is first issued, and connects or
 * reconnects for users with no holder throw, so a password must be requested before connecting. A
 * second map finds the holder by password for CheckShortTermPassword. When a disconnect leaves a
 * holder with no connections, the holder and all its passwords are dropped from both maps.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Claims;
using System.Security.Principal;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Service.SignalR.RestApi.Factories;
using Dratavo.DorriRo.Service.SignalR.RestApi.Handlers;
using Dratavo.DorriRo.Service.SignalR.RestApi.Models;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Providers
{
    /// <summary>
    /// Default implementation of <see cref="IClientCredentialsProvider" />
    /// </summary>
    internal sealed class DefaultClientCredentialsProvider : IClientCredentialsProvider
    {
        #region Private Fields

        private readonly ClientHolderFactory _factory;
        /// <summary>
        /// Serializes password issuing with disconnect cleanup. Each dictionary is thread-safe on
        /// its own, but steps that touch several of them are not atomic without this lock.
        /// </summary>
        private readonly object _holdersSync = new object();

        #endregion Private Fields


        #region Private Properties

        private ConcurrentDictionary<int, ClientHolder> UserIdsMap { get; } = new ();
        private ConcurrentDictionary<Guid, ClientHolder> UserPublicIdsMap { get; } = new ();
        /// <summary>
        /// Maps each password to its holder, so a password lookup needs no scan over users.
        /// </summary>
        private ConcurrentDictionary<string, ClientHolder> UserPasswordsMap { get; } = new ();

        #endregion Private Properties


        #region Constructors

        public DefaultClientCredentialsProvider(ClientHolderFactory factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        #endregion Constructors


        #region Public interface implementation

        /// <summary>
        /// This reads the public-id map, so it reports true while any user holds passwords or
        /// connections.
        /// </summary>
        public bool HasUsers => UserPublicIdsMap.Any();

        public void UpdateAccessToken(IPrincipal currentUser, string connectionId, string token)
        {
            if (currentUser == null)
            {
                throw new ArgumentNullException(nameof(currentUser));
            }
            // Identities without a public id, and users with no holder yet, are silently ignored.
            if (currentUser.Identity?.HasUserInfoPublicId() == true)
            {
                var publicId = currentUser.Identity.GetUserInfoPublicId();
                if (UserPublicIdsMap.TryGetValue(publicId, out var holder))
                {
                    holder.UpdateAccessToken(currentUser, connectionId, token);
                }
            }
        }

        public ClaimsIdentity GetUserIdentity(string connectionId)
        {
            ClaimsIdentity result = null;
            // Scans every holder's connections in turn and the first connection with a matching id
            // wins. Null is returned when none match or when that connection's identity is not a
            // ClaimsIdentity.
            foreach (var pair in UserPublicIdsMap)
            {
                var connection = pair.Value.GetConnections().FirstOrDefault(x => x.Id == connectionId);
                if (connection != null)
                {
                    result = connection.CurrentCredentials.Identity as ClaimsIdentity;
                    break;
                }
            }
            return result;
        }

        public string GetShortTermPassword(IPrincipal user)
        {
            // Format "N" gives 32 hex digits with no hyphens, so the value needs no escaping in a
            // query string.
            var password = Guid.NewGuid().ToString("N");
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            if (user.Identity == null)
            {
                throw new ArgumentException("Identity should be provided");
            }
            if (!(user.Identity is ClaimsIdentity))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Identity should be of ClaimsIdentity type/subtype, not {0}", user.Identity?.GetType().FullName));
            }
            var publicId = user.Identity.GetUserInfoPublicId();
            lock (_holdersSync)
            {
                // The factory runs only when the user has no holder; an existing holder is kept,
                // so repeated requests add more passwords to the same holder.
                var holder = UserPublicIdsMap.AddOrUpdate(publicId, _ => CreateHolderFor(user), (id, holder) => holder);
                holder.RegisterShortTermPassword(password);
                // Registered both on the holder and in the password map; cleanup later removes
                // every password the holder reports.
                UserPasswordsMap[password] = holder;
            }
            return password;
        }

        public IPrincipal CheckShortTermPassword(string password)
        {
            IPrincipal result = null;
            // A null password makes the dictionary lookup throw ArgumentNullException. An entry
            // here is not enough by itself: the holder's own check decides, and it may return
            // null.
            if (UserPasswordsMap.TryGetValue(password, out var holder))
            {
                result = holder.CheckShortTermPassword(password);
            }

            return result;
        }

        #endregion Public interface implementation


        #region Connections events handling

        public void OnClientConnected(ClientConnectEvent connectEvent)
        {
            if (connectEvent == null)
            {
                throw new ArgumentNullException(nameof(connectEvent));
            }

            var publicId = connectEvent.Principal.Identity.GetUserInfoPublicId();
            // Only users who already got a password have a holder; anyone else causes an
            // ArgumentException.
            if (UserPublicIdsMap.TryGetValue(publicId, out var holder))
            {
                holder.RegisterConnection(connectEvent);
            }
            else
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "User \"{0}\" hasn't requested Short-term password. Failed to register a connection", connectEvent.Principal?.Identity.Name));
            }
        }

        public void OnClientDisconnected(ClientDisconnectEvent disconnectEvent)
        {
            if (disconnectEvent == null)
            {
                throw new ArgumentNullException(nameof(disconnectEvent));
            }

            var publicId = disconnectEvent.Principal.Identity.GetUserInfoPublicId();
            // Under the same lock as issuing a password, so a password issued meanwhile is not
            // dropped with a holder that seemed to have no connections.
            lock (_holdersSync)
            {
                // A disconnect for an unknown user is ignored.
                if (UserPublicIdsMap.TryGetValue(publicId, out var holder))
                {
                    holder.UnregisterConnection(disconnectEvent);
                    CleanNoConnectionsUser(holder);
                }
            }
        }

        public void OnClientReconnected(ClientReconnectEvent reconnectEvent)
        {
            if (reconnectEvent == null)
            {
                throw new ArgumentNullException(nameof(reconnectEvent));
            }

            var publicId = reconnectEvent.Principal.Identity.GetUserInfoPublicId();
            if (UserPublicIdsMap.TryGetValue(publicId, out var holder))
            {
                // Reconnects reuse RegisterConnection, so they need a holder just like first
                // connects.
                holder.RegisterConnection(reconnectEvent);
            }
            else
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "User \"{0}\" hasn't requested Short-term password. Failed to register a connection", reconnectEvent.Principal?.Identity.Name));
            }
        }

        #endregion Connections events handling

        #region Internal methods

        /// <inheritdoc cref="IClientCredentialsProvider.ResolveConnections(int)"/>
        public IEnumerable<string> ResolveConnections(int userId)
        {
            // Looks the user up in the user-id map. An unknown id gives an empty array rather than
            // null, and the ids of found connections are copied into an array at call time.
            if (UserIdsMap.TryGetValue(userId, out var holder))
            {
                return holder.GetConnections().Select(x => x.Id).ToArray();
            }
            return Array.Empty<string>();
        }

        /// <inheritdoc cref="IClientCredentialsProvider.ResolveConnections(Guid)"/>
        public IEnumerable<string> ResolveConnections(Guid userPublicId)
        {
            // Same result shape as the overload above, keyed by public id.
            if (UserPublicIdsMap.TryGetValue(userPublicId, out var holder))
            {
                return holder.GetConnections().Select(x => x.Id).ToArray();
            }
            return Array.Empty<string>();
        }
        #endregion Internal methods


        #region Helpers

        private ClientHolder CreateHolderFor(IPrincipal source)
        {
            return _factory.Build(source);
        }

        private void CleanNoConnectionsUser(ClientHolder holder)
        {
            // A holder with any live connection is kept together with all its passwords.
            if (!holder.HasConnections)
            {
                var publicId = holder.UserPublicId;
                _ = UserPublicIdsMap.TryRemove(publicId, out _);
                // Each of the holder's passwords is removed, so they fail CheckShortTermPassword
                // afterwards.
                foreach (var password in holder.GetPasswords())
                {
                    _ = UserPasswordsMap.TryRemove(password, out _);
                }
            }
        }
        #endregion Helpers
    }
}
