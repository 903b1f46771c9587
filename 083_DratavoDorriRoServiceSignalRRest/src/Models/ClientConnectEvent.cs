/*
 * Captures a SignalR connection's id and user as a connect event; the base constructor throws
 * ArgumentNullException if either is null.
 */
using System.Security.Principal;
using Microsoft.AspNetCore.SignalR;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Models
{
    /// <summary>
    /// Describes a client connect event with identifying information
    /// </summary>
    public sealed class ClientConnectEvent : ClientEventBase
    {
        #region Constructors

        internal ClientConnectEvent(string connectionId, IPrincipal principal)
            : base(connectionId, principal)
        {
        }


        /// <summary>
        /// Takes both values straight from the hub caller context of the connecting client.
        /// </summary>
        internal static ClientConnectEvent FromHubConnectionContext(HubCallerContext context)
        {
            return new ClientConnectEvent(context.ConnectionId, context.User);
        }

        #endregion Constructors
    }
}
