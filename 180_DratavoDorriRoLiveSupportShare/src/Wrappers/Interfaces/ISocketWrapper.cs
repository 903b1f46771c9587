/*
 * Disposable socket abstraction that can send a string, or a byte array slice given by offset and
 * count, and exposes a WebSocketState.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces
{
    public interface ISocketWrapper : IDisposable
    {
        Task SendAsync(string content, CancellationToken?cancellationToken = default);
        Task SendAsync(byte[] content, int offset, int count, CancellationToken? cancellationToken = default);
        /// <summary>
        /// State is nullable, so callers must handle a missing value as well as each WebSocketState
        /// member.
        /// </summary>
        WebSocketState? State { get; }
    }
}
