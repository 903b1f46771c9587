using System;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Comm;

namespace Dratavo.DorriRo.Tunnel.Service
{
    /// <summary>
    /// A terminal session: the browser's WebSocket is joined to the device channel, each received
    /// WebSocket message is written to the channel and each channel read goes back as a binary
    /// WebSocket message, until either side ends.
    /// </summary>
    public class WebSocketSession : Session
    {
        private const int BufferSize = 8192;

        public WebSocketSession(ISessionChannel channel, CancellationToken token)
            : base(channel, token)
        {
        }

        public override async Task Process(HttpListenerContext context)
        {
            WebSocket socket = null;
            try
            {
                // The channel is connected first, so a refusal can still be answered over HTTP.
                await _channel.ConnectAsync();
                socket = (await context.AcceptWebSocketAsync(null)).WebSocket;

                using var stop = CancellationTokenSource.CreateLinkedTokenSource(_token);
                var toDevice = RelayToDevice(socket, stop.Token);
                var toBrowser = RelayToBrowser(socket, stop.Token);
                await Task.WhenAny(toDevice, toBrowser);
                stop.Cancel();

                if (socket.State == WebSocketState.Open)
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error($"[Session {SessionId}]: {ex.Message}");
                if (socket == null)
                    Refuse(context, HttpStatusCode.Forbidden);
            }
            catch (Exception ex)
            {
                Log.Error($"[Session {SessionId}]: Terminal session failed: {ex}");
                if (socket == null)
                    Refuse(context, HttpStatusCode.BadGateway);
            }
            finally
            {
                _channel.Close();
                socket?.Dispose();
                Log.Debug($"[Session {SessionId}]: Terminal session ended.");
            }
        }

        private async Task RelayToDevice(WebSocket socket, CancellationToken token)
        {
            var buffer = new byte[BufferSize];
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, token);
                if (result.MessageType == WebSocketMessageType.Close)
                    return;

                await _channel.WriteAsync(buffer, 0, result.Count);
            }
        }

        private async Task RelayToBrowser(WebSocket socket, CancellationToken token)
        {
            var buffer = new byte[BufferSize];
            int count;
            while ((count = await _channel.ReadAsync(buffer, 0, buffer.Length)) > 0)
                await socket.SendAsync(new ArraySegment<byte>(buffer, 0, count), WebSocketMessageType.Binary, true, token);
        }

        private static void Refuse(HttpListenerContext context, HttpStatusCode status)
        {
            try
            {
                context.Response.StatusCode = (int)status;
                context.Response.Close();
            }
            catch (Exception)
            {
                // The browser may have gone already.
            }
        }
    }
}
