/*
 * Declares one client's signaling connection: its socket wrapper, identity, authentication and
 * liveness state, and the calls that answer, send and close. Incoming traffic is passed to
 * HandleMessage and HandleResponse, and UnifiedMessages exposes messages as an observable. Each
 * Reply variant takes the request it answers, some with an int status. Send writes any unified
 * message. AuthenticateConnection takes a CommonUserEntity, and OnClose lets other code react to
 * closure.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface ISignalingConnection
{
    Guid ConnectionId { get; set; }
    long? LastMessageTimeInTicks { get; }
    public ISocketServerWrapper SocketWrapper { get; set; }
    bool HasKeepAliveRun { get;  }
    bool Online { get; set; }
    bool IsAuthenticated { get;  }
    bool IsClosed { get; }
    /// <summary>
    /// Checks a chat feature name asynchronously and yields an AccessControlResult.
    /// </summary>
    Task<AccessControlResult> CheckAccess(string chatFeature);
    event OnCloseDelegate OnClose;
    ValueTask CloseAsync();
    Guid? UserId { get; }
    CommonUserEntity User { get; }
    void HandleResponse(IUnifiedMessage unifiedMessage);
    IObservable<IUnifiedMessage> UnifiedMessages { get; }
    Task HandleMessage(UnifiedMessageHeader unifiedMessageHeader);
    Task Reply<TReq, TRes>(UnifiedMessage<TReq> requestMessage, TRes responseBody) where TReq : RequestBody where TRes : RequestBody;
    Task Reply<T>(UnifiedMessageHeader requestMessage, T body = default) where T : RequestBody;
    /// <summary>
    /// Default interface method, so implementers need not write it: a bodiless reply is the generic
    /// Reply with ContentLessMessage and no body.
    /// </summary>
    Task Reply(UnifiedMessageHeader requestMessage) => Reply<ContentLessMessage>(requestMessage);
    Task Reply<T>(UnifiedMessageHeader requestMessage, int status, T body = default) where T : RequestBody;
    Task ReplyNotFound<TReq>(UnifiedMessage<TReq> message) where TReq : RequestBody;
    Task ReplyUnauthorized<TReq, TRes>(UnifiedMessage<TReq> message, TRes body) where TReq : RequestBody where TRes : RequestBody;
    Task ReplyUnauthorized<TReq>(UnifiedMessage<TReq> message) where TReq : RequestBody;
    Task ReplyUnauthorized(UnifiedMessageHeader message);
    Task ReplyForbidden<TReq>(UnifiedMessage<TReq> message, UnauthorizedMessage content=null) where TReq : RequestBody;
    /// <summary>
    /// Both generic ReplyError overloads default status to 500, the HTTP internal error code,
    /// unless the caller passes another.
    /// </summary>
    Task ReplyError<TReq>(UnifiedMessage<TReq> message, int status = 500, ExceptionMessage content = null) where TReq : RequestBody;
    Task ReplyError<TReq, TRes>(UnifiedMessage<TReq> message, TRes body, int status = 500) where TReq : RequestBody where TRes : RequestBody;
    Task ReplyError(UnifiedMessageHeader message);
    /// <summary>
    /// TError must derive from ExceptionMessage, so the bad-request body is always an exception
    /// message type.
    /// </summary>
    Task ReplyBadRequest<TReq, TError>(UnifiedMessage<TReq> message, TError exceptionMessage) where TReq : RequestBody where TError : ExceptionMessage;
    Task ReplyBadRequest(UnifiedMessageHeader message, ExceptionMessage exceptionMessage);

    Task Send(IUnifiedMessage message);

    /// <summary>
    /// dst is nullable, so a server request can be built without a destination Guid.
    /// </summary>
    UnifiedMessage<T> CreateServerRequest<T>(string messageName, Guid? dst, T body) where T : RequestBody;
    Task ForwardResponse<T>(UnifiedMessage<T> message, int? status = default, T body = default) where T : RequestBody;
    Task<bool> IsAlive();
    void AuthenticateConnection(CommonUserEntity user);

    /// <summary>
    /// Handlers return a Task; invoking a multicast event of this type directly yields only the
    /// last handler's Task.
    /// </summary>
    public delegate Task OnCloseDelegate(ISignalingConnection connection);
}
