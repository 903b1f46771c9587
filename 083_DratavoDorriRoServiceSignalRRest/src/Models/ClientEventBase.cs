using System.Security.Principal;
using Microsoft.AspNetCore.SignalR;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Models
{
    /// <summary>
    /// Base class for client event notifications
    /// </summary>
    public abstract class ClientEventBase
    {
        #region Properties

        /// <summary>
        /// Connection Id
        /// </summary>
        public string ConnectionId { get; }

        /// <summary>
        /// Current client identity
        /// </summary>
        public IPrincipal Principal { get; }

        #endregion Properties


        #region Constructors

        /// <summary>
        /// Both values are required, so handlers can read Principal and ConnectionId without null
        /// checks.
        /// </summary>
        internal ClientEventBase(string connectionId, IPrincipal principal)
        {
            ConnectionId = connectionId ?? throw new ArgumentNullException(nameof(connectionId));
            Principal = principal ?? throw new ArgumentNullException(nameof(principal));
        }

        #endregion Constructors

    }
}
