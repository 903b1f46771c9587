using System.Net.WebSockets;
using Dratavo.Mellerex.Share.Wrappers.Interfaces;
using System.Text;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Buffers;

namespace Dratavo.Mellerex.SignalingService.Implementation.Model.Wrappers
{
    /// <summary>
    /// Lightweight wrapper over a websocket
    /// </summary>
    public sealed class WebSocketServerWrapper : ISocketServerWrapper
    {
        // The comm library's frame cap; a file chunk is at most MaxChunkSize (1 MiB by default).
        // A longer message closes the socket instead of growing the buffer without end.
        private const int MaxMessageSize = 64 * 1024 * 1024;

        private readonly CancellationTokenSource _tokenSource = new();
        private readonly WebSocket? _socket;
        private bool _isDisposed;
        
        public WebSocketState? State => this._socket?.State;
        
        private CancellationToken Token => this._tokenSource.Token;
        
        public WebSocketServerWrapper(WebSocket socket)
        {
            this._socket = socket;
        }
        
        /// <summary>
        /// Sends string code encoded in UTF8 through the websocket.
        /// </summary>
        public async Task SendAsync(string content, CancellationToken? cancellationToken = null)
        {
            cancellationToken ??= this.Token;
            var buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(content));
            await this._socket.SendAsync(buffer, WebSocketMessageType.Text, true, (CancellationToken)cancellationToken);
        }

        public async Task SendAsync(byte[] content, int offset, int count, CancellationToken? cancellationToken = null)
        {
            cancellationToken ??= this.Token;
            await this._socket.SendAsync(new ArraySegment<byte>(content, offset, count), WebSocketMessageType.Binary, true, (CancellationToken)cancellationToken);
        }

        /// <summary>
        /// Closes the websocket, should be called once per Wrapper
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
  
        /// <summary>
        /// Once called continues to listen on the websocket until receives close status from the client.
        /// Calls handleMessage once the full message is received.
        /// </summary>
        public async Task ReceiveAsync(Func<ValueWebSocketReceiveResult, byte[], int, Task> handleMessage)
        {
            await using var stream = new MemoryStream();
            using var ownerBuffer = MemoryPool<byte>.Shared.Rent(4096);
            var buffer = ownerBuffer.Memory;
            while (!this._isDisposed && this._socket.State == WebSocketState.Open)
            {
                await ReceiveFullMessageAsync(stream, buffer, handleMessage);
            }
        }
        
        /// <summary>
        /// Doesn't wait for the close confirmation, socket may not be closed right away.
        /// </summary>
        public async Task CloseAsync(WebSocketCloseStatus closeStatus = WebSocketCloseStatus.NormalClosure,
            string statusDescription = "Closed by the ConnectionManager", CancellationToken? cancellationToken = null)
        {
            cancellationToken ??= CancellationToken.None;
            await this._socket.CloseOutputAsync(closeStatus, statusDescription, (CancellationToken)cancellationToken);
        }

        private async Task ReceiveFullMessageAsync(MemoryStream stream, Memory<byte> buffer,
            Func<ValueWebSocketReceiveResult, byte[], int, Task> handleMessage)
        {
            var total = 0;

            try
            {
                while (true)
                {
                    var result = await this._socket
                        .ReceiveAsync(buffer, this.Token)
                        .ConfigureAwait(false);
                    
                    var bytes = buffer[..result.Count];
                    await stream
                        .WriteAsync(bytes, this.Token)
                        .ConfigureAwait(false);

                    total += result.Count;
                    if (total > MaxMessageSize)
                    {
                        await this._socket.CloseOutputAsync(WebSocketCloseStatus.MessageTooBig, "Message too big", this.Token).ConfigureAwait(false);
                        return;
                    }
                    
                    if (result.EndOfMessage)
                    {
                        await handleMessage(result, stream.GetBuffer(), total)
                            .ConfigureAwait(false);
                        break;
                    }
                }
            }
            catch (OperationCanceledException ex) when (this._isDisposed || ex.CancellationToken == this.Token)
            {
            }
            finally
            {
                stream.SetLength(0);
            }
        }

        private void Dispose(bool disposing)
        {
            if (this._isDisposed)
            {
                return;
            }
            this._tokenSource?.Cancel();
            if (disposing)
            {
                this._socket?.Dispose();
                this._tokenSource?.Dispose();
            }
            this._isDisposed = true;
        }
    }
}
