/*
 * Wraps one client WebSocket connection for the signaling service. Each incoming message header is
 * stamped with this server and connection as its source, validated and queued by message name.
 * PING, PONG and response messages are handled here, by replying or by settling pending requests
 * in the task completion repository; every other message is pushed to subscribers of
 * UnifiedMessages. Outgoing replies are built from the request: routing endpoints are cleared, the
 * status and Response type are set, and the result is serialized to JSON and sent only while the
 * socket is open. After CloseAsync, sends return false and the observable has completed.
 */
using System.Net.WebSockets;
using System.Reactive.Subjects;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.AccessControl;
using Dratavo.Mellerex.Share.Constants;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Utils.Json;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using Dratavo.Mellerex.Share.Wrappers.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Implementation.Tracing;
using static Dratavo.Mellerex.Share.Utils.TaskHelper.TaskExtensions;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers;

public class SignalingConnection : ISignalingConnection
{
    /// <summary>
    /// Backing subject for UnifiedMessages. CloseAsync completes it and then disposes it, so
    /// subscribers see OnCompleted once when the connection closes.
    /// </summary>
    private readonly Subject<IUnifiedMessage> _unifiedMessages = new();

    public Guid ConnectionId { get; set; }

    public ISocketServerWrapper? SocketWrapper { get; set; }

    //Connect check run
    public bool HasKeepAliveRun { get; private set; }

    public bool Online { get; set; }
    public bool IsClosed { get; private set; }

    public event ISignalingConnection.OnCloseDelegate? OnClose;
    /// <summary>
    /// Null until AuthenticateConnection sets User, and null again after CloseAsync clears User.
    /// Log calls fall back to ConnectionId in that case.
    /// </summary>
    public Guid? UserId => User?.UserId;
    public bool IsAuthenticated => IsLoggedIn();
    public CommonUserEntity? User { get; private set; }


    public IObservable<IUnifiedMessage> UnifiedMessages => _unifiedMessages;

    /// <summary>
    /// Milliseconds from Environment.TickCount64. It is updated only for messages that pass
    /// validation, before they wait for their turn in the queue.
    /// </summary>
    public long? LastMessageTimeInTicks { get; private set; }
    /// <summary>
    /// Pre-incremented in CreatePing, so the first keep-alive ping has id 2, the next 3, and so on.
    /// </summary>
    private int _ticktock = 1;
    /// <summary>
    /// Incremented atomically in CreateServerRequest, so the first server request gets id 1 and
    /// concurrent calls never share an id.
    /// </summary>
    private int _messageId;
    private readonly IMapper _mapper;
    private readonly ILogger _logger;
    private readonly ITaskQueueOrderer _messageQueueOrderer;
    private readonly IUnifiedMessageProcessor _messageValidator;
    /// <summary>
    /// Value is in seconds and falls back to 5 when the configuration leaves it null. IsAlive
    /// multiplies it by 1000, so 5 becomes a 5000 ms wait.
    /// </summary>
    private readonly int _pongTimeout;
    private readonly ISignalingServerInfoProvider _signalingServerInfoProvider;
    private readonly IAccessControlService _accessControlService;
    private readonly ITaskCompletionRepository _taskCompletionRepository;

    public SignalingConnection(ILogger<SignalingConnection> logger, ITaskQueueOrderer messageQueueOrderer,
        IUnifiedMessageProcessor messageValidator, IMapper mapper,
        IOptions<ConnectionConfiguration> webSocketConnectionConfig,
        ISignalingServerInfoProvider signalingServerIdProvider, IAccessControlService accessContolService,
        ITaskCompletionRepository taskCompletionRepository)
    {
        // A fresh id per instance. It goes into the source endpoint of incoming messages, into
        // pending-request keys such as the ping key, and into logs.
        ConnectionId = Guid.NewGuid();
        _logger = logger;
        _messageQueueOrderer = messageQueueOrderer;
        _messageValidator = messageValidator;
        _mapper = mapper;
        _pongTimeout = webSocketConnectionConfig.Value.PongReplyTimeoutInSec ?? 5;
        _signalingServerInfoProvider = signalingServerIdProvider;
        _accessControlService = accessContolService;

        _taskCompletionRepository = taskCompletionRepository;
    }

