/*
 * Registers handlers for chat, file-transfer and archive requests on an internal message service,
 * then answers each request on the connection it came from. The registrations run in the
 * constructor. Each one checks the message's connection through Authorize, with
 * HandleUnauthorizedAsync as the failure callback, and wraps its handler in ExecuteSafeAsync so
 * that thrown exceptions reach HandleExceptionAsync. Each handler reads the caller's user id from
 * the connection and hands the request body to one of the injected services. It then replies with
 * a result, an empty reply, or an error code: mostly 400, with 500 for a failed acknowledgement or
 * an exception, and forbidden for a missing archive room. The services sit in readonly fields that
 * all handlers share, and handlers may run concurrently, so per-request state stays in locals.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.ChatService.Entities.Contracts;
using Dratavo.Mellerex.ChatService.Entities.Interfaces;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using Dratavo.Mellerex.ChatService.Implementation.Tracing;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;
using Dratavo.Mellerex.Share.Model.UniversalMessages.FileTransfer;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.SignalingService.Common.Utils;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.ChatService.Host.Common.Services
{
    /// <summary>
    /// The class has no public methods beyond its constructor; building an instance subscribes the
    /// handlers, and its effect comes only through replies sent on request connections.
    /// </summary>
    public class ChatMessageHandler
    {
        private readonly ILogger<ChatMessageHandler> _logger;
        private readonly IChatRoomService _chatRoomService;
        private readonly IMessageAckService _messageAckService;
        private readonly IChatAttachmentDataProvider _chatAttachmentDataProvider;
        private readonly IChatArchiveService _chatArchiveService;
        private readonly IFileTransferService _fileTransferService;
        private readonly IMessageValidatorService _validatorService;
        /// <summary>
        /// Used only by the CHAT_GET_ROOM_HISTORY subscription; every other subscription calls
        /// SubscribeAsyncConcurrent without a limit argument.
        /// </summary>
        private readonly int _maxConcurrentSignalingConnects;
        /// <summary>
        /// internalMessagesService is used only to register handlers and is not kept in a field.
        /// </summary>
        public ChatMessageHandler(
            ILogger<ChatMessageHandler> logger,
            IInternalMessagesService internalMessagesService,
            IChatRoomService chatRoomService,
            IMessageAckService messageAckService,
            IChatAttachmentDataProvider chatAttachmentDataProvider,
            IChatArchiveService chatArchiveService,
            IFileTransferService fileTransferService,
            IMessageValidatorService validatorService,
            IOptions<ConnectionConfiguration> webSocketConnectionConfig)
        {
            _logger = logger;
            _chatRoomService = chatRoomService;
            _messageAckService = messageAckService;
            _chatAttachmentDataProvider = chatAttachmentDataProvider;
            _chatArchiveService = chatArchiveService;
            _fileTransferService = fileTransferService;
            _validatorService = validatorService;
            // Falls back to 250 when the configuration leaves MaxConcurrentSignalingConnects null,
            // so the history subscription always receives a number.
            _maxConcurrentSignalingConnects = webSocketConnectionConfig.Value.MaxConcurrentSignalingConnects ?? 250;
            // Registration comes after every field is assigned, so a message delivered as soon as
            // a subscription exists already finds its services set.
            RegisterMessageTypes(internalMessagesService);
        }

        private void RegisterMessageTypes(IInternalMessagesService internalMessagesService)
        {
            // Every registration below follows the same shape: the message's Connection is handed
            // to Authorize, and the body runs inside ExecuteSafeAsync. A handler exception
            // therefore becomes a logged error and a reply rather than escaping the subscription.
            internalMessagesService.On<ChatCreateRoomRequest>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    request => request.ExecuteSafeAsync(
                        HandleChatCreateRequest, (request, exception) => HandleExceptionAsync(request, exception)));

            internalMessagesService.On<ChatCloseRoomRequest>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    request => request.ExecuteSafeAsync(
                        HandleChatCloseRequest, (request, exception) => HandleExceptionAsync(request, exception)));

            // This subscription is keyed by a message name rather than a request type. Its handler
            // receives a ContentLessMessage, so the caller's user id alone selects the history. It
            // is also the only subscription given an explicit concurrency limit.
            internalMessagesService.On("CHAT_GET_ROOM_HISTORY")
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    request => request.ExecuteSafeAsync(
                        HandleUserGetChatHistoryRequest, (request, exception) => HandleExceptionAsync(request, exception)), _maxConcurrentSignalingConnects);

            internalMessagesService.On<ChatGetRoomMessagesRequest>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    request => request.ExecuteSafeAsync(
                        HandleGetRoomMessagesRequest, (request, exception) => HandleExceptionAsync(request, exception)));

            internalMessagesService.On<ChatInviteRequest>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    request => request.ExecuteSafeAsync(
                        HandleChatInviteRequest, (request, exception) => HandleExceptionAsync(request, exception)));

            internalMessagesService.On<ChatJoinRoomRequest>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    request => request.ExecuteSafeAsync(
                        HandleChatJoinRoomRequest, (request, exception) => HandleExceptionAsync(request, exception)));

            internalMessagesService.On<ChatMessageRequest>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    request => request.ExecuteSafeAsync(
                        HandleMessageRequest, (request, exception) => HandleExceptionAsync(request, exception)));

            internalMessagesService.On<ChatMessageAckRequest>()
               .Authorize(
                   message => message.Connection,
                   message => HandleUnauthorizedAsync(message))
               .SubscribeAsyncConcurrent(
                   request => request.ExecuteSafeAsync(
                       HandleMessageAcknowledgement, (request, exception) => HandleExceptionAsync(request, exception)));

            internalMessagesService.On<ChatTypingNotification>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    request => request.ExecuteSafeAsync(
                        HandleSendTypingStatusRequest, (request, exception) => HandleExceptionAsync(request, exception)));

            // The upload and download subscriptions use the same authorization and exception
            // wrapping as the chat messages; the transfer itself is handled by
            // IFileTransferService.
            internalMessagesService.On<FileUploadRequest>()
                    .Authorize(
                        message => message.Connection,
                        message => HandleUnauthorizedAsync(message))
                    .SubscribeAsyncConcurrent(
                        request => request.ExecuteSafeAsync(
                            HandleFileUploadRequestAsync, (request, exception) => HandleExceptionAsync(request, exception)));

            internalMessagesService.On<FileDownloadRequest>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    request => request.ExecuteSafeAsync(
                        HandleFileDownloadRequestAsync, (request, exception) => HandleExceptionAsync(request, exception)));

            // These lambdas name their parameter message instead of request; the error callback
            // still receives the wrapped request and the exception.
            internalMessagesService.On<ChatArchiveGetAllRequest>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    message => message.ExecuteSafeAsync(
                        HandleChatArchiveGetAllRequestAsync, (request, exception) => HandleExceptionAsync(request, exception)));

            internalMessagesService.On<ChatArchiveGetRequest>()
                .Authorize(
                    message => message.Connection,
                    message => HandleUnauthorizedAsync(message))
                .SubscribeAsyncConcurrent(
                    message => message.ExecuteSafeAsync(
                        HandleChatArchiveRequestAsync, (request, exception) => HandleExceptionAsync(request, exception)));
        }

        /// <summary>
        /// Replies with the new room id, or with 400 when the caller has no user id or the room
        /// service returns no id.
        /// </summary>
        private async Task HandleChatCreateRequest(ConnectionMessage<ChatCreateRoomRequest> request)
        {
            // UserId is nullable. Every handler begins by replying 400 and stopping when it is
            // null, so the service calls below always receive a concrete user id.
            var callerUserId = request.Connection.UserId;
            if (callerUserId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // Only Constraints is copied into the room request; the caller's id is passed
            // separately as the room's creator.
            var response = await _chatRoomService.CreateRoom(new CreateRoomRequest { Constraints = request.Message.Body.Constraints }, callerUserId.Value);
            if (response == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // RoomId takes response.Value, which is safe here because the null case returned
            // above.
            var chatMessageResponse = new ChatCreateRoomResponse
            {
                RoomId = response.Value
            };

            await request.Connection.Reply(request.Message, chatMessageResponse);
        }

        private async Task HandleChatCloseRequest(ConnectionMessage<ChatCloseRoomRequest> request)
        {
            var callerUserId = request.Connection.UserId;
            if (callerUserId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // CloseRoom reports success as a bool; false produces 400 with no further detail.
            var roomClosed = await _chatRoomService.CloseRoom(request.Message.Body.RoomId, callerUserId.Value);
            if (!roomClosed)
            {
                await request.Connection.ReplyError(request.Message, 400);
            }
            else
            {
                // Success is answered against OriginalMessage with a null body, the same empty
                // reply used by the send, acknowledgement and typing handlers.
                await request.Connection.Reply(request.Message.OriginalMessage, null);
            }
        }

        private async Task HandleUserGetChatHistoryRequest(ConnectionMessage<ContentLessMessage> request)
        {
            var callerUserId = request.Connection.UserId;
            if (callerUserId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // The result goes back as returned; there is no null check, so whatever
            // GetUserRoomHistory yields becomes RoomHistory.
            var roomHistory = await _chatRoomService.GetUserRoomHistory(callerUserId.Value);
            var response = new ChatGetRoomHistoryResponse()
            {
                RoomHistory = roomHistory
            };
            await request.Connection.Reply(request.Message, response);
        }

        /// <summary>
        /// Builds a paging query over a room's messages from the request body and replies with the
        /// resulting messages.
        /// </summary>
        private async Task HandleGetRoomMessagesRequest(ConnectionMessage<ChatGetRoomMessagesRequest> request)
        {
            var callerUserId = request.Connection.UserId;
            if (callerUserId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            var messageRequest = request.Message.Body;
            var roomMessagesHistoryRequest = new RoomMessagesHistoryRequest
            {
                TargetId = messageRequest.TargetId,
                MessageId = string.IsNullOrEmpty(messageRequest.MessageId)? null : Guid.Parse(messageRequest.MessageId),
                GroupType = messageRequest.GroupType,
                BatchSize = messageRequest.BatchSize,
                IsFetchingPastMessages = messageRequest.IsFetchingPastMessages
            };

            // BatchSize, GroupType and IsFetchingPastMessages pass through unchecked; any limits
            // on them are left to GetRoomMessages.
            var roomMessages = await _chatRoomService.GetRoomMessages(roomMessagesHistoryRequest, callerUserId.Value);
            var response = new ChatGetRoomMessagesResponse()
            {
                ChatMessages = roomMessages
            };
            await request.Connection.Reply(request.Message, response);
        }

        private async Task HandleChatInviteRequest(ConnectionMessage<ChatInviteRequest> request)
        {
            var callerUserId = request.Connection.UserId;
            if (callerUserId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            var invitationRequest = request.Message.Body;
            // Copies the invitation fields into the service contract. AddCaller decides whether
            // the caller joins the room as well as the listed users.
            var contract = new InviteUsersMessageRequest()
            {
                UserIds = invitationRequest.UserIds,
                RoomId = invitationRequest.RoomId,
                AddCaller = invitationRequest.AddCaller,
                Constraints = invitationRequest.Constraints
            };

            // AddUsers returns a nullable room id. It is null on failure, and otherwise it is the
            // room the users were added to, which the reply returns.
            var roomId = await _chatRoomService.AddUsers(contract, callerUserId.Value);
            if (roomId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            var response = new ChatInviteResponse
            {
                RoomId = roomId.Value
            };
            await request.Connection.Reply(request.Message, response);
        }

        private async Task HandleChatJoinRoomRequest(ConnectionMessage<ChatJoinRoomRequest> request)
        {
            var callerUserId = request.Connection.UserId;
            if (callerUserId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            var joinRequest = new JoinGroupChatRequest
            {
                RoomId = request.Message.Body.RoomId
            };

            // GetRoom serves as the access check: a null contract, which covers a room not found
            // or not allowed for this caller, ends in 400 before anything is sent to other
            // participants.
            var roomContract = await _chatRoomService.GetRoom(joinRequest, callerUserId.Value);
            if (roomContract == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // The reply copies the room contract field by field so the caller receives the room's
            // state, messages and participants in one response.
            var response = new ChatJoinRoomResponse
            {
                RoomId = roomContract.RoomId,
                Name = roomContract.Name,
                RoomType = roomContract.RoomType,
                MessageInfo = roomContract.MessageInfo,
                ChatMessages = roomContract.ChatMessages,
                Participants = roomContract.Participants,
                ChatRoomStatus = roomContract.ChatRoomStatus,
                SupportChannel = roomContract.SupportChannel
            };

            // The caller gets its room state before SendUserJoinedChat notifies the room. If that
            // notification throws, the success reply has already gone out and HandleExceptionAsync
            // sends a 500 reply as well.
            await request.Connection.Reply(request.Message, response);
            await _chatRoomService.SendUserJoinedChat(roomContract.RoomId, callerUserId.Value);
        }

        /// <summary>
        /// Checks a chat message and hands it to the room service for delivery, replying empty on
        /// success and 400 on any rejection.
        /// </summary>
        private async Task HandleMessageRequest(ConnectionMessage<ChatMessageRequest> request)
        {
            var userId = request.Connection.UserId;
            if (userId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // The tracing event is raised before validation, so rejected messages are recorded
            // too. A request whose ChatMessage is null throws here, and the exception path turns
            // that into a 500.
            TextChatEvents.TextMessageReceivedEvent(request.Message.Body.ChatMessage.RoomId, userId);

            var chatMessage = request.Message.Body.ChatMessage;
            // The validator runs before SendMessage, so invalid content never reaches the room
            // service and is answered with 400.
            if (!_validatorService.IsValid(chatMessage))
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            var messageSent = await _chatRoomService.SendMessage(chatMessage, userId.Value);
            if (!messageSent)
            {
                await request.Connection.ReplyError(request.Message, 400);
            }
            else
            {
                await request.Connection.Reply(request.Message.OriginalMessage, null);
            }
        }

        /// <summary>
        /// Forwards acknowledgement statuses for a set of message ids on behalf of the caller.
        /// </summary>
        private async Task HandleMessageAcknowledgement(ConnectionMessage<ChatMessageAckRequest> request)
        {
            var userId = request.Connection.UserId;
            if (userId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            var messageAckRequest = request.Message.Body;
            // The body is copied into MessageAckRequest, and the caller's id is passed so the
            // service can attribute the acknowledgements.
            var messageAcknowledged = await _messageAckService.HandleMessageAcknowledgement(new MessageAckRequest
            {
                MessageIds = messageAckRequest.MessageIds,
                MessageAckStatus = messageAckRequest.MessageAckStatus
            },
            userId.Value);
            
            if (!messageAcknowledged)
            {
                // A failed acknowledgement is answered with 500, not the 400 that the other
                // handlers send when a service declines.
                await request.Connection.ReplyError(request.Message, 500);
            }
            else
            {
                await request.Connection.Reply(request.Message.OriginalMessage, null);
            }
        }

        private async Task HandleSendTypingStatusRequest(ConnectionMessage<ChatTypingNotification> request)
        {
            var userId = request.Connection.UserId;
            if (userId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            var notificationRequest = request.Message.Body;

            // A new notification is built from Type, RoomId and Src alone, so any other property
            // set on the incoming body is not passed to the room service.
            var success = await _chatRoomService.SendTypingNotification(new ChatTypingNotification
            {
                Type = notificationRequest.Type,
                RoomId = notificationRequest.RoomId,
                Src = notificationRequest.Src
            }, userId.Value);
           
            if (!success)
            {
                await request.Connection.ReplyError(request.Message, 400);
            }
            else
            {
                await request.Connection.Reply(request.Message.OriginalMessage, null);
            }
        }

        /// <summary>
        /// Starts an upload session bound to the requesting connection; the session details
        /// returned by the transfer service form the reply.
        /// </summary>
        private async Task HandleFileUploadRequestAsync(ConnectionMessage<FileUploadRequest> request)
        {
            var userId = request.Connection.UserId;
            if (userId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // StartUploadSession is called synchronously and receives the connection itself, so
            // later transfer traffic can be tied to this client. A null result means the session
            // was refused and produces 400.
            var response = _fileTransferService.StartUploadSession(request.Connection, request.Message.Body);
            if (response == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            await request.Connection.Reply(request.Message, response);
        }

        /// <summary>
        /// Looks up the requested attachment before opening a download session, so an unknown id
        /// never reaches the transfer service.
        /// </summary>
        private async Task HandleFileDownloadRequestAsync(ConnectionMessage<FileDownloadRequest> request)
        {
            var userId = request.Connection.UserId;
            if (userId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            var attachmentId = request.Message.Body.AttachmentId;
            // GetAsync takes a collection, so the single id is wrapped in an array and the first
            // match taken. No match gives null and a 400.
            var attachment = (await _chatAttachmentDataProvider.GetAsync(new[] { attachmentId })).FirstOrDefault();
            if (attachment == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // The stored attachment is converted with ToModel and passed alongside the request, so
            // the session is built from stored attachment data together with the request body.
            var response = _fileTransferService.StartDownloadSession(request.Connection, request.Message.Body, attachment.ToModel());
            if (response == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            await request.Connection.Reply(request.Message, response);
        }

        /// <summary>
        /// Pages through the caller's archived rooms and replies with them as Sessions.
        /// </summary>
        private async Task HandleChatArchiveGetAllRequestAsync(ConnectionMessage<ChatArchiveGetAllRequest> request)
        {
            var userId = request.Connection.UserId;
            if (userId == null)
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // Skip and Take come straight from the body and are not checked here; any bounds
            // depend on GetAllRooms.
            var sessions = await _chatArchiveService.GetAllRooms(userId.Value, request.Message.Body.Skip, request.Message.Body.Take);
            var response = new ChatArchiveGetAllResponse()
            {
                Sessions = sessions
            };

            await request.Connection.Reply(request.Message, response);
        }

        /// <summary>
        /// Returns one archived room, with its details, its messages or both, as the request
        /// selects.
        /// </summary>
        private async Task HandleChatArchiveRequestAsync(ConnectionMessage<ChatArchiveGetRequest> request)
        {
            var userId = request.Connection.UserId;
            var archiveGetRequest = request.Message.Body;
            // At least one of the two flags must be set. With GetRoomDetails false and
            // GetChatMessages false there is nothing to return, so the request gets 400 before the
            // archive is queried.
            if (userId == null || (!archiveGetRequest.GetRoomDetails && !archiveGetRequest.GetChatMessages))
            {
                await request.Connection.ReplyError(request.Message, 400);
                return;
            }

            // Both flags are passed through, so the service returns only the parts the caller
            // asked for.
            var room = await _chatArchiveService.GetRoom(userId.Value, archiveGetRequest.RoomId, archiveGetRequest.GetRoomDetails, archiveGetRequest.GetChatMessages);
            if (room == null)
            {
                // A null room is answered as forbidden rather than 400, so an unknown room and one
                // the caller may not see get the same reply.
                await request.Connection.ReplyForbidden(request.Message);
                return;
            }

            // The room object from the archive service is sent directly as the reply body, with no
            // response wrapper.
            await request.Connection.Reply(request.Message, room);
        }

        /// <summary>
        /// Shared failure path for every subscription: it logs the exception, then replies
        /// unauthorized for UnauthorizedAccessException and 500 for anything else.
        /// </summary>
        private async Task HandleExceptionAsync<T>(ConnectionMessage<T> request, Exception exception) where T : RequestBody
        {
            // The log entry carries the class name, not the handler name, so the exception itself
            // is the only detail that tells handlers apart.
            _logger.LogError(exception, "Error on {HandlerName}", nameof(ChatMessageHandler));
            if (exception is UnauthorizedAccessException)
                await request.Connection.ReplyUnauthorized(request.Message);
            else
                await request.Connection.ReplyError(request.Message, 500);
        }

        /// <summary>
        /// Failed authorization is sent through the exception path with a newly created
        /// UnauthorizedAccessException. Rejected requests are therefore logged as errors and
        /// answered with ReplyUnauthorized.
        /// </summary>
        private async Task HandleUnauthorizedAsync<T>(ConnectionMessage<T> message) where T : RequestBody
        {
            await HandleExceptionAsync(message, new UnauthorizedAccessException());
        }
    }
}
