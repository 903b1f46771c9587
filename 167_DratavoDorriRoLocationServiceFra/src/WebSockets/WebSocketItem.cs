/*
 * Pairs a received message payload with its receive result, rebuilding the result so that its
 * Count matches the full payload.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.WebSockets;

namespace Dratavo.DorriRo.LocationService.Framework.Core.WebSockets;

[ExcludeFromCodeCoverage(Justification = "WebSocket manipulations are better tested by BDDs")]
public sealed record WebSocketItem
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly ArraySegment<byte> _content;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly WebSocketReceiveResult _receiveResult;

    public WebSocketItem(ArraySegment<byte> payload, WebSocketReceiveResult receiveResult)
    {
        _content = payload;
        // For a message joined from several fragments, Count becomes the total length rather than
        // the last fragment's count, and the type, end flag and close details are copied
        // unchanged.
        _receiveResult = new WebSocketReceiveResult(payload.Count, receiveResult.MessageType, receiveResult.EndOfMessage, receiveResult.CloseStatus, receiveResult.CloseStatusDescription);
    }

    public ArraySegment<byte> Payload => _content;
    public WebSocketReceiveResult ReceiveResult => _receiveResult;
}