    public async Task HandleMessage(UnifiedMessageHeader? unifiedMessageHeader)
    {
        // A null header is dropped silently, with no reply.
        if (unifiedMessageHeader is null)
        {
            return;
        }

        string? serverId = _signalingServerInfoProvider.GetServerId();
        // Replaces whatever source the client sent with this server, the current user and this
        // connection. Handlers and PONG replies therefore rely on this value and not on the
        // client's claim.
        unifiedMessageHeader.Src = new MessageEndPoint
        {
            Server = serverId,
            UserId = UserId,
            ConnectionId = ConnectionId
        };


        // On validation failure the client gets a 400. The request/response key is also handed to
        // HandleWaitingRequests with a null message, and the message is never published.
        if (!_messageValidator.ProcessMessage(unifiedMessageHeader, out IUnifiedMessage? unifiedMessage))
        {
            await ReplyBadRequest(unifiedMessageHeader,
                new ExceptionMessage { Details = "Invalid Request: Message validation failed." });
            _taskCompletionRepository.HandleWaitingRequests(
                TaskCompletionRepository.GetRequestRespondId(unifiedMessageHeader, ConnectionId), null, ConnectionId,
                this);
            return;
        }

        LastMessageTimeInTicks = Environment.TickCount64;
        // Waits on the orderer keyed by message name before any reserved-type handling or
        // publishing happens.
        await _messageQueueOrderer.WaitTurn(unifiedMessageHeader.MessageName);

        // A false result means the message was consumed here (PING, PONG or a response) and must
        // not reach subscribers.
        if (!await HandleReserveMessageTypes(unifiedMessage!))
        {
            return;
        }

        _unifiedMessages.OnNext(unifiedMessage!);
    }


    /// <summary>
    /// Access is checked against the current User, which is null before authentication or after
    /// close.
    /// </summary>
    public Task<AccessControlResult> CheckAccess(string chatFeature)
    {
        return _accessControlService.CheckAccess(User, chatFeature);
    }

    /// <summary>
    /// Both Reply overloads send status 200. They do nothing for generic messages that are not
    /// requests.
    /// </summary>
    public async Task Reply<TReq, TRes>(UnifiedMessage<TReq> requestMessage, TRes responseBody)
        where TReq : RequestBody
        where TRes : RequestBody
    {
        await SendResponseMessage(requestMessage, 200, responseBody);
    }

    /// <summary>
    /// The body defaults to null, which is serialized as the response body of the header-only
    /// reply.
    /// </summary>
    public async Task Reply<T>(UnifiedMessageHeader requestMessage, T body = null)
        where T : RequestBody
    {
        await SendResponseMessage(requestMessage, 200, body);
    }

    public async Task ReplyNotFound<TReq>(UnifiedMessage<TReq> requestMessage) where TReq : RequestBody
    {
        var notFoundResponse = new ExceptionMessage("Not found");
        await SendResponseMessage(requestMessage, 404, notFoundResponse);
    }

    public async Task ReplyUnauthorized<TReq, TRes>(UnifiedMessage<TReq> message, TRes body)
        where TReq : RequestBody
        where TRes : RequestBody
    {
        _logger.LogUnauthorizedMessage(LogLevel.Warning, UserId ?? ConnectionId);
        await SendResponseMessage(message, 401, body);
    }

    public async Task ReplyUnauthorized<TReq>(UnifiedMessage<TReq> message) where TReq : RequestBody
    {
        _logger.LogUnauthorizedMessage(LogLevel.Warning, UserId ?? ConnectionId);
        var unauthorizedResponse = new ExceptionMessage("Unauthorized user");
        await SendResponseMessage(message, 401, unauthorizedResponse);
    }


    public async Task ReplyUnauthorized(UnifiedMessageHeader message)
    {
        _logger.LogUnauthorizedMessage(LogLevel.Warning, UserId ?? ConnectionId);
        var unauthorizedResponse = new ExceptionMessage("Unauthorized user");
        await SendResponseMessage(message, 401, unauthorizedResponse);
    }

    /// <summary>
    /// Without content, a default UnauthorizedMessage is sent as the 403 body.
    /// </summary>
    public async Task ReplyForbidden<TReq>(UnifiedMessage<TReq> message, UnauthorizedMessage? content = null)
        where TReq : RequestBody
    {
        _logger.LogForbiddenMessage(LogLevel.Warning, UserId ?? ConnectionId);
        await SendResponseMessage(message, 403, content ?? new UnauthorizedMessage());
    }

