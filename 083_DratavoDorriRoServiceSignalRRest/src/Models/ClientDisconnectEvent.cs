/*
 * Captures a SignalR connection's id and user as a disconnect event; the base constructor throws
 * ArgumentNullException if either is null.
 */
using System.Security.Principal;
using Microsoft.AspNetCore.SignalR;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Models
{
    /// <summary>
    /// Describes a client disconnect event with identifying information
    /// </summary>
    public sealed class ClientDisconnectEvent : ClientEventBase
    {
        #region Constructors

        internal ClientDisconnectEvent(string connectionId, IPrincipal principal)
            : base(connectionId, principal)
        {
        }


        /// <summary>
        /// Takes both values straight from the hub caller context of the disconnecting client.
        /// </summary>
        internal static ClientDisconnectEvent FromHubConnectionContext(HubCallerContext context)
        {
            return new ClientDisconnectEvent(context.ConnectionId, context.User);
        }

        #endregion Constructors
    }
}
