/*
 * Wraps a server WebSocket. It sends strings as UTF-8 text frames and byte ranges as binary
 * frames, and it reads frames into a MemoryStream until end of message before passing the bytes
 * and total length to a callback. One cancellation token source, cancelled on disposal, ends
 * pending receives and any send that had no token of its own. Assembled bytes are valid only
 * during the callback, because the stream is cleared after each message.
 */
using System;
using System.Buffers;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Model.Wrappers
{
    public sealed class WebSocketServerWrapper : ISocketServerWrapper
    {
        // The comm library's frame cap; a file chunk is at most MaxChunkSize (1 MiB by default).
        // A longer message closes the socket instead of growing the buffer without end.
        private const int MaxMessageSize = 64 * 1024 * 1024;

        private readonly CancellationTokenSource _tokenSource = new();
        private readonly WebSocket? _socket;
        private bool _disposed;

        public WebSocketState? State => _socket?.State;
        private CancellationToken Token => _tokenSource.Token;

        public WebSocketServerWrapper(WebSocket socket)
        {
            _socket = socket;
        }

        public async Task SendAsync(string content, CancellationToken? cancellationToken = null)
        {
            // Falling back to the wrapper's token lets Dispose cancel an in-flight send.
            cancellationToken ??= Token;

            var resultToSend = new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(content));

            await _socket!.SendAsync(resultToSend, WebSocketMessageType.Text, endOfMessage: true,
                cancellationToken.Value);
        }

        public async Task SendAsync(byte[] content, int offset, int count, CancellationToken? cancellationToken = null)
        {
            cancellationToken ??= Token;

            await _socket!.SendAsync(new ArraySegment<byte>(content, offset, count),
                WebSocketMessageType.Binary,
                true,
                cancellationToken.Value);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public async Task ReceiveAsync(Func<ValueWebSocketReceiveResult, byte[], int, Task> handleMessage)
        {
            await using var stream = new MemoryStream();
            // A single rented buffer of at least 4096 bytes is reused for every frame read during
            // this loop.
            using var memoryOwner = MemoryPool<byte>.Shared.Rent(4096);
            while (_disposed == false && _socket!.State == WebSocketState.Open)
            {
                await ReceiveMessageAsync(stream, memoryOwner.Memory, handleMessage);
            }
        }

        public async Task CloseAsync(
            WebSocketCloseStatus closeStatus = WebSocketCloseStatus.NormalClosure,
            string statusDescription = "Closed by the ConnectionManager",
            CancellationToken? cancellationToken = null)
        {
            // Close uses no token, so cancelling the wrapper's token cannot abort the close frame.
            cancellationToken ??= CancellationToken.None;

            // Only the close frame is sent here; the peer's reply arrives later through the
            // receive loop as a Close message.
            await _socket!.CloseOutputAsync(closeStatus, statusDescription, cancellationToken.Value);
        }

        private async Task ReceiveMessageAsync(
            MemoryStream stream,
            Memory<byte> buffer,
            Func<ValueWebSocketReceiveResult, byte[], int, Task> handleMessage)
        {
            try
            {
                var totalReceived = 0;
                ValueWebSocketReceiveResult result;
                do
                {
                    // Each read fills at most the buffer's length. With a 4096-byte buffer, a
                    // 10,000-byte message takes three reads (4096, 4096 and 1808) appended to the
                    // stream.
                    result = await _socket!.ReceiveAsync(buffer, Token).ConfigureAwait(false);
                    await stream.WriteAsync(buffer.Slice(0, result.Count), Token);
                    totalReceived += result.Count;
                    // The check runs after appending, so the stream can briefly exceed the cap by
                    // up to one buffer. Returning skips the callback, and finally still clears the
                    // stream.
                    if (totalReceived > MaxMessageSize)
                    {
                        await _socket.CloseOutputAsync(WebSocketCloseStatus.MessageTooBig, "Message too big", Token).ConfigureAwait(false);
                        return;
                    }
                } while (result.EndOfMessage == false);

                // The callback receives the last read's result, and GetBuffer returns the stream's
                // whole underlying array, which can be longer than totalReceived.
                await handleMessage(result, stream.GetBuffer(), totalReceived);
            }
            catch (OperationCanceledException ex) when (_disposed || ex.CancellationToken == Token)
            {
                // Ignore when Exception is caused by pending task being cancelled by a dispose,
                // or cancellation requested externally by TokenSource.
            }
            finally
            {
                // SetLength(0) empties the stream but keeps its capacity for the next message.
                stream.SetLength(0);
            }
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Cancelling before disposing makes pending receives fail with the wrapper's token,
            // and the catch filter above swallows those failures.
            _tokenSource?.Cancel();

            if (disposing)
            {
                _socket?.Dispose();
                _tokenSource?.Dispose();
            }

            // This is set last, so repeated Dispose calls return early and the receive loop stops
            // on its next check.
            _disposed = true;
        }
    }
}