    /// <summary>
    /// Callers may pass any status. Without content, the body is an ExceptionMessage reading
    /// "Internal Server Error".
    /// </summary>
    public async Task ReplyError<TReq>(UnifiedMessage<TReq> message, int status = 500, ExceptionMessage? content = null)
        where TReq : RequestBody
    {
        _logger.LogInternalServerError(UserId ?? ConnectionId, message.MessageName);
        content ??= new ExceptionMessage("Internal Server Error");
        await SendResponseMessage(message, status, content);
    }

    public async Task ReplyError<TReq, TRes>(UnifiedMessage<TReq> message, TRes? body, int status = 500)
        where TReq : RequestBody
        where TRes : RequestBody
    {
        _logger.LogErrorMessage(UserId ?? ConnectionId, status);
        await SendResponseMessage(message, status, body);
    }

    public async Task ReplyError(UnifiedMessageHeader message)
    {
        _logger.LogInternalServerError(UserId ?? ConnectionId, message.MessageName);
        var responseObject = new ExceptionMessage("Internal Server Error");
        await SendResponseMessage(message, 500, responseObject);
    }

    public async Task ReplyBadRequest<TReq, TError>(UnifiedMessage<TReq> message, TError exceptionMessage)
        where TReq : RequestBody
        where TError : ExceptionMessage
    {
        _logger.LogBadRequestMessage(UserId ?? ConnectionId, message.MessageName, exceptionMessage.Details);
        await SendResponseMessage(message, 400, exceptionMessage);
    }


    public async Task ReplyBadRequest(UnifiedMessageHeader message, ExceptionMessage exceptionMessage)
    {
        _logger.LogBadRequestMessage(UserId ?? ConnectionId, message.MessageName, exceptionMessage.Details);
        await SendResponseMessage(message, 400, exceptionMessage);
    }

    public async Task Send(IUnifiedMessage message)
    {
        await SendMessage(message);
    }

    /// <summary>
    /// Only messages already typed as Response are forwarded. Status and body are overwritten only
    /// when supplied, and SendMessage clears Dst before serializing.
    /// </summary>
    public async Task ForwardResponse<T>(UnifiedMessage<T> message, int? status = null, T? body = null)
        where T : RequestBody
    {
        if (message.MessageType != MessageType.Response)
        {
            return;
        }

        if (status.HasValue)
        {
            message.Status = status;
        }

        if (body != null)
        {
            message.Body = body;
        }

        await SendMessage(message);
    }

    public async Task<bool> IsAlive()
    {
        try
        {
            // Fails fast without pinging when the socket is missing, not Open, or already closed.
            if (SocketWrapper?.State != WebSocketState.Open || IsClosed)
            {
                return false;
            }

            var ping = CreatePing();
            // The key must match the one HandleReserveMessageTypes builds from a PONG: connection
            // id, original message id and name. For example, connection X with ping id 2 gives
            // "X_2_PONG".
            string pingPongId = $"{ConnectionId}_{ping.Id}_{"PONG"}";
            TaskCompletionSource<ConnectionMessage> pingPongTaskSource =
                _taskCompletionRepository.AddToRequestList<ContentLessMessage>(pingPongId, ping, ConnectionId);
            // A false result means the socket was closed or not open at send time, so no PONG will
            // come.
            bool result = await SendMessage(ping);
            if (!result)
            {
                return false;
            }

            // If the awaited result is null, ?.Message yields null and IsPongReceived fails. The
            // check also requires the socket to still be Open afterwards.
            var response = (await pingPongTaskSource.Task.WithTimeout(_pongTimeout * 1000))?.Message;
            return IsPongReceived(response) && SocketWrapper?.State == WebSocketState.Open;
        }
        catch (Exception e)
        {
            _logger.LogExceptionCheckingConnection(e);
            // On an exception, the result falls back to the socket's current Open state instead of
            // reporting the connection dead.
            return SocketWrapper?.State == WebSocketState.Open;
        }
        finally
        {
            // Runs on every path, including the early returns, so HasKeepAliveRun becomes true
            // after the first check of any outcome.
            SignalingEvents.ConnectCheckRun();
            HasKeepAliveRun = true;
        }
    }

    /// <summary>
    /// Builds a request with an empty source endpoint and dst as the destination. The id comes from
    /// the shared atomic counter.
    /// </summary>
    public UnifiedMessage<T> CreateServerRequest<T>(string messageName, Guid? dst, T body) where T : RequestBody
    {
        var result = MellerexMessageHelper.GetRequestMessage(
            messageName,
            Interlocked.Increment(ref _messageId),
            new MessageEndPoint(),
            new MessageEndPoint(dst),
            body);

        return result;
    }

