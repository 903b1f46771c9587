/*
 * Declares one signaling connection: its socket, its identity and state, its authentication, and
 * how it sends messages. Replies are tied to an incoming request header or message and come in ok,
 * not-found, unauthorized, forbidden, error and bad-request forms. Incoming traffic enters through
 * HandleMessage and HandleResponse and is exposed as the UnifiedMessages observable. Closing
 * raises the OnClose delegate, which returns a Task.
 */
using Dratavo.Mellerex.AccessControl;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Wrappers.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface ISignalingConnection
{
    /// <summary>
    /// ConnectionId has a setter, so code that keys maps on it must not cache the id before it is
    /// final.
    /// </summary>
    Guid ConnectionId { get; set; }
    /// <summary>
    /// The value is nullable, so it can be null, for example on a connection that has never
    /// received a message.
    /// </summary>
    long? LastMessageTimeInTicks { get; }

    ISocketServerWrapper SocketWrapper { get; set; }
    public bool HasKeepAliveRun { get; }
    public bool Online { get; set; }
    public bool IsAuthenticated { get; }
    public bool IsClosed { get; }
    Task<AccessControlResult> CheckAccess(string chatFeature);
    /// <summary>
    /// Handlers return a Task, so an implementation can await each subscriber during close.
    /// </summary>
    event OnCloseDelegate? OnClose;
    ValueTask CloseAsync();
    Guid? UserId { get; }
    CommonUserEntity User { get; }
    void HandleResponse(IUnifiedMessage unifiedMessage);
    IObservable<IUnifiedMessage> UnifiedMessages { get; }
    Task HandleMessage(UnifiedMessageHeader unifiedMessageHeader);
    Task Reply<TReq, TRes>(UnifiedMessage<TReq> requestMessage, TRes responseBody)
        where TReq : RequestBody
        where TRes : RequestBody;
    /// <summary>
    /// A default of null for T? is allowed only because RequestBody is a reference type; with no
    /// body, the reply carries the header alone.
    /// </summary>
    Task Reply<T>(UnifiedMessageHeader requestMessage, T? body = null)
        where T : RequestBody;
    Task ReplyNotFound<TReq>(UnifiedMessage<TReq> message)
        where TReq : RequestBody;
    Task ReplyUnauthorized<TReq, TRes>(UnifiedMessage<TReq> message, TRes body)
        where TReq : RequestBody
        where TRes : RequestBody;
    Task ReplyUnauthorized<TReq>(UnifiedMessage<TReq> message)
        where TReq : RequestBody;
    Task ReplyUnauthorized(UnifiedMessageHeader message);
    Task ReplyForbidden<TReq>(UnifiedMessage<TReq> message, UnauthorizedMessage? content = null)
        where TReq : RequestBody;
    /// <summary>
    /// status defaults to 500 and content to null, so the bare call sends a generic server error.
    /// </summary>
    Task ReplyError<TReq>(UnifiedMessage<TReq> message, int status = 500, ExceptionMessage? content = null)
        where TReq : RequestBody;
    Task ReplyError<TReq, TRes>(UnifiedMessage<TReq> message, TRes body, int status = 500)
        where TReq : RequestBody
        where TRes : RequestBody;
    Task ReplyError(UnifiedMessageHeader message);
    Task ReplyBadRequest<TReq, TError>(UnifiedMessage<TReq> message, TError exceptionMessage)
        where TReq : RequestBody
        where TError : ExceptionMessage;

    Task ReplyBadRequest(UnifiedMessageHeader message, ExceptionMessage exceptionMessage);
    Task Send(IUnifiedMessage message);
    /// <summary>
    /// dst is nullable, so a server request can be built with no destination id.
    /// </summary>
    UnifiedMessage<T> CreateServerRequest<T>(string messageName, Guid? dst, T body)
        where T : RequestBody;
    Task ForwardResponse<T>(UnifiedMessage<T> message, int? status = null, T? body = null)
        where T : RequestBody;
    /// <summary>
    /// Liveness is asynchronous, so checking it may involve a round trip rather than reading a
    /// flag.
    /// </summary>
    Task<bool> IsAlive();
    /// <summary>
    /// This takes the user entity that User later returns, and it is the only member here that can
    /// change IsAuthenticated.
    /// </summary>
    void AuthenticateConnection(CommonUserEntity user);
    public delegate Task OnCloseDelegate(ISignalingConnection connection);
}
