/*
 * Declares the contract for tracking and messaging signaling connections. Sockets enter through
 * AddSocket, are tied to a user id with MapToUser, and leave through RemoveConnection or
 * RemoveUserConnections. Incoming requests are exposed as observables keyed by body type through
 * On, and departures are exposed through UserLeft. Outgoing traffic comes in two kinds: requests,
 * which hand back ConnectionMessage replies as a task or an async stream, and events, which return
 * nothing or a bool. Every generic member constrains its payload to RequestBody.
 */
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Wrappers.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface IConnectionManager
{
    /// <summary>
    /// this is a public method to add a socket connection to the system. when a new client request connection to the service, after the websocket protocol handshake is done, this method get called to add the socket connection to the connection manager
    /// </summary>
    /// <param name="socket"></param>
    /// <returns></returns>
    ISignalingConnection AddSocket(ISocketServerWrapper socket);

    /// <summary>
    /// this is a public method to remove a socket connection and all its associated resources
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="normalClosure"></param>
    /// <returns></returns>
    Task RemoveConnection(ISignalingConnection connection, bool normalClosure = false);

    /// <summary>
    /// A user id alone selects what is removed, unlike RemoveConnection, which takes the connection
    /// object and a normalClosure flag.
    /// </summary>
    Task RemoveUserConnections(Guid userId);

    Task MapToUser(Guid userId, ISignalingConnection connection);

    /// <summary>
    /// T is used only as a type argument and no value of it is passed in, so subscribers receive
    /// the non-generic ConnectionMessage.
    /// </summary>
    IObservable<ConnectionMessage> On<T>()
        where T : RequestBody;

    IObservable<ConnectionLeftEntity> UserLeft { get; }

    MessageEndPoint ServerEndpoint { get; }

    /// <summary>
    /// The result is an IAsyncEnumerable, so callers can consume each reply as it arrives.
    /// </summary>
    IAsyncEnumerable<ConnectionMessage> SendRequestToUser<T>(UnifiedMessage<T> message)
        where T : RequestBody;

    /// <summary>
    /// This returns a single ConnectionMessage, unlike the streaming SendRequest overloads. A body
    /// can be supplied apart from the message, and timeOutMillis falls back to -1 when the caller
    /// gives none.
    /// </summary>
    Task<ConnectionMessage> ForwardRequestToConnection<T>(UnifiedMessage<T> message, T? body = default,
        int timeOutMillis = -1)
        where T : RequestBody;

    IAsyncEnumerable<ConnectionMessage> SendRequest<T>(UnifiedMessage<T> message)
        where T : RequestBody;

    Task<ConnectionMessage> SendRequestToConnection<T>(UnifiedMessage<T> request)
        where T : RequestBody;

    /// <summary>
    /// Only these two forwarding overloads report an outcome as a bool; the SendEvent methods
    /// return a plain Task.
    /// </summary>
    Task<bool> ForwardEventToPeerAsync<T>(UnifiedMessage<T> message,
        T? body = default)
        where T : RequestBody;

    Task<bool> ForwardEventToPeerAsync<T>(UnifiedMessage<T> message, MessageEndPoint dst, T? body = default)
        where T : RequestBody;

    Task SendEventToPeerAsyncByConnectionId<T>(string messageName, MessageEndPoint src, MessageEndPoint dst, T body)
        where T : RequestBody;

    Task SendEventToPeerAsyncByConnectionId<T>(UnifiedMessage<T> message)
        where T : RequestBody;

    /// <summary>
    /// When excludeConnectionId is set, that one connection is named as excluded from the user's
    /// recipients.
    /// </summary>
    Task SendEventToPeerAsyncByUserId<T>(UnifiedMessage<T> message, Guid dst, T? body = default,
        Guid? excludeConnectionId = null)
        where T : RequestBody;

    /// <summary>
    /// userIds is an IEnumerable, so it may be lazy or empty, and a caller should not assume it is
    /// enumerated only once.
    /// </summary>
    Task SendEventToPeersAsyncByUserId<T>(string messageType, IEnumerable<Guid> userIds, T? body = default,
        Guid? excludeConnectionId = null)
        where T : RequestBody;

    Task SendEventToPeersAsyncByUserId<T>(string messageType, IEnumerable<Guid> userIds, MessageEndPoint src,
        T? body = default, Guid? excludeConnectionId = null)
        where T : RequestBody;

    Task SendEventToLocalPeersByConnectionIdAsync<T>(string messageType, IEnumerable<Guid> connectionIds,
        T? body = default)
        where T : RequestBody;

    Task SendEventToLocalPeersAsync<T>(string messageType, T? body = default)
        where T : RequestBody;

    Task SendEventToFilteredLocalPeersAsync<T>(string messageType, Func<ISignalingConnection, Task<bool>> filterFunc,
        T? body = default)
        where T : RequestBody;

    Task SendEventToPeersAsync<T>(string messageType, T? body = default)
        where T : RequestBody;

    /// <summary>
    /// src is a nullable Guid, so a sender user id may be absent, while dst is always required.
    /// </summary>
    Task SendEventToPeerAsyncByUserId<T>(string messageName, Guid? src, Guid dst, T? body) where T : RequestBody;

    /// <summary>
    /// This is synchronous and returns a count, unlike HasActiveConnections, which gives only a yes
    /// or no for the same user.
    /// </summary>
    int GetOnlineConnectionNumber(Guid userId);

    bool HasActiveConnections(Guid userId);

    string GetServerId();

    IEnumerable<ISignalingConnection> GetByUserId(Guid userId);

    /// <summary>
    /// Pending requests come back as the non-generic IUnifiedMessage, so callers must inspect the
    /// type of each entry themselves.
    /// </summary>
    Task<List<IUnifiedMessage>> GetRequestsByUserId(Guid userId);
}
