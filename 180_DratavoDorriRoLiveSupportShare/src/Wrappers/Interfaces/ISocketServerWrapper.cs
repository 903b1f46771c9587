/*
 * Server-side socket wrapper that adds closing to the sending in ISocketWrapper. Every CloseAsync
 * parameter has a default, so a bare call closes with NormalClosure and the
 * ClosedByConnectionManagerMessage text.
 */
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Constants;

namespace Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces
{
    public interface ISocketServerWrapper : ISocketWrapper
    {
        Task CloseAsync(
            WebSocketCloseStatus closeStatus = WebSocketCloseStatus.NormalClosure,
            string statusDescription = UnifiedMessageConstants.ClosedByConnectionManagerMessage,
            CancellationToken? cancellationToken = default);
    }
}
