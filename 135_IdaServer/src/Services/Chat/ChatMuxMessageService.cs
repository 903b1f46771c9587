/*
 * Carries chat signaling over device mux connections. Incoming messages for the chat destination
 * are resolved to a device and its chat participant, then handed to the signaling message handler
 * as text or binary. Replies go back through CommSocketServerWrapper, which packs outgoing content
 * into mux messages on the same connection. DeviceContext.ChatParticipantId is shared state: it is
 * filled the first time a participant is resolved and read later to find the device's signaling
 * connections. ListenToChatMuxMessage has to run first, because it registers both the message and
 * disconnect handlers.
 */
using Ida.Server;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.MobiControl.DeploymentServer.Processors;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Tracing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ida.Server.Services.Chat
{
    internal sealed class ChatMuxMessageService(
        ILogger<ChatMuxMessageService> logger,
        ISocketMessageHandler messageHandler,
        IParticipantService participantService) : IChatMuxMessageService
    {
        public void ListenToChatMuxMessage()
        {
            MuxMsgProcessor.Subscribe("net.dratavo.dorriro.chat", muxMsg => ProcessChatMuxMessage(muxMsg));

            DeviceContextManager.OnDeviceStatusChanged += (deviceContext, isConnected) =>
            {
                if (isConnected)
                {
                    return;
                }

                // The returned task is not awaited, so the status event does not wait for
                // disconnection handling; exceptions are caught and logged inside
                // OnConnectionClosed.
                OnConnectionClosed(deviceContext);
            };
        }

        public async Task OnConnectionClosed(DeviceContext context)
        {
            // The guard skips devices without a chat participant id, which also stops
            // GetSignalingConnection from creating a participant for a device that is leaving.
            if (context == null || !context.ChatParticipantId.HasValue)
            {
                return;
            }

            try
            {
                ISignalingConnection? signalingConnection = await GetSignalingConnection(context);
                // Only a signaling connection carried over this exact comm connection is dropped;
                // one bound to another connection of the same device is left alone.
                if (signalingConnection?.SocketWrapper is CommSocketServerWrapper commSocketServerWrapper &&
                    commSocketServerWrapper.Connection == context.Connection)
                {
                    SignalingEvents.WebSocketConnectionDropped();
                    messageHandler.OnDisconnected(signalingConnection, false);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error while handling disconnection for device: {DeviceId}", context.DeviceId);
            }
        }

        private async Task ProcessChatMuxMessage(MuxMsg muxMsg)
        {
            DeviceContext? deviceContext = DeviceContextManager.FromConnection(muxMsg.Connection);

            if (deviceContext == null)
            {
                return;
            }

            byte[] payload = muxMsg.Payload.ToArray();

            if (payload == null || payload.Length == 0)
            {
                return;
            }

            ISignalingConnection? signalingConnection = await GetSignalingConnection(deviceContext);

            // First byte is the payload type
            if (payload[0] == 66) // Binary type
            {
                await messageHandler.OnReceive(signalingConnection!, payload, 1, payload.Length);
                return;
            }

            // Any other first byte means the whole payload is UTF-8 text, with no byte stripped.
            string message = Encoding.UTF8.GetString(payload, 0, payload.Length);

            // The handler may call BuildSetupRequest to set up a connection, and an error result
            // is sent back to the device.
            Result<ISignalingConnection, string> outcome = await messageHandler.OnReceive(signalingConnection!, message, BuildSetupRequest);
            if (outcome.IsError && outcome.ErrorResult != null)
            {
                SendComm(deviceContext.Connection, outcome.ErrorResult);
            }

            return;

            // Returns the device's user and, when asked, a wrapper around its comm connection so
            // the handler can reply over mux. The elapsed milliseconds are reported only when a
            // wrapper was requested, and because this happens in finally they are reported even if
            // the participant lookup throws.
            async Task<SetupRequest> BuildSetupRequest(bool requiresSocketWrapper)
            {
                long startTimestamp = Environment.TickCount64;

                try
                {
                    CommonUserEntity user = await GetOrCreateDeviceParticipant(deviceContext.DeviceId);
                    user.SetOsId(deviceContext.OsId);

                    return new SetupRequest
                    {
                        User = user,
                        SocketWrapper = requiresSocketWrapper ? new CommSocketServerWrapper(deviceContext.Connection) : null
                    };
                }
                finally
                {
                    long endTimestamp = Environment.TickCount64;

                    if (requiresSocketWrapper)
                    {
                        SignalingEvents.WebSocketConnectionAccepted(endTimestamp - startTimestamp);
                    }
                }
            }
        }

        /// <summary>
        /// A known participant id fetches connections directly. Otherwise a factory is passed that
        /// resolves the participant and stores its id on the context through ??=, so later calls
        /// take the direct path. The result is the first open connection, or null.
        /// </summary>
        private async Task<ISignalingConnection?> GetSignalingConnection(DeviceContext deviceContext)
        {
            IEnumerable<ISignalingConnection>? connections = deviceContext.ChatParticipantId.HasValue
                ? messageHandler.GetConnectionsByParticipantId(deviceContext.ChatParticipantId.Value)
                : await messageHandler.GetConnectionsByParticipantId(async () =>
                    deviceContext.ChatParticipantId ??=
                        (await GetOrCreateDeviceParticipant(deviceContext.DeviceId)).UserId);
            return connections.FirstOrDefault(c => !c.IsClosed);
        }

        private async Task<CommonUserEntity> GetOrCreateDeviceParticipant(string deviceId)
        {
            // A null from the participant service becomes an InvalidOperationException, so callers
            // get either a user or an exception.
            return await participantService.GetOrCreateParticipantIdByExternalId(deviceId) ??
                   throw new InvalidOperationException("Failed to get or create participant by device id");
        }

        private static void SendComm(ICommConnection connection, string message)
        {
            // Text goes back on the chat destination with no type byte in front.
            MuxMsg reply = new() { Destination = "net.dratavo.dorriro.chat" };
            reply.AddBinaryPayload(Encoding.UTF8.GetBytes(message));
            connection.Send(reply);
        }
    }

    /// <summary>
    /// Adapts a mux comm connection to the wrapper that signaling writes to. Close and Dispose do
    /// nothing, cancellation tokens are ignored and send errors are swallowed, so every method
    /// returns a completed task.
    /// </summary>
    internal sealed class CommSocketServerWrapper(ICommConnection connection) : ISocketServerWrapper
    {
        public ICommConnection Connection { get; } = connection;

        public WebSocketState? State => GetState();

        public Task CloseAsync(WebSocketCloseStatus closeStatus = WebSocketCloseStatus.NormalClosure, string statusDescription = "Closed by the ConnectionManager", CancellationToken? cancellationToken = null)
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }

        public Task SendAsync(string content, CancellationToken? cancellationToken = null)
        {
            MuxMsg muxMsg = new() { Destination = "net.dratavo.dorriro.chat" };
            muxMsg.AddBinaryPayload(Encoding.UTF8.GetBytes(content));

            try
            {
                Connection.Send(muxMsg);
            }
            catch
            {
                // Ignore errors
            }

            return Task.CompletedTask;
        }

        public Task SendAsync(byte[] content, int offset, int count, CancellationToken? cancellationToken = null)
        {
            if (content == null)
            {
                return Task.CompletedTask;
            }

            // Binary content gets PayloadType 1 and a leading type byte, so ProcessChatMuxMessage
            // routes it to the binary overload; a null array sends nothing.
            MuxMsg muxMsg = new()
            {
                Destination = "net.dratavo.dorriro.chat",
                PayloadType = 1
            };
            muxMsg.Payload.WriteByte(66); // Binary type
            muxMsg.Payload.Write(content, offset, count);

            try
            {
                Connection.Send(muxMsg);
            }
            catch
            {
                // Ignore errors
            }

            return Task.CompletedTask;
        }

        private WebSocketState GetState()
        {
            // Only two states are reported: Closed when the data link is down, and Open otherwise.
            if (!Connection.DataLink.IsConnected)
            {
                return WebSocketState.Closed;
            }

            return WebSocketState.Open;
        }
    }
}
