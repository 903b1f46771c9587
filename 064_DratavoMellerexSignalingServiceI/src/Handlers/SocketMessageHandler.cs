/*
 * Routes text and binary frames that arrive on signaling connections. Text frames are parsed as a
 * unified message header. A SETUP message creates or rebinds a connection through a semaphore,
 * TEARDOWN removes the connection, and each accepted message is then handed to its connection on a
 * background task. Request bodies observed from the connection manager go to the internal messages
 * service, and the sender gets a bad-request reply when no handler takes the type. Binary frames
 * start with a one-byte type followed by a transfer id and numeric fields, and are passed to the
 * file transfer service as data, acknowledgements or negative acknowledgements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Model;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.FileTransfer;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.UnifiedMessagesBody;
using Dratavo.Mellerex.Share.Model.UniversalMessages.UnifiedMessagesBody.RequestBody;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Utils.Json;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using Dratavo.Mellerex.Share.Wrappers.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Implementation.Tracing;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers;

public class SocketMessageHandler : ISocketMessageHandler
{
    private readonly IConnectionManager _webSocketConnectionManager;
    private readonly IInternalMessagesService _internalMessagesService;
    private readonly ILogger<SocketMessageHandler> _logger;
    /// <summary>
    /// Shared by SETUP handling and by the callback form of GetConnectionsByParticipantId, so both
    /// compete for the same slots.
    /// </summary>
    private readonly SemaphoreSlim _connectionLock;
    private readonly ISignalingServerInfoProvider _signalingServerIdProvider;
    private readonly IFileTransferService _fileTransferService;

    public SocketMessageHandler(IConnectionManager webSocketConnectionManager,
        IInternalMessagesService internalMessagesService, ILogger<SocketMessageHandler> logger,
        IOptions<ConnectionConfiguration> webSocketConnectionConfig,
        ISignalingServerInfoProvider signalingServerIdProvider, IFileTransferService fileTransferService)
    {
        _webSocketConnectionManager = webSocketConnectionManager;
        _internalMessagesService = internalMessagesService;
        _signalingServerIdProvider = signalingServerIdProvider;
        _fileTransferService = fileTransferService;
        _logger = logger;
        // The initial and maximum counts are equal, so the semaphore starts full. With the setting
        // unset there are 250 slots.
        var maxConcurrent = webSocketConnectionConfig.Value.MaxConcurrentSignalingConnects ?? 250;
        _connectionLock = new SemaphoreSlim(maxConcurrent, maxConcurrent);
        // Subscribing in the constructor means request bodies from the connection manager are
        // routed for the whole lifetime of this handler.
        InitializeMessageBrokers();
    }

    public async Task OnDisconnected(ISignalingConnection connection, bool normalClosure = false)
    {
        await _webSocketConnectionManager.RemoveConnection(connection, normalClosure);
    }

    public string GetSupportedSubProtocol()
    {
        return "dratavo.rtc.signalling.v1";
    }

    public IEnumerable<ISignalingConnection> GetConnectionsByParticipantId(Guid participantId)
    {
        return _webSocketConnectionManager.GetByUserId(participantId);
    }

    public async Task<IEnumerable<ISignalingConnection>> GetConnectionsByParticipantId(
        Func<Task<Guid>> getParticipantIdFunc)
    {
        // The id callback runs via LockAsync on the connection semaphore. Only the lookup that
        // follows runs outside it.
        var participantId = await _connectionLock.LockAsync(getParticipantIdFunc);
        return _webSocketConnectionManager.GetByUserId(participantId);
    }

    public async Task<Result<ISignalingConnection, string>> OnReceive(ISignalingConnection connection, string message,
        Func<bool, Task<SetupRequest>> onSetup)
    {
        // A frame that fails to parse yields an error result whose ErrorResult is left unset, so
        // the caller gets no reply text.
        switch (JsonHelper.TryDeserialize<UnifiedMessageHeader>(message, out var unifiedMessage))
        {
            case false:
                SocketMessageHandlerLog.LogFailedToDeserialize(_logger, message);
                return new Result<ISignalingConnection, string>
                {
                    IsError = true
                };
            // SETUP is resolved under the semaphore before anything else. onSetup(true) supplies
            // the socket and user. An existing connection keeps its identity and only swaps its
            // socket. The old socket is disposed only when it differs from the new one, so a
            // repeated SETUP on the same socket does not close it. Without an existing connection,
            // a new one is added and authenticated at once.
            case true when unifiedMessage.MessageName == "SETUP":
                SignalingEvents.SignalingSetupPending();
                connection = await _connectionLock.LockAsync(async () =>
                {
                    SignalingEvents.SignalingSetupProcessing();
                    var setupResult = await onSetup(true);
                    if (connection is not null)
                    {
                        if (connection.SocketWrapper != setupResult.SocketWrapper)
                        {
                            connection.SocketWrapper?.Dispose();
                        }

                        connection.SocketWrapper = setupResult.SocketWrapper;
                        return connection;
                    }

                    return AddConnection(setupResult.SocketWrapper, setupResult.User);
                });
                break;
        }

        // This case covers a non-SETUP frame that arrives before any SETUP, or one that arrives
        // after the connection closed. The caller receives a serialized bad-request response built
        // from the frame's own header.
        switch (connection is null || connection.IsClosed)
        {
            case true:
                return BuildContermissionResponse(unifiedMessage);
        }

        SocketMessageHandlerLog.LogReceivedMessage(_logger, connection.UserId, connection.ConnectionId, message);
        switch (unifiedMessage.MessageName)
        {
            // After the locked step, a newly added connection is already authenticated. A rebound
            // connection that has not been authenticated yet is authenticated here from a second
            // call with onSetup(false).
            case "SETUP":
            {
                if (!connection.IsAuthenticated)
                {
                    var setupResult = await onSetup(false);
                    connection.AuthenticateConnection(setupResult.User);
                }

                break;
            }
            // The connection is removed as a normal closure. The TEARDOWN frame is still recorded
            // and dispatched below.
            case "TEARDOWN":
                SignalingEvents.WebSocketConnectionClosedReceived();
                await OnDisconnected(connection, true);
                break;
        }

        if (unifiedMessage is not null)
        {
            // The received event carries the server id with the message name, type, user,
            // connection and raw text.
            var serverId = _signalingServerIdProvider.GetServerId();
            SignalingEvents.MessageReceived(unifiedMessage.MessageName, unifiedMessage.MessageType.ToString(), serverId,
                connection.UserId, connection.ConnectionId, message);
        }

        // Process events concurrently
        async Task ProcessUnifiedMessage()
        {
            await connection.HandleMessage(unifiedMessage);
        }

        // OnReceive returns before HandleMessage finishes, so the socket read loop is not held up
        // by message processing.
        _ = Task.Run(ProcessUnifiedMessage);
        return new Result<ISignalingConnection, string>(connection, null, false);
    }

    private ISignalingConnection AddConnection(ISocketServerWrapper webSocket, CommonUserEntity user)
    {
        var connection = _webSocketConnectionManager.AddSocket(webSocket);
        connection.AuthenticateConnection(user);
        return connection;
    }

    private void InitializeMessageBrokers()
    {
        // Each observed request body is emitted. If the returned task faults, a continuation that
        // runs only on fault logs its base exception. Exceptions passed to the second delegate of
        // ExecuteSafe are logged the same way.
        _webSocketConnectionManager.On<RequestBody>().Subscribe(connectionMessage => SafeOperation.ExecuteSafe(
            () =>
            {
                EmitMessageReceived(connectionMessage).ContinueWith(
                    t => SocketMessageHandlerLog.LogErrorOnHandlingMessage(_logger, t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);
            },
            ex => SocketMessageHandlerLog.LogErrorOnHandlingMessage(_logger, ex)
        ));
    }

    private Task EmitMessageReceived(ConnectionMessage message)
    {
        var type = message.Message.ObjectType;

        // Emit reports false when no handler accepts the object type. In that case a bad request
        // naming the type is sent back on the originating connection with its original message.
        if (_internalMessagesService.Emit(message, type))
        {
            return Task.CompletedTask;
        }

        var ex = new ExceptionMessage
        {
            Details = $"No existing handler for {type}"
        };
        return message.Connection.ReplyBadRequest(message.Message.OriginalMessage, ex);
    }

    public async Task OnReceive(ISignalingConnection connection, byte[] message, int offset, int size)
    {
        // size is the end index within the buffer, not a length counted from offset. With offset
        // 0, size 1 passes and holds just the type byte. size 0 is rejected, and so is a size
        // beyond the array length.
        if (message == null || size < offset + 1 || message.Length < size)
        {
            return;
        }

        // The first byte selects the frame kind. offset is advanced past it, so each handler
        // starts reading at the payload.
        var type = message[offset++];
        switch ((BinaryMessageType)type)
        {
            case BinaryMessageType.Data:
                {
                    await HandleDataMessage(connection, message, offset, size);
                    break;
                }
            case BinaryMessageType.Acknowledgement:
                {
                    await HandleAcknowledgementMessage(connection, message, offset, size);
                    break;
                }
            case BinaryMessageType.NegativeAcknowledgement:
                {
                    await HandleNegativeAcknowledgementMessage(connection, message, offset, size);
                    break;
                }
            default:
                {
                    // Unrecognised type bytes are logged and the frame is dropped.
                    _logger.LogError("Got binary message of unsupported message type: {MessageType}", (BinaryMessageType)type);
                }
                break;
        } 
    }

    private async Task HandleAcknowledgementMessage(ISignalingConnection connection, byte[] message, int offset, int size)
    {
        // Acknowledgement layout: transfer guid, then the acknowledged id. A short read at either
        // step drops the frame without any reply.
        if (!FileTransferSession.ReadGuid(message, ref offset, size, out var fileTransferGuid))
        {
            return;
        }

        if (!FileTransferSession.ReadUlong(message, ref offset, size, out var ackId))
        {
            return;
        }

        await _fileTransferService.OnAckReceive(connection, fileTransferGuid, ackId);
    }

    private async Task HandleNegativeAcknowledgementMessage(ISignalingConnection connection, byte[] message, int offset, int size)
    {
        if (!FileTransferSession.ReadGuid(message, ref offset, size, out var fileTransferGuid))
        {
            return;
        }

        // The gap count is the number of whole 8-byte values left before size. With 20 bytes left,
        // 2 gaps are read and the trailing 4 bytes are ignored.
        var noOfGaps = (size - offset) / 8;
        var gaps = new ulong[noOfGaps];
        for (int i = 0; i < noOfGaps; i++)
        {
            if (!FileTransferSession.ReadUlong(message, ref offset, size, out var gap))
            {
                return;
            }

            gaps[i] = gap;
        }

        await _fileTransferService.OnNackReceive(connection, fileTransferGuid, gaps);
    }

    private async Task HandleDataMessage(ISignalingConnection connection, byte[] message, int offset, int size)
    {
        // Data layout: transfer guid, then chunk id. The bytes from the advanced offset up to size
        // are handed on as the chunk payload.
        if (!FileTransferSession.ReadGuid(message, ref offset, size, out var fileTransferGuid))
        {
            return;
        }

        if (!FileTransferSession.ReadUlong(message, ref offset, size, out var chunkId))
        {
            return;
        }

        await _fileTransferService.OnDataReceive(connection, fileTransferGuid, chunkId, message, offset, size);
    }

    /// <summary>
    /// The error result carries the serialized response text so the caller can send it back. Its
    /// error code is ErrorCode.INCORRECT_CONTERMISSION.
    /// </summary>
    private static Result<ISignalingConnection, string> BuildContermissionResponse(UnifiedMessageHeader header)
    {
        var response = JsonHelper.Serialize(
            MellerexMessageHelper.BuildBadRequestResponse(
                header.Id,
                header.MessageName,
                header.Dst,
                header.Src,
                "Bad request: Signaling connection missing.",
                ErrorCode.INCORRECT_CONTERMISSION));

        return new Result<ISignalingConnection, string>
        {
            IsError = true,
            ErrorResult = response
        };
    }
}
