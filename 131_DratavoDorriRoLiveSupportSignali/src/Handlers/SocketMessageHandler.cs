/*
 * Routes traffic arriving on signaling sockets. Text frames are parsed as unified message headers,
 * SETUP frames create or rebind a connection, and each accepted message is passed to that
 * connection's own handler in the background. In binary frames the first byte picks a decoder for
 * file-transfer acknowledgements, data or negative acknowledgements, and the decoded fields go to
 * the file-transfer service. Messages the connection manager publishes as RequestBody are routed
 * separately to the internal messages service, with a bad-request reply when no handler takes
 * them. One semaphore bounds how many setups, and participant lookups by callback, run at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Tracing;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Utils;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

public class SocketMessageHandler : ISocketMessageHandler
{
    private readonly IConnectionManager _connectionManager;
    private readonly IInternalMessagesService _internalMessagesService;
    private readonly ILogger<SocketMessageHandler> _logger;
    /// <summary>
    /// Shared by SETUP handling and the callback form of GetConnectionsByParticipantId, so both
    /// compete for the same slots.
    /// </summary>
    private readonly SemaphoreSlim _setupSemaphore;
    private readonly ISignalingServerInfoProvider _signalingServerIdProvider;
    private readonly IFileTransferService _fileTransferService;

    public SocketMessageHandler(IConnectionManager webSocketConnectionManager,
        IInternalMessagesService internalMessagesService,
        ILogger<SocketMessageHandler> logger,
        IOptions<ConnectionConfiguration> webSocketConnectionConfig,
        ISignalingServerInfoProvider signalingServerIdProvider,
        IFileTransferService fileTransferService)
    {
        _connectionManager = webSocketConnectionManager;
        _internalMessagesService = internalMessagesService;
        _signalingServerIdProvider = signalingServerIdProvider;
        _fileTransferService = fileTransferService;
        _logger = logger;

        // With no configured limit, 250 setups may run at once. The same number is both the
        // initial and the maximum count, so releases can never raise the slots above it.
        var concurrency = webSocketConnectionConfig.Value.MaxConcurrentSignalingConnects ?? 250;
        _setupSemaphore = new SemaphoreSlim(concurrency, concurrency);

        // The subscription starts in the constructor, so messages published by the connection
        // manager are routed from the moment this handler exists.
        Subscribe();
    }

    public async Task<Result<ISignalingConnection, string>> OnReceive(
        ISignalingConnection? connection,
        string message,
        Func<bool, Task<SetupRequest>> onSetup)
    {
        // A frame that is not a valid header yields an error result with no ErrorResult text, so
        // the caller has nothing to send back.
        if (JsonHelper.TryDeserialize(message, out UnifiedMessageHeader? unifiedMessage) == false)
        {
            SocketMessageHandlerLog.LogFailedToDeserialize(_logger, message);
            return new Result<ISignalingConnection, string> { IsError = true };
        }

        if (unifiedMessage!.MessageName == "SETUP")
        {
            SignalingEvents.SignalingSetupPending();
            // Setup runs while holding a semaphore slot, and onSetup(true) supplies the socket and
            // user. An existing connection keeps its identity and only gets the new socket; the
            // old socket is disposed unless it is the same object. Otherwise a new connection is
            // added and authenticated.
            connection = await _setupSemaphore.LockAsync(async () =>
            {
                SignalingEvents.SignalingSetupProcessing();
                var setupRequest = await onSetup(true);
                if (connection is not null)
                {
                    if (connection.SocketWrapper != setupRequest.SocketWrapper)
                    {
                        ((IDisposable)connection.SocketWrapper)?.Dispose();
                    }

                    connection.SocketWrapper = setupRequest.SocketWrapper;
                    return connection;
                }

                return AddNewConnection(setupRequest.SocketWrapper, setupRequest.User);
            });
        }

        // Any non-SETUP message before a setup, or any message on a closed connection, gets a
        // serialized bad-request reply instead of being handled.
        if (connection is null || connection.IsClosed)
        {
            return ProduceBadRequestResult(unifiedMessage);
        }

        SocketMessageHandlerLog.LogReceivedMessage(_logger, connection.UserId, connection.ConnectionId, message);

        switch (unifiedMessage.MessageName)
        {
            case "SETUP":
            {
                // A reused connection may still be unauthenticated, since the rebind above only
                // swaps the socket; onSetup(false) then supplies the user.
                if (connection.IsAuthenticated == false)
                {
                    var setupRequest = await onSetup(false);
                    connection.AuthenticateConnection(setupRequest.User);
                }

                break;
            }
            case "TEARDOWN":
            {
                SignalingEvents.WebSocketConnectionClosedReceived();
                // The connection is removed as a normal closure, but the TEARDOWN message still
                // goes on to be recorded and handed to the connection below.
                await OnDisconnected(connection, true);
                break;
            }
        }

        if (unifiedMessage is not null)
        {
            var serverId = _signalingServerIdProvider.GetServerId();
            SignalingEvents.MessageReceived(unifiedMessage.MessageName,
                unifiedMessage.MessageType.ToString(),
                serverId,
                connection.UserId,
                connection.ConnectionId,
                message);
        }

        // The connection handles the message on a thread-pool task that is not awaited. The caller
        // gets the success result at once, and any failure in HandleMessage is not observed here.
        _ = Task.Run(async () =>
        {
            await connection.HandleMessage(unifiedMessage);
        });
        return new Result<ISignalingConnection, string> { SuccessResult = connection };
    }

    public async Task OnReceive(ISignalingConnection? connection, byte[]? message, int offset, int size)
    {
        // Size acts as the exclusive end index in the array, not as a length counted from offset:
        // with offset 4 and size 5, only the command byte at index 4 is present.
        if (message is { Length: >= 0 } && size >= offset + 1 && message.Length >= size) // at least one byte holds the command
        {
            // The post-increment leaves offset at the first payload byte, which is where each
            // decoder below starts reading.
            var messageType = (BinaryMessageType)message[offset++];
            switch (messageType)
            {
                case BinaryMessageType.FileAck:
                    // The connection is passed on with its null check suppressed; each decoder
                    // silently drops a frame whose fields cannot be read.
                    await HandleFileTransferAck(connection!, message, offset, size);
                    break;
                case BinaryMessageType.FileData:
                    await HandleFileTransferData(connection!, message, offset, size);
                    break;
                case BinaryMessageType.FileNack:
                    await HandleFileTransferNack(connection!, message, offset, size);
                    break;
                default:
                    _logger.LogError("Got binary message of unsupported message type: {MessageType}", messageType);
                    break;
            }
        }
    }

    private async Task HandleFileTransferAck(ISignalingConnection connection, byte[] message, int index, int size)
    {
        // The acknowledgement carries a session id followed by the last offset the peer received,
        // both read in that order from index.
        if (FileTransferSession.ReadGuid(message, ref index, size, out var transferSessionId) &&
            FileTransferSession.ReadLongInt(message, ref index, size, out var lastReceivedOffset))
        {
            await _fileTransferService.OnAckReceive(connection, transferSessionId, lastReceivedOffset);
        }
    }

    private async Task HandleFileTransferData(ISignalingConnection connection, byte[] message, int index, int size)
    {
        if (FileTransferSession.ReadGuid(message, ref index, size, out var transferSessionId) &&
            FileTransferSession.ReadLongInt(message, ref index, size, out var offset))
        {
            // The whole array is handed over with index already past the session id and offset, so
            // the payload is the bytes from index up to size.
            await _fileTransferService.OnDataReceive(connection, transferSessionId, offset, message, index, size);
        }
    }

    private async Task HandleFileTransferNack(ISignalingConnection connection, byte[] message, int index, int size)
    {
        if (FileTransferSession.ReadGuid(message, ref index, size, out var transferSessionId))
        {
            // Each missing offset takes eight bytes, and trailing bytes that do not fill a whole
            // entry are ignored; for example, 20 bytes left after the id give 2 offsets. If any
            // read fails, the whole Nack is dropped without reaching the service.
            var offsetCount = (size - index) / 8;
            var missingOffsets = new long[offsetCount];
            for (var i = 0; i < offsetCount; ++i)
            {
                if (FileTransferSession.ReadLongInt(message, ref index, size, out var missingOffset) == false)
                {
                    return;
                }

                missingOffsets[i] = missingOffset;
            }

            await _fileTransferService.OnNackReceive(connection, transferSessionId, missingOffsets);
        }
    }

    /// <summary>
    /// normalClosure defaults to false, so within this class only the TEARDOWN path reports a
    /// normal closure.
    /// </summary>
    public async Task OnDisconnected(ISignalingConnection connection, bool normalClosure = false)
    {
        await _connectionManager.RemoveConnection(connection, normalClosure);
    }

    public string GetSupportedSubProtocol() => "dratavo.rtc.signalling.v1";

    public IEnumerable<ISignalingConnection> GetConnectionsByParticipantId(Guid participantId) =>
         _connectionManager.GetByUserId(participantId);

    public async Task<IEnumerable<ISignalingConnection>> GetConnectionsByParticipantId(
        Func<Task<Guid>> getParticipantIdFunc)
    {
        // The participant id is produced while holding a setup slot, so the lookup waits behind
        // setups in progress and counts against the same limit.
        var participantId = await _setupSemaphore.LockAsync(getParticipantIdFunc);
        return _connectionManager.GetByUserId(participantId);
    }

    private ISignalingConnection AddNewConnection(ISocketServerWrapper webSocket, CommonUserEntity user)
    {
        // The new connection is authenticated right away with the user from the setup request, so
        // callers never see it unauthenticated.
        var newConnection = _connectionManager.AddSocket(webSocket);
        newConnection.AuthenticateConnection(user);
        return newConnection;
    }

    private void Subscribe()
    {
        // Only messages exposed as RequestBody are routed here. Each one is handled independently,
        // without waiting for the previous one to finish.
        _connectionManager.On<RequestBody>()
            .Subscribe((ConnectionMessage message) =>
            {
                // Failures while routing, also those of the returned task, are logged instead of
                // propagating, which would otherwise end the observable subscription.
                _ = SafeOperation.ExecuteSafeAsync(
                    operation: () => HandleMessage(message),
                    onError: ex =>
                    {
                        SocketMessageHandlerLog.LogErrorOnHandlingMessage(_logger, ex);
                    });
            });
    }

    private Task HandleMessage(ConnectionMessage connectionMessage)
    {
        var messageType = connectionMessage.Message.ObjectType;
        // Emit returning false means no handler took the message's object type. The sender then
        // gets a bad request naming that type.
        if (_internalMessagesService.Emit(connectionMessage, messageType) == false)
        {
            return connectionMessage.Connection.ReplyBadRequest(
                connectionMessage.Message.OriginalMessage,
                new ExceptionMessage { Details = $"No existing handler for {messageType}" });
        }

        return Task.CompletedTask;
    }

    private Result<ISignalingConnection, string> ProduceBadRequestResult(UnifiedMessageHeader? unifiedMessage)
    {
        // The reply reuses the request's id and name and carries the error code NoSuchUserID. The
        // header is treated as non-null, which holds because OnReceive returns early when parsing
        // fails.
        var errorMessage = MellerexMessageHelper.BuildBadRequestResponse(
            unifiedMessage!.Id,
            unifiedMessage.MessageName!,
            unifiedMessage.Dst,
            unifiedMessage.Src,
            "Bad request: Signaling connection missing.",
            ErrorCode.NoSuchUserID);

        return new Result<ISignalingConnection, string>
        {
            IsError = true,
            ErrorResult = JsonHelper.Serialize(errorMessage)
        };
    }
}