    public async ValueTask CloseAsync()
    {
        // A second call after completion returns at once. IsClosed is only set at the very end.
        if (IsClosed)
        {
            return;
        }

        // OnClose handlers run first, while User, the observable and the socket are still intact.
        if (OnClose is not null)
        {
            await OnClose.Invoke(this);
        }

        _logger.LogClosingSocketConnection(LogLevel.Debug, UserId ?? ConnectionId);
        Online = false;
        _unifiedMessages.OnCompleted();
        // User is cleared only when a socket wrapper exists. The socket close handshake is awaited
        // for at most 5000 ms before the wrapper is disposed.
        if (SocketWrapper != null)
        {
            User = null;
            if (SocketWrapper.State == WebSocketState.Open)
            {
                await SocketWrapper.CloseAsync(WebSocketCloseStatus.NormalClosure,
                    "Closed by the ConnectionManager",
                    CancellationToken.None).WithTimeout(5000);
            }

            SocketWrapper.Dispose();
        }

        _unifiedMessages.Dispose();
        // SendMessage checks this flag, so every send after close returns false.
        IsClosed = true;
    }

    /// <summary>
    /// Setting User makes IsAuthenticated true and supplies UserId to later source endpoints and
    /// log entries.
    /// </summary>
    public void AuthenticateConnection(CommonUserEntity user)
    {
        User = user;
    }

    /// <summary>
    /// Settles a pending request from outside the receive path, using the same key as the response
    /// branch in HandleReserveMessageTypes.
    /// </summary>
    public void HandleResponse(IUnifiedMessage unifiedMessage)
    {
        _taskCompletionRepository.HandleWaitingRequests(
            TaskCompletionRepository.GetRequestRespondId(unifiedMessage, ConnectionId), unifiedMessage, ConnectionId,
            this);
    }

    private async Task SendResponseMessage<TReq, TRes>(UnifiedMessage<TReq> requestMessage, int status,
        TRes? responseBody = null)
        where TReq : RequestBody
        where TRes : RequestBody
    {
        // Replies are sent only to requests. Replying to a response or an event is a silent no-op.
        if (requestMessage.MessageType != MessageType.Request)
        {
            return;
        }

        var response = GetResponseMessage(requestMessage, responseBody, status);
        await SendMessage(response);
    }

    private UnifiedMessage<TRes> GetResponseMessage<TReq, TRes>(UnifiedMessage<TReq> source, TRes? responseBody,
        int status)
        where TReq : RequestBody
        where TRes : RequestBody
    {
        var response =
            _mapper.Map<UnifiedMessage<TRes>>(source); // to get the message name, id, src, dst from source message
        // Responses carry no source or destination. The client receives only the name, id, status,
        // type and body.
        RemoveRouteHints(response);
        response.Status = status;
        response.MessageType = MessageType.Response;
        response.Body = responseBody;
        return response;
    }

    /// <summary>
    /// The header variant changes the object returned by Clone and serializes the body to a JSON
    /// string, because the header's Body holds raw JSON.
    /// </summary>
    private UnifiedMessageHeader GetResponseMessage<T>(UnifiedMessageHeader source, T? responseBody, int status)
        where T : RequestBody
    {
        var response = InstantiationExtension.Clone(source);
        RemoveRouteHints(response);
        response.Status = status;
        response.MessageType = MessageType.Response;
        response.Body = responseBody.ToJson();
        return response;
    }

    /// <summary>
    /// Unlike the generic path, this overlay does not check that the source is a request. It raises
    /// MessageSent after sending, whatever SendMessage returned.
    /// </summary>
    private async Task SendResponseMessage<T>(UnifiedMessageHeader request, int status, T body = null)
        where T : RequestBody
    {
        var response = GetResponseMessage(request, body, status);
        string message = JsonHelper.Serialize(response);
        await SendMessage(message);
        SignalingEvents.MessageSent(response.MessageName, response.MessageType.ToString(),
            _signalingServerInfoProvider.GetServerId(),
            UserId, ConnectionId, message);
    }

