/*
 * Captures a SignalR connection's id and user as a reconnect event; the base constructor throws
 * ArgumentNullException if either is null.
 */
using System.Security.Principal;
using Microsoft.AspNetCore.SignalR;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Models
{
    /// <summary>
    /// Describes a client reconnect event with identifying information
    /// </summary>
    public sealed class ClientReconnectEvent : ClientEventBase
    {
        #region Constructors

        internal ClientReconnectEvent(string connectionId, IPrincipal principal)
            : base(connectionId, principal)
        {
        }


        /// <summary>
        /// Takes both values straight from the hub caller context of the reconnecting client.
        /// </summary>
        internal static ClientReconnectEvent FromHubConnectionContext(HubCallerContext context)
        {
            return new ClientReconnectEvent(context.ConnectionId, context.User);
        }

        #endregion Constructors
    }
}
