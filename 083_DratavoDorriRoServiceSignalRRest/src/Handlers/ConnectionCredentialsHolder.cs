/*
 * Holds one connection's id, the principal it connected with and its current credentials, which
 * can be replaced. Every replacement records the UTC time it happened.
 */
using System;
using System.Security.Principal;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Handlers
{
    internal sealed class ConnectionCredentialsHolder
    {
        public ConnectionCredentialsHolder(string connectionId, IPrincipal principal)
        {
            Id = connectionId;
            Principal = principal;
            // Assigning through the setter also stamps UtcLastCredentialsUpdate at creation and
            // throws for a null principal.
            CurrentCredentials = principal;
        }

        public string Id { get; }
        public IPrincipal Principal { get; }

        public DateTime UtcLastCredentialsUpdate { get; private set; }

        /// <summary>
        /// Writes are serialized by the lock so that the credentials and their timestamp change
        /// together; null is rejected.
        /// </summary>
        public IPrincipal CurrentCredentials
        {
            get => currentCredentials;
            set
            {
                lock (syncLock)
                {
                    currentCredentials = value ?? throw new ArgumentNullException(nameof(value));
                    UtcLastCredentialsUpdate = DateTime.UtcNow;
                }
            }
        }

        #region privates

        private IPrincipal currentCredentials;
        private readonly object syncLock = new object();

        #endregion
    }
}