    private async Task<bool> SendMessage<T>(UnifiedMessage<T> message)
        where T : RequestBody
    {
        // Dst is cleared on the caller's message object before serialization, so the outgoing JSON
        // has no destination. MessageSent fires before the send is attempted.
        message.Dst = null;
        string json = JsonHelper.Serialize(message);
        SignalingEvents.MessageSent(message.MessageName, message.MessageType.ToString(),
            _signalingServerInfoProvider.GetServerId(),
            UserId, ConnectionId, json);
        return await SendMessage(json);
    }

    private async Task<bool> SendMessage(IUnifiedMessage message)
    {
        message.Dst = null;
        string json = JsonHelper.Serialize(message);
        SignalingEvents.MessageSent(message.MessageName, message.MessageType.ToString(),
            _signalingServerInfoProvider.GetServerId(),
            UserId, ConnectionId, json);
        return await SendMessage(json);
    }

    private async Task<bool> SendMessage(string message)
    {
        // Expects SocketWrapper to be set on a connection that is not closed. It returns false
        // instead of sending when the connection is closed or the socket is not Open.
        if (IsClosed || SocketWrapper!.State != WebSocketState.Open)
        {
            return false;
        }

        _logger.LogSendingMessage(LogLevel.Debug, UserId, ConnectionId, message);
        await SocketWrapper.SendAsync(message);
        return true;
    }

    /// <summary>
    /// Returns true only for messages that are neither a PONG, a PING, nor any other response. Only
    /// those are published to subscribers.
    /// </summary>
    private async Task<bool> HandleReserveMessageTypes(IUnifiedMessage unifiedMessage)
    {
        if (IsPongReceived(unifiedMessage))
        {
            // Builds the same "{ConnectionId}_{id}_PONG" key that IsAlive registered, which
            // completes the waiting keep-alive check.
            _taskCompletionRepository.HandleWaitingRequests(
                $"{ConnectionId}_{unifiedMessage.OriginalMessage.Id}_{unifiedMessage.MessageName}",
                unifiedMessage, ConnectionId, this);
            return false;
        }

        if (IsPingReceived(unifiedMessage))
        {
            // The PONG is built from the ping's stamped Src and echoes the ping's id with status
            // 200, so the peer can match it to its own ping.
            var pongMessage = MellerexMessageHelper.GetContentLessResponseMessage("PONG", null, unifiedMessage.Src,
                unifiedMessage.OriginalMessage.Id, StatusCodes.Status200OK);
            await SendMessage(pongMessage);
            return false;
        }

        if (unifiedMessage.MessageType != MessageType.Response)
        {
            return true;
        }

        // Every other response settles the request waiting under its request/response key.
        _taskCompletionRepository.HandleWaitingRequests(
            TaskCompletionRepository.GetRequestRespondId(unifiedMessage, ConnectionId), unifiedMessage, ConnectionId,
            this);
        return false;
    }

    private UnifiedMessage<ContentLessMessage> CreatePing()
    {
        // The ping's source endpoint has an empty server string, with the current user and this
        // connection.
        var ping =
            MellerexMessageHelper.GetContentLessRequestMessage("PING",
                null,
                new MessageEndPoint(string.Empty, UserId, ConnectionId));
        ping.Id = ++_ticktock;
        return ping;
    }

    private static bool IsPongReceived(IUnifiedMessage? message)
    {
        // Matches only a ContentLessMessage body type named PONG with Response type. A null
        // message, or a PONG parsed into another body type, returns false.
        return message is UnifiedMessage<ContentLessMessage>
               {
                   MessageName: "PONG", MessageType: MessageType.Response
               };
    }

    private static bool IsPingReceived(IUnifiedMessage message)
    {
        // Requires a ContentLessMessage request named PING. A PING carrying a different body type
        // is published to subscribers like any other request.
        return message is UnifiedMessage<ContentLessMessage>
               {
                   MessageName: "PING", MessageType: MessageType.Request
               };
    }

    /// <summary>
    /// Both overloads clear Src and Dst so response messages carry no routing hints back to the
    /// client.
    /// </summary>
    private void RemoveRouteHints<T>(UnifiedMessage<T> responseMessage) where T : RequestBody
    {
        responseMessage.Dst = null;
        responseMessage.Src = null;
    }

    private void RemoveRouteHints(UnifiedMessageHeader responseMessage)
    {
        responseMessage.Dst = null;
        responseMessage.Src = null;
    }

    private bool IsLoggedIn()
    {
        return User != null;
    }
}
