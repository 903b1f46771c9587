/*
 * Turns a WebSocket into an async stream of whole messages. ReadItems reuses one receive buffer
 * and keeps calling ReadNextItem until the socket leaves the Open state, the token is cancelled,
 * or a Close frame arrives. ReadNextItem joins the fragments of one message into a single copied
 * payload.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;

namespace Dratavo.DorriRo.LocationService.Framework.Core.WebSockets;

[ExcludeFromCodeCoverage(Justification = "WebSocket manipulations are better tested by BDDs")]
public static class WebSocketExtensions
{
    private const int DefaultBufferSize = 1024;

    /// <summary>
    /// A handy helper to be used on the WebSocket class that added support for Async Streams
    /// </summary>
    public static async IAsyncEnumerable<WebSocketItem> ReadItems(this WebSocket socket, [EnumeratorCancellation] CancellationToken token = default, int bufferSize = 0)
    {
        // A size of zero or less falls back to 1024 bytes.
        bufferSize = bufferSize <= 0 ? DefaultBufferSize : bufferSize;
        ArraySegment<byte> buffer = WebSocket.CreateClientBuffer(bufferSize, bufferSize);
        while (socket.State == WebSocketState.Open && !token.IsCancellationRequested)
        {
            WebSocketItem? item = await ReadNextItem(socket, buffer, token);
            // A Close frame ends the stream and is not yielded.
            if (item.ReceiveResult.MessageType == WebSocketMessageType.Close)
            {
                break;
            }
            yield return item;
        }
    }

    private static async Task<WebSocketItem> ReadNextItem(WebSocket socket, ArraySegment<byte> buffer, CancellationToken token)
    {
        WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, token);
        if (result.EndOfMessage)
        {
            // A single-frame message is copied out of the shared buffer so the next receive cannot
            // overwrite it.
            return new WebSocketItem(new ArraySegment<byte>(buffer.Slice(0, result.Count).ToArray()), result);
        }

        // Later fragments are appended until EndOfMessage, and the result passed on is the one
        // from the last fragment.
        MemoryStream stream = new MemoryStream();
        using (stream)
        {
            await stream.WriteAsync(buffer.AsMemory(0, result.Count), token);
            do
            {
                result = await socket.ReceiveAsync(buffer, token);
                await stream.WriteAsync(buffer.AsMemory(0, result.Count), token);
            }
            while (!result.EndOfMessage);

            stream.Position = 0;
            return new WebSocketItem(new ArraySegment<byte>(stream.ToArray()), result);
        }
    }
}
