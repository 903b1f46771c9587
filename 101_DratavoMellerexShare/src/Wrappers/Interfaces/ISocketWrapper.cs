using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.Share.Wrappers.Interfaces
{
    public interface ISocketWrapper : System.IDisposable
    {
        /// <summary>
        ///     A wrapper around the Web Socket send
        /// </summary>
        Task SendAsync(string content, CancellationToken? cancellationToken = null);
        
        /// <summary>
        ///     A wrapper around the Web Socket send
        /// </summary>
        Task SendAsync(byte[] content, int offset, int count, CancellationToken? cancellationToken = null);

        /// <summary>
        ///     Gets the client socket State.
        /// </summary>
        WebSocketState? State { get; }
    }
}
