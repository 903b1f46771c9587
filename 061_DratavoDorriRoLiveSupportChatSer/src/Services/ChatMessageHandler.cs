/*
 * Receives chat, file-transfer and chat-archive requests from the internal message bus and answers
 * each one on the connection it came from. The constructor stores the services and registers one
 * subscription per request type. Each subscription checks authorization with OnUnauthorizedAsync
 * and runs its handler through TaskHelper.SafeOperation, with OnExceptionAsync as the error
 * callback. Most handlers first require a user ID on the connection, then delegate to a chat,
 * room, acknowledgement, attachment, archive or file-transfer service. They map a null or false
 * result to an error reply and a success to a reply that carries a response body or none.
 */
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Utils;
using TaskHelper = Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using MessageAckRequest = Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts.MessageAckRequest;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Tracing;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Host.Common.Services;

/// <summary>
/// Its handlers are private and are reached only through the subscriptions made in the constructor,
/// so the class does its work as soon as it is constructed.
/// </summary>
public class ChatMessageHandler
{
    private readonly ILogger<ChatMessageHandler> _logger;
    private readonly IChatRoomService _chatRoomService;
    private readonly IRoomServiceClient _roomServiceClient;
    private readonly IMessageAckService _messageAckService;
    private readonly IChatAttachmentDataProvider _attachmentDataProvider;
    private readonly IChatArchiveService _archiveService;
    private readonly IFileTransferService _fileTransferService;
    private readonly IMessageValidatorService _validatorService;
    /// <summary>
    /// The concurrency limit passed only to the room-history subscription; it is read once in
    /// SetupSubscriptions, so later configuration changes have no effect on a built instance.
    /// </summary>
    private readonly int _maxConcurrentChatGetRoomHistory;

    public ChatMessageHandler(
        ILogger<ChatMessageHandler> logger,
        IInternalMessagesService internalMessagesService,
        IChatRoomService chatRoomService,
        IRoomServiceClient roomServiceClient,
        IMessageAckService messageAckService,
        IChatAttachmentDataProvider chatAttachmentDataProvider,
        IChatArchiveService chatArchiveService,
        IFileTransferService fileTransferService,
        IMessageValidatorService validatorService,
        IOptions<ConnectionConfiguration> webSocketConnectionConfig)
    {
        _logger = logger;
        _chatRoomService = chatRoomService;
        _roomServiceClient = roomServiceClient;
        _messageAckService = messageAckService;
        _attachmentDataProvider = chatAttachmentDataProvider;
        _archiveService = chatArchiveService;
        _fileTransferService = fileTransferService;
        _validatorService = validatorService;
        // A null MaxConcurrentSignalingConnects falls back to 250; a configured value, including
        // zero, is used as is.
        _maxConcurrentChatGetRoomHistory = webSocketConnectionConfig.Value.MaxConcurrentSignalingConnects ?? 250;
        // Must run after every field is assigned, since SetupSubscriptions reads
        // _maxConcurrentChatGetRoomHistory directly while registering and the handlers read the
        // other fields when messages arrive.
        SetupSubscriptions(internalMessagesService);
    }

