/*
 * Wraps one WebSocket client connection of the signaling service. Each inbound header has its
 * source stamped with this server, user and connection, is validated, timestamped and ordered
 * through the task queue orderer, and is then either consumed internally (ping, pong and responses
 * that resolve pending requests) or pushed to subscribers of UnifiedMessages. Outbound traffic
 * from the Reply, Send and ForwardResponse methods is turned into responses with cleared
 * endpoints, serialized to JSON, traced as a sent-message event and written only while the socket
 * is open and the connection not closed. IsAlive runs a ping/pong round trip through the shared
 * task completion repository, and CloseAsync raises OnClose, completes the message stream and
 * disposes the socket.
 */
#region Usings

using AutoMapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Tracing;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers
{
    public class SignalingConnection(
        ILogger<SignalingConnection> logger,
        ITaskQueueOrderer messageQueueOrderer,
        IUnifiedMessageProcessor messageValidator,
        IMapper mapper,
        IOptions<ConnectionConfiguration> webSocketConnectionConfig,
        ISignalingServerInfoProvider signalingServerIdProvider,
        IAccessControlService accessContolService,
        ITaskCompletionRepository taskCompletionRepository)
        : ISignalingConnection
    {

        #region Private Properties

        /// <summary>
        /// Counter for server-initiated request ids; CreateServerRequest increments it atomically,
        /// so the first request gets id 1 and concurrent callers never share an id.
        /// </summary>
        private int _nextMessageId;
        private readonly IMapper _mapper = mapper;
        private readonly ILogger _logger = logger;
        private readonly ITaskQueueOrderer _messageQueueOrderer = messageQueueOrderer;
        private readonly IUnifiedMessageProcessor _messageValidator = messageValidator;
        /// <summary>
        /// Falls back to 5 seconds when the setting is null; IsAlive multiplies it by 1000, so 5
        /// becomes a 5000 ms wait for the pong.
        /// </summary>
        private readonly int _pongReplyTimeoutInSec = webSocketConnectionConfig.Value.PongReplyTimeoutInSec ?? 5;
        private readonly ISignalingServerInfoProvider _signalingServerIdProvider = signalingServerIdProvider;
        private readonly IAccessControlService _accessContolService = accessContolService;
        private readonly ITaskCompletionRepository _taskCompletionRepository = taskCompletionRepository;

        #endregion

        #region Public Properties

        /// <summary>
        /// A fresh random id per instance; it is part of every pending-request key built here, so a
        /// response can only resolve waits registered by this connection.
        /// </summary>
        public Guid ConnectionId { get; set; } = Guid.NewGuid();
        public ISocketServerWrapper SocketWrapper { get; set; }
        public bool HasKeepAliveRun { get; private set; }
        public bool Online { get; set; }
        public bool IsClosed { get; private set; }

        #endregion

        public event ISignalingConnection.OnCloseDelegate? OnClose;

        public Guid? UserId => User?.UserId;

        /// <summary>
        /// True once AuthenticateConnection has stored a non-null user; CloseAsync clears User
        /// again when a socket wrapper is present.
        /// </summary>
        public bool IsAuthenticated => IsAuthenticatedUser();
        public CommonUserEntity? User { get; private set; }

        /// <summary>
        /// Backs UnifiedMessages; only messages that OnUnifiedMessage does not consume are pushed,
        /// and CloseAsync completes and then disposes it.
        /// </summary>
        private readonly Subject<IUnifiedMessage> _observableOnMessageReceived = new Subject<IUnifiedMessage>();

        public IObservable<IUnifiedMessage> UnifiedMessages => _observableOnMessageReceived;
        /// <summary>
        /// Milliseconds from Environment.TickCount64 at the last message that passed validation;
        /// stays null until the first one.
        /// </summary>
        public long? LastMessageTimeInTicks { get; private set; } = null;
        /// <summary>
        /// Separate from _nextMessageId and pre-incremented in GetPingMessage, so the first ping
        /// carries Id 2.
        /// </summary>
        private int PingRequestId = 1;

        public async Task HandleMessage(UnifiedMessageHeader unifiedMessageHeader)
        {
            // A null header is dropped with no reply.
            if (unifiedMessageHeader is null)
            {
                return;
            }

            var serverid = _signalingServerIdProvider.GetServerId();
            // Whatever source the client sent is replaced before validation, so the source always
            // names this server, user and connection.
            unifiedMessageHeader.Src = new MessageEndPoint
            {
                Server = serverid,
                UserId = UserId,
                ConnectionId = ConnectionId
            };

            // On validation failure the client gets a 400, and a pending request with the matching
            // key is completed with null instead of a message.
            if (!_messageValidator.ProcessMessage(
                    unifiedMessageHeader, out var unifiedMessage))
            {
                await ReplyBadRequest(
                    unifiedMessageHeader,
                    new ExceptionMessage
                    {
                        Details = "Invalid Request: Message validation failed.",
                    });
                _taskCompletionRepository.HandleWaitingRequests(
                    TaskCompletionRepository.GetRequestRespondId(
                        unifiedMessageHeader, ConnectionId),
                    null,
                    ConnectionId,
                    this);
                return;
            }

            // Set only after validation succeeds, so rejected messages do not count as activity.
            LastMessageTimeInTicks = Environment.TickCount64;

            // Handling waits on the queue orderer, keyed by message name, before any internal
            // consumption or publishing.
            await _messageQueueOrderer.WaitTurn(
                unifiedMessageHeader.MessageName);

            // False means the message was consumed internally and must not reach subscribers.
            if (!await OnUnifiedMessage(unifiedMessage))
            {
                return;
            }

            _observableOnMessageReceived.OnNext(unifiedMessage);
        }

        private async Task<bool> OnUnifiedMessage(IUnifiedMessage unifiedMessage)
        {
            if (IsPongRequest(unifiedMessage))
            {
                // The key must match the one IsAlive registers: with connection id G and ping id 2
                // both build "G_2_PONG". OriginalMessage is assumed non-null here.
                _taskCompletionRepository.HandleWaitingRequests($"{ConnectionId}_{unifiedMessage.OriginalMessage!.Id}_{unifiedMessage.MessageName}", unifiedMessage, ConnectionId, this);
                return false;
            }

            else if (IsPingRequest(unifiedMessage))
            {
                // A client PING is answered with a content-less PONG carrying status 200 and the
                // same id, addressed back to the stamped source.
                var message = MellerexMessageHelper.GetContentLessResponseMessage(
                    "PONG",
                    null,
                    unifiedMessage.Src,
                        unifiedMessage.OriginalMessage!.Id,
                    Microsoft.AspNetCore.Http.StatusCodes.Status200OK);
                await TryToSend(message);
                return false;
            }
            else if (unifiedMessage.MessageType
                    == MessageType.Response)
            {
                // Any other response completes the pending server request whose key matches it.
                _taskCompletionRepository.HandleWaitingRequests(
                    TaskCompletionRepository.GetRequestRespondId(
                        unifiedMessage, ConnectionId),
                    unifiedMessage,
                    ConnectionId,
                    this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves a pending request the same way OnUnifiedMessage does for responses, but without
        /// source stamping, validation, ordering or updating LastMessageTimeInTicks.
        /// </summary>
        public void HandleResponse(IUnifiedMessage unifiedMessage)
        {
            _taskCompletionRepository.HandleWaitingRequests(
                TaskCompletionRepository.GetRequestRespondId(
                    unifiedMessage, ConnectionId),
                unifiedMessage,
                ConnectionId,
                this);
        }

        public Task<AccessControlResult?> CheckAccess(string chatFeature)
        {
            // User is passed with the null-forgiving operator, so this relies on the connection
            // being authenticated first; behaviour for an anonymous connection is left to the
            // access control service.
            return _accessContolService.CheckAccess(User!, chatFeature);
        }

        public async Task Reply<TReq, TRes>(UnifiedMessage<TReq> requestMessage,
            TRes responseBody)
            where TReq : RequestBody
            where TRes : RequestBody
        {
            // Typed requests go through the ReplyInternal overload that silently skips anything
            // that is not a request.
            await ReplyInternal(requestMessage, 200, responseBody);
        }

        public async Task Reply<T>(UnifiedMessageHeader requestMessage,
            T body = null!) where T : RequestBody
        {
            // The header overloads of Reply use the ReplyInternal variant that does not check the
            // message type.
            await ReplyInternal(requestMessage, 200, body);
        }

        public async Task Reply<T>(UnifiedMessageHeader requestMessage,
            int status,
            T body = null!) where T : RequestBody
        {
            await ReplyInternal(requestMessage, status, body);
        }

        public async Task ReplyNotFound<TReq>(UnifiedMessage<TReq> requestMessage)
            where TReq : RequestBody
        {
            var response = new ExceptionMessage(
                "Not found");
            await ReplyInternal(requestMessage, 404, response);
        }
        /// <summary>
        /// Each unauthorized reply logs the user id, or the connection id when no user is set, and
        /// answers with 401.
        /// </summary>
        public async Task ReplyUnauthorized<TReq,TRes>(UnifiedMessage<TReq> message,TRes body)
            where TReq : RequestBody
            where TRes:RequestBody
        {
            _logger.LogUnauthorizedMessage(LogLevel.Warning, UserId ?? ConnectionId);
            await ReplyInternal(message,401,body);
        }

        public async Task ReplyUnauthorized<TReq>(UnifiedMessage<TReq> message)
            where TReq : RequestBody
        {
            _logger.LogUnauthorizedMessage(LogLevel.Warning, UserId ?? ConnectionId);
            var errorResponse = new ExceptionMessage("Unauthorized user");
            await ReplyInternal(message, 401, errorResponse);
        }

        public async Task ReplyUnauthorized(UnifiedMessageHeader message)
        {
            _logger.LogUnauthorizedMessage(LogLevel.Warning,UserId ?? ConnectionId);
            var errorResponse = new ExceptionMessage("Unauthorized user");
            await ReplyInternal(message, 401, errorResponse);
        }

        public async Task ReplyForbidden<TReq>(UnifiedMessage<TReq> message,
            UnauthorizedMessage content = null!)
            where TReq : RequestBody
        {
            _logger.LogForbiddenMessage(LogLevel.Warning, UserId ?? ConnectionId);
            // Without content, the 403 reply carries an empty UnauthorizedMessage.
            await ReplyInternal(message, 403,
                content ?? new UnauthorizedMessage()); ;
        }

        public async Task ReplyError<TReq>(
            UnifiedMessage<TReq> message,
            int status = 500, ExceptionMessage content = null!)
            where TReq : RequestBody
        {
            _logger.LogInternalServerError(UserId ?? ConnectionId, message.MessageName);
            // Status defaults to 500 and the body to a generic internal-error message.
            content = content ?? new ExceptionMessage("Internal Server Error");
            await ReplyInternal(message,status, content);
        }

        public async Task ReplyError<TReq,TRes>(
            UnifiedMessage<TReq> message,
            TRes body, int status = 500)
            where TReq : RequestBody
            where TRes:RequestBody
        {
            _logger.LogErrorMessage(UserId ?? ConnectionId, status);
            await ReplyInternal(message, status, body);
        }

        public async Task ReplyError(
            UnifiedMessageHeader message)
        {
            _logger.LogInternalServerError(UserId ?? ConnectionId, message.MessageName);
            var content = new ExceptionMessage("Internal Server Error");
            await ReplyInternal(message, 500, content);
        }

        public async Task ReplyBadRequest<TReq, TError>(
            UnifiedMessage<TReq> message,
            TError exceptionMessage)
            where TReq : RequestBody
            where TError : ExceptionMessage
        {
            _logger.LogBadRequestMessage(UserId ?? ConnectionId, 
                message.MessageName,
                exceptionMessage.Details);
            // Logs the error details before sending a 400; like the other typed replies, nothing
            // is sent if the message is not a request.
            await ReplyInternal(message, 400, exceptionMessage);
        }
        public async Task ReplyBadRequest(
            UnifiedMessageHeader message,
            ExceptionMessage exceptionMessage)
        {
            _logger.LogBadRequestMessage(UserId ?? ConnectionId,
                message.MessageName,
                exceptionMessage.Details);
            await ReplyInternal(message, 400, exceptionMessage);
        }

        public async Task Send(IUnifiedMessage message)
        {
            // Goes through TryToSend, which clears the destination on the caller's message before
            // serializing it.
            await TryToSend(message);
        }

        public async Task ForwardResponse<T>(
           UnifiedMessage<T> message,
           int? status = default,
           T body = default!) where T : RequestBody
        {
            // Only responses are forwarded; any other type is ignored. A non-null status or body
            // overrides the one already in the message.
            if (message.MessageType != MessageType.Response)
            {
                return;
            }
            if (status is not null)
            {
                message.Status = status;
            }
            if (body is not null)
            {
                message.Body=body;
            }
            await TryToSend(message);
        }

        public async Task<bool> IsAlive()
        {
            try
            {

                // Without an open socket, or after closing, the check fails without sending a
                // ping.
                if (SocketWrapper?.State != WebSocketState.Open || IsClosed)
                {
                    return false;
                }
                var ping = GetPingMessage();
                var id = $"{ConnectionId}_{ping.Id}_PONG";
                // The pending entry is registered before sending, so a pong that arrives
                // immediately still finds its waiter.
                var pingPongTaskSource = _taskCompletionRepository.AddToRequestList(id, ping, ConnectionId);

                if (!await TryToSend(ping))
                {
                    return false;
                }

                var task = pingPongTaskSource.Task;
                // Waits at most _pongReplyTimeoutInSec seconds; if the wait throws, the catch
                // block decides the result.
                var response = await task.WithTimeout(_pongReplyTimeoutInSec * 1000);
                
                if (IsPongRequest(response?.Message))
                {
                    // Even after a valid pong the socket state is checked again, since it may have
                    // closed during the wait.
                    return SocketWrapper.State == WebSocketState.Open;
                }
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogExceptionCheckingConnection(ex);
                // A failure in the ping mechanics falls back to the socket state, so an open
                // socket is not reported dead just because the check threw.
                return SocketWrapper?.State == WebSocketState.Open;
            }
            finally
            {
                // The finally block traces the check and sets HasKeepAliveRun on every path,
                // including early returns.
                SignalingEvents.ConnectCheckRun();
                HasKeepAliveRun = true;
            }
        }

        public UnifiedMessage<T> CreateServerRequest<T>(string messageName, 
            Guid? dst,
            T body)
            where T : RequestBody
        {
            // The source endpoint is empty and the destination is built from dst; the id comes
            // from the atomic counter.
            return MellerexMessageHelper.GetRequestMessage(
                messageName,
                Interlocked.Increment(ref _nextMessageId),
                new MessageEndPoint(),
                new MessageEndPoint(dst),
                body);
        }

        public async ValueTask CloseAsync()
        {
            // Guards against a second close; IsClosed is set only after all cleanup steps finish.
            if (IsClosed)
            {
                return;
            }
            if (OnClose != null)
            {
                // Close handlers run first, while User, the socket and the message stream are
                // still intact.
                await OnClose(this);
            }
            _logger.LogClosingSocketConnection(LogLevel.Debug, UserId ?? ConnectionId);
            Online = false;
            // Subscribers are completed before the socket closes and the subject is disposed.
            _observableOnMessageReceived.OnCompleted();
            if (SocketWrapper != null)
            {
                // User is cleared only when a socket wrapper exists.
                User = null;
                if (SocketWrapper?.State
                    == WebSocketState.Open)
                {
                    // The close handshake is bounded to 5000 ms by WithTimeout.
                    await SocketWrapper.CloseAsync(WebSocketCloseStatus.NormalClosure,
                    "Closed by the ConnectionManager",
                    CancellationToken.None)
                    .WithTimeout(5000);
                }
                SocketWrapper.Dispose();
            }
            _observableOnMessageReceived.Dispose();
            IsClosed = true; ;
        }

        public void AuthenticateConnection(CommonUserEntity user)
        {
            User = user;
        }

        private async Task ReplyInternal<TReq, TRes>(UnifiedMessage<TReq> requestMessage,
            int status, TRes body = null!)
            where TReq : RequestBody
            where TRes : RequestBody
        {
            // Replying to anything other than a request is a no-op.
            if (requestMessage.MessageType != MessageType.Request)
            {
                return;
            }
            var res = GetResponse(requestMessage, body, status);
            await TryToSend(res);
        }

        private async Task ReplyInternal<T>(UnifiedMessageHeader request,
            int status, T body = null!) where T : RequestBody
        {
            var response = GetResponse(request, body, status);
            // This path serializes the response itself and uses the string overload, which traces
            // nothing, so the sent event is raised here after the send attempt, whether or not it
            // went out.
            var message = JsonHelper.Serialize(response);
            await TryToSend(message);
            SignalingEvents.MessageSent(response.MessageName,
                response.MessageType.ToString(),
                _signalingServerIdProvider.GetServerId(),
                UserId,
                ConnectionId,
                message);
        }

        private async Task<bool> TryToSend(string message)
        {
            // Sending is refused once closed or when the socket is missing or not open; callers
            // receive false instead of an exception.
            if (IsClosed || SocketWrapper?.State != WebSocketState.Open)
            {
                return false;
            }
            _logger.LogSendingMessage(LogLevel.Debug, UserId, ConnectionId,message);
            await SocketWrapper.SendAsync(message);
            return true;
        }

        private async Task<bool> TryToSend(IUnifiedMessage message)
        {
            // Destination is cleared on the caller's own message before serializing, so later
            // callers see it null.
            message.Dst = null;
            var jsonmessage = JsonHelper.Serialize(message);
            SignalingEvents.MessageSent(message.MessageName,
                message.MessageType.ToString(),
                _signalingServerIdProvider.GetServerId(), UserId, ConnectionId, jsonmessage);
            return await TryToSend(jsonmessage);
        }

        private async Task<bool> TryToSend<T>(UnifiedMessage<T> message) where T : RequestBody
        {
            message.Dst = null;
            var jsonMessage = JsonHelper.Serialize(message);
            SignalingEvents.MessageSent(
                    message.MessageName,
                    message.MessageType.ToString(),
                    _signalingServerIdProvider.GetServerId(),
                    UserId, ConnectionId, jsonMessage);
            return await TryToSend(jsonMessage);
        }

        private UnifiedMessage<TRes> GetResponse<TReq, TRes>(
            UnifiedMessage<TReq> request, TRes body, int status)
            where TReq : RequestBody
            where TRes : RequestBody
        {
            // AutoMapper copies the request into a new response of the body type; endpoints are
            // cleared and status, type and body set afterwards.
            var response = _mapper.Map<UnifiedMessage<TRes>>(request);
            SetEndPointNull(response);
            response.Status = status;
            response.MessageType = MessageType.Response;
            response.Body = body;
            return response;
        }

        private UnifiedMessageHeader GetResponse<T>(
            UnifiedMessageHeader request,T body, int status) where T : RequestBody
        {
            // The header variant clones the request and stores the body as a JSON string instead
            // of a typed object.
            var response = request.Clone();
            SetEndPointNull(response);
            response.Status = status;
            response.MessageType = MessageType.Response;
            response.Body = body.ToJson();
            return response;
        }

        private void SetEndPointNull<T>(UnifiedMessage<T> message)
            where T : RequestBody
        {
            message.Dst = null;
            message.Src = null;
        }

        private void SetEndPointNull(UnifiedMessageHeader message)
        {
            message.Dst = null;
            message.Src = null;
        }

        private bool IsAuthenticatedUser() => User is not null;

        private UnifiedMessage<ContentLessMessage> GetPingMessage()
        {
            var request = MellerexMessageHelper.
                GetContentLessRequestMessage("PING", null!
                , new MessageEndPoint(string.Empty, UserId, ConnectionId));
            // Overwrites the helper's id with the next ping counter value, which the pong must
            // echo to match the pending key.
            request.Id = ++PingRequestId;
            return request;
        }

        private static bool IsPongRequest(IUnifiedMessage? message)
        {
            // A PONG counts only as a response of the content-less type; a PONG sent as a request
            // does not match.
            return message is UnifiedMessage<ContentLessMessage> pongRequest &&
                    pongRequest.MessageName == "PONG" &&
                    pongRequest.MessageType == MessageType.Response;
        }

        private static bool IsPingRequest(IUnifiedMessage? message)
        {
            // Mirrors IsPongRequest: only a content-less PING sent as a request matches.
            return message is UnifiedMessage<ContentLessMessage> pingRequest &&
                    pingRequest.MessageName == "PING" &&
                    pingRequest.MessageType == MessageType.Request;
        }
    }
}
