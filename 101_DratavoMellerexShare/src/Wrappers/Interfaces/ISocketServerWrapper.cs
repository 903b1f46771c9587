/*
 * Server-side socket contract that adds an asynchronous close to the send and state members it
 * inherits. If the arguments are left out, the close uses NormalClosure, the connection-manager
 * message and no cancellation token.
 */
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.Share.Wrappers.Interfaces
{
    public interface ISocketServerWrapper : ISocketWrapper
    {
        /// <summary>
        ///     A wrapper around the Server Web Socket close
        /// </summary>
        Task CloseAsync(WebSocketCloseStatus closeStatus = WebSocketCloseStatus.NormalClosure,
            string statusDescription = Utils.Constants.UnifiedMessageConstants.ClosedByConnectionManagerMessage,
            CancellationToken? cancellationToken = null);
    }
}