    private void SetupSubscriptions(IInternalMessagesService internalMessagesService)
    {
        // Every registration follows the same chain: authorize on the message's connection,
        // calling OnUnauthorizedAsync on refusal, then subscribe concurrently with the handler
        // wrapped so that OnExceptionAsync is its exception callback.
        internalMessagesService.On<ChatCreateRoomRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnCreateRoomRequest, OnExceptionAsync));

        internalMessagesService.On<ChatCloseRoomRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnCloseRoomRequest, OnExceptionAsync));

        // Subscribed by string key rather than by type because the request has no body; the
        // handler receives a ConnectionMessage<ContentLessMessage>. This is the only subscription
        // given an explicit concurrency limit.
        internalMessagesService.On("CHAT_GET_ROOM_HISTORY")
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnGetUserRoomHistoryRequest, OnExceptionAsync), _maxConcurrentChatGetRoomHistory);

        internalMessagesService.On<ChatGetRoomMessagesRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnGetRoomMessagesRequest, OnExceptionAsync));

        internalMessagesService.On<ChatInviteRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnInviteUserRequest, OnExceptionAsync));

        internalMessagesService.On<ChatJoinRoomRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnJoinRoomRequest, OnExceptionAsync));

        internalMessagesService.On<ChatMessageRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnSendMessageRequest, OnExceptionAsync));

        internalMessagesService.On<ChatMessageAckRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnMessageAckRequest, OnExceptionAsync));

        internalMessagesService.On<ChatTypingNotification>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnTypingNotification, OnExceptionAsync));

        // Upload new attachment to the server.
        internalMessagesService.On<FileUploadRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnChatUploadRequest, OnExceptionAsync));

        // Download attachment from the server.
        internalMessagesService.On<FileDownloadRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnChatDownloadRequest, OnExceptionAsync));

        // Cancel file transfer session.
        internalMessagesService.On<FileTransferCancelRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnCancelSessionRequest, OnExceptionAsync));

        // Get file transfer sessions.
        internalMessagesService.On("FILE_TRANSFER_SESSIONS")
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnGetFileTransferSessionsRequest, OnExceptionAsync));

        // Supporter get chat archive
        internalMessagesService.On<ChatArchiveGetAllRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnGetAllRoomsRequest, OnExceptionAsync));

        // The archive subscriptions answer only for the connection's own user ID, which is passed
        // to the archive service with each call.
        internalMessagesService.On<ChatArchiveGetRequest>()
            .Authorize(m => m.Connection, OnUnauthorizedAsync)
            .SubscribeAsyncConcurrent(m => TaskHelper.SafeOperation.ExecuteSafeAsync(m, OnGetRoomRequest, OnExceptionAsync));
    }

    private async Task OnCreateRoomRequest(ConnectionMessage<ChatCreateRoomRequest> request)
    {
        var userId = request.Connection.UserId;

        // A connection without a user ID gets 400 Bad Request here; the chat and archive handlers
        // below repeat this check, while the file-transfer handlers answer 403 with an error
        // payload instead.
        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var roomId = await _chatRoomService.CreateRoom(new CreateRoomRequest()
        {
            Constraints = request.Message.Body.Constraints
        }, userId.Value);

        // A null room ID from the room service is the only failure signal; the reason is not
        // passed on to the client.
        if (!roomId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var response = new ChatCreateRoomResponse()
        {
            RoomId = roomId.Value
        };

        await request.Connection.Reply(request.Message, response);
    }

    private async Task OnCloseRoomRequest(ConnectionMessage<ChatCloseRoomRequest> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        bool success = await _chatRoomService.CloseRoom(request.Message.Body.RoomId, userId.Value);

        if (!success)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        // A success reply to the original message without a response body; the client learns only
        // that the close succeeded.
        await request.Connection.Reply(request.Message.OriginalMessage);
    }

    private async Task OnGetUserRoomHistoryRequest(ConnectionMessage<ContentLessMessage> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        // The result is passed to the client unchanged, so an empty or null history is sent as is
        // rather than treated as an error.
        var roomHistories = await _chatRoomService.GetUserRoomHistory(userId.Value);
        var response = new ChatGetRoomHistoryResponse()
        {
            RoomHistory = roomHistories
        };

        await request.Connection.Reply(request.Message, response);
    }

    private async Task OnGetRoomMessagesRequest(ConnectionMessage<ChatGetRoomMessagesRequest> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var requestBody = request.Message.Body;
        // The client's body is copied into the service contract field by field, and the caller's
        // user ID is passed alongside rather than taken from the body.
        var chatMessages = await _chatRoomService.GetRoomMessages(new RoomMessagesHistoryRequest()
            {
                TargetId = requestBody.TargetId,
                MessageId = string.IsNullOrEmpty(requestBody.MessageId) ? null : Guid.Parse(requestBody.MessageId),
                BatchSize = requestBody.BatchSize,
                IsFetchingPastMessages = requestBody.IsFetchingPastMessages
            },
            userId.Value);

        var response = new ChatGetRoomMessagesResponse()
        {
            ChatMessages = chatMessages
        };

        await request.Connection.Reply(request.Message, response);
    }

    private async Task OnInviteUserRequest(ConnectionMessage<ChatInviteRequest> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var connection = request.Connection;
        var message = request.Message.Body;
        // The returned room ID can differ from message.RoomId, since the reply carries the value
        // the service returns; null means the invite was refused.
        var roomId = await _chatRoomService.AddUsers(new InviteUsersMessageRequest()
            {
                UserIds = message.UserIds,
                RoomId = message.RoomId,
                AddCaller = message.AddCaller,
                Constraints = message.Constraints
            },
            userId.Value);

        if (!roomId.HasValue)
        {
            await connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var response = new ChatInviteResponse()
        {
            RoomId = roomId.Value
        };

        await connection.Reply(request.Message, response);
    }

    private async Task OnJoinRoomRequest(ConnectionMessage<ChatJoinRoomRequest> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var connection = request.Connection;
        var joinRequest = request.Message.Body;

        // GetRoom is given a JoinGroupChatRequest with only the room ID; a null result covers both
        // a missing room and a refused caller, and both get 400.
        var roomInfo = await _chatRoomService.GetRoom(new JoinGroupChatRequest
        {
            RoomId = joinRequest.RoomId
        }, userId.Value);

        if (roomInfo is null)
        {
            await connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        // The response copies each field of the room info one by one, so a field added to the room
        // info reaches the client only if it is also copied here.
        var response = new ChatJoinRoomResponse
        {
            RoomId = roomInfo.RoomId,
            Name = roomInfo.Name,
            RoomType = roomInfo.RoomType,
            MessageInfo = roomInfo.MessageInfo,
            ChatMessages = roomInfo.ChatMessages,
            Participants = roomInfo.Participants,
            ChatRoomStatus = roomInfo.ChatRoomStatus,
            SupportChannel = roomInfo.SupportChannel
        };

        // The joiner is answered before SendUserJoinedChat runs, so the client has the room state
        // before the join notice goes out; if the notice throws, the success reply has already
        // been sent.
        await connection.Reply(request.Message, response);
        await _chatRoomService.SendUserJoinedChat(roomInfo.RoomId, userId.Value);
    }

    private async Task OnSendMessageRequest(ConnectionMessage<ChatMessageRequest> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        // The trace event fires before validation, so messages later rejected as invalid are
        // counted too; the user ID is passed still nullable, though it is known to have a value
        // here.
        TextChatEvents.TextMessageReceivedEvent(request.Message.Body.ChatMessage.RoomId, userId);

        var connection = request.Connection;
        var chatMessage = request.Message.Body.ChatMessage;
        var senderId = userId.Value;

        // Validation runs before SendMessage, so an invalid message never reaches the room service
        // and gets 400.
        if (!_validatorService.IsValid(chatMessage))
        {
            await connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var result = await _chatRoomService.SendMessage(chatMessage, senderId);
        if (!result)
        {
            await connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        await connection.Reply(request.Message.OriginalMessage);
    }

    private async Task OnMessageAckRequest(ConnectionMessage<ChatMessageAckRequest> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var connection = request.Connection;
        var ackRequest = request.Message.Body;
        var contract = new MessageAckRequest
        {
            MessageIds = ackRequest.MessageIds,
            MessageAckStatus = ackRequest.MessageAckStatus
        };
        // Unlike the other chat handlers, a failed acknowledgement answers 500 Internal Server
        // Error, not 400.
        var success = await _messageAckService.HandleMessageAcknowledgement(contract, userId.Value);
        if (!success)
        {
            await connection.ReplyError(request.Message, HttpCode.InternalServerError);
            return;
        }

        await connection.Reply(request.Message.OriginalMessage);
    }

    private async Task OnTypingNotification(ConnectionMessage<ChatTypingNotification> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var connection = request.Connection;
        var chatTypingRequest = request.Message.Body;
        // A new notification is built with only RoomId and Src copied, so any other field the
        // client set in the body is dropped before it is forwarded.
        var contract = new ChatTypingNotification
        {
            RoomId = chatTypingRequest.RoomId,
            Src = chatTypingRequest.Src
        };
        var success = await _chatRoomService.SendTypingNotification(contract, userId.Value);
        if (!success)
        {
            await connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        await connection.Reply(request.Message.OriginalMessage);
    }

    private async Task OnChatUploadRequest(ConnectionMessage<FileUploadRequest> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            // File-transfer errors carry a FileTransferFailedExceptionMessage with an error code
            // and text, so the client gets a reason and not only a status.
            var unidentifiedConnectionError = new FileTransferFailedExceptionMessage(ErrorCode.FileTransferFailed,
                "Connection is not identified (no user ID)");
            await request.Connection.ReplyError(request.Message, HttpCode.Forbidden, unidentifiedConnectionError);
            return;
        }

        var uploadRequest = request.Message.Body;
        // Room membership is checked here against the room service before any upload session is
        // opened; the download path does its checks through the attachment provider instead.
        var room = await _roomServiceClient.GetAsync(uploadRequest.RoomId);
        if (room == null)
        {
            var notFoundError = new FileTransferFailedExceptionMessage(ErrorCode.FileTransferFailed, "Room not found");
            await request.Connection.ReplyError(request.Message, HttpCode.NotFound, notFoundError);
            return;
        }

        // A room whose Participants list is null counts as having no participants, so the caller
        // is refused with 403.
        var isRoomParticipant = room.Participants != null && room.Participants.Any(p => p.UserId == userId.Value);
        if (!isRoomParticipant)
        {
            var notParticipantError = new FileTransferFailedExceptionMessage(ErrorCode.FileTransferFailed, "User is not in the room");
            await request.Connection.ReplyError(request.Message, HttpCode.Forbidden, notParticipantError);
            return;
        }

        try
        {
            // The callback picks the reply: a non-null response is sent as the reply body, while
            // null gets a 201 reply to the original message with an empty FileUploadResponse. Only
            // FileTransferFailedException is caught below; other exceptions leave this handler.
            await _fileTransferService.StartUploadSession(request.Connection, uploadRequest, async response =>
            {
                if (response is not null)
                {
                    await request.Connection.Reply(request.Message, response);
                }
                else
                {
                    await request.Connection.Reply(request.Message.OriginalMessage, 201, new FileUploadResponse());
                }
            });
        }
        catch (FileTransferFailedException e)
        {
            var fileTransferFailedMessage = new FileTransferFailedExceptionMessage(e.ErrorCode, e.Message);
            // The exception's own status, cast to int, becomes the reply status, and its error
            // code and text go into the payload.
            await request.Connection.ReplyError(request.Message, (int)e.Status, fileTransferFailedMessage);
        }
    }

    private async Task OnChatDownloadRequest(ConnectionMessage<FileDownloadRequest> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            var unidentifiedConnectionError = new FileTransferFailedExceptionMessage(ErrorCode.FileTransferFailed,
                "Connection is not identified (no user ID)");

            await request.Connection.ReplyError(request.Message, HttpCode.Forbidden, unidentifiedConnectionError);
            return;
        }

        var messageId = request.Message.Body.MessageId;
        // The provider returns either an attachment or an HTTP code explaining the refusal;
        // CancellationToken.None means the check cannot be cancelled from here.
        var (attachment, errorCode) = await _attachmentDataProvider.ValidateDownloadRequest(messageId, userId.Value, CancellationToken.None);
        if (attachment == null)
        {
            // Maps the refusal to a payload, for example NotFound becomes FileNotFound with
            // "Attachment not found" and Forbidden becomes FileTransferFailed. Any other code gets
            // ErrorCode.Unknown and a null message, and the code itself is still sent as the reply
            // status.
            var (code, message) = errorCode switch
            {
                HttpCode.NotFound => (ErrorCode.FileNotFound, "Attachment not found"), // Message/Attachment not found
                HttpCode.Forbidden => (ErrorCode.FileTransferFailed, "User is not room participant"), // User not a room participant
                _ => (ErrorCode.Unknown, (string)null)
            };

            var fileNotFoundOrGeneralFailureError = new FileTransferFailedExceptionMessage(code, message);
            await request.Connection.ReplyError(request.Message, errorCode, fileNotFoundOrGeneralFailureError);
            return;
        }

        try
        {
            // The session uses the room ID and model from the validated attachment, not values
            // from the client, and each response the service produces is sent as a reply to the
            // request.
            await _fileTransferService.StartDownloadSession(
                request.Connection,
                request.Message.Body,
                attachment.ToModel(),
                attachment.RoomId,
                response => request.Connection.Reply(request.Message, response));
        }
        catch (FileTransferFailedException e)
        {
            var fileTransferFailedMessage = new FileTransferFailedExceptionMessage(e.ErrorCode, e.Message);
            await request.Connection.ReplyError(request.Message, (int)e.Status, fileTransferFailedMessage);
        }
    }

    private async Task OnCancelSessionRequest(ConnectionMessage<FileTransferCancelRequest> request)
    {
        var userId = request.Connection.UserId;
        var connection = request.Connection;

        if (!userId.HasValue)
        {
            var unidentifiedConnectionError = new FileTransferFailedExceptionMessage(ErrorCode.FileTransferFailed,
                "Connection is not identified (no user ID)");
            await connection.ReplyError(request.Message, HttpCode.Forbidden, unidentifiedConnectionError);
            return;
        }

        try
        {
            // The success reply is sent only after CancelSession returns, so a thrown
            // FileTransferFailedException skips it and sends the error reply instead.
            await _fileTransferService.CancelSession(connection, request.Message.Body.Id);

            await connection.Reply(request.Message.OriginalMessage);
        }
        catch (FileTransferFailedException e)
        {
            var fileTransferFailedMessage = new FileTransferFailedExceptionMessage(e.ErrorCode, e.Message);
            await connection.ReplyError(request.Message, (int)e.Status, fileTransferFailedMessage);
        }
    }

    private async Task OnGetFileTransferSessionsRequest(ConnectionMessage<ContentLessMessage> request)
    {
        // Only device connections may list sessions; any other participant type gets 400. The
        // device ID is taken from the connection's user, not from the request.
        if (request.Connection.User.Type != ParticipantType.Device)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var deviceId = request.Connection.User.UserId;
        var response = await _fileTransferService.GetDeviceFileTransferSessions(deviceId);
        // A null result from the file-transfer service is reported as 400 rather than as an empty
        // list.
        if (response is null)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        await request.Connection.Reply(request.Message, response);
    }

    private async Task OnGetAllRoomsRequest(ConnectionMessage<ChatArchiveGetAllRequest> request)
    {
        var userId = request.Connection.UserId;

        if (!userId.HasValue)
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }

        var filters = request.Message.Body;
        // Skip and Take are passed to the archive service as the client sent them, with no range
        // check in this handler.
        var rooms = await _archiveService.GetAllRooms(userId.Value, filters.Skip, filters.Take);

        var response = new ChatArchiveGetAllResponse
        {
            Sessions = rooms
        };

        await request.Connection.Reply(request.Message, response);
    }

    private async Task OnGetRoomRequest(ConnectionMessage<ChatArchiveGetRequest> request)
    {
        var userId = request.Connection.UserId;
        var message = request.Message.Body;

        // A request that asks for neither room details nor messages is refused before the archive
        // is queried; for example GetRoomDetails=false and GetChatMessages=false gives 400, while
        // either flag true goes on.
        if (!userId.HasValue || (!message.GetRoomDetails && !message.GetChatMessages))
        {
            await request.Connection.ReplyError(request.Message, HttpCode.BadRequest);
            return;
        }
        
        var archiveResponse = await _archiveService.GetRoom(userId.Value, message.RoomId, message.GetRoomDetails, message.GetChatMessages);

        // A null archive result is answered as forbidden, so a missing room and a room the user
        // may not see get the same reply.
        if (archiveResponse is null)
        {
            await request.Connection.ReplyForbidden(request.Message);
            return;
        }

        await request.Connection.Reply(request.Message, archiveResponse);
    }

    private Task OnExceptionAsync<T>(ConnectionMessage<T> message, Exception exception)
        where T : RequestBody
    {
        // The log entry names this class, not the handler that failed; the exception itself
        // carries the detail.
        _logger.LogError(exception, @"Error on {HandlerName}", nameof(ChatMessageHandler));
        // UnauthorizedAccessException becomes an unauthorized reply; every other exception type
        // becomes 500 Internal Server Error.
        return exception is UnauthorizedAccessException
            ? message.Connection.ReplyUnauthorized<T>(message.Message)
            : message.Connection.ReplyError<T>(message.Message, HttpCode.InternalServerError);
    }

    private async Task OnUnauthorizedAsync<T>(ConnectionMessage<T> message)
        where T : RequestBody
    {
        // A refused authorization is turned into a new UnauthorizedAccessException so that it
        // takes the same path as a thrown one: it is logged as an error and answered as
        // unauthorized.
        await OnExceptionAsync(message, new UnauthorizedAccessException());
    }
}
