/*
 * Declares the hub that tracks signaling connections on this server and routes messages to them. A
 * socket enters through AddSocket, which returns its ISignalingConnection. MapToUser ties that
 * connection to a user Guid, and RemoveConnection or RemoveUserConnections take it out again;
 * UserLeft publishes ConnectionLeftEntity items. Requests return ConnectionMessage replies as a
 * Task or an IAsyncEnumerable, while events return nothing or a bool. Targets are named by
 * connection, by one or many user ids, by an asynchronous filter or by message type alone, and
 * ServerEndpoint and GetServerId identify this server.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface IConnectionManager
{
    IObservable<ConnectionLeftEntity> UserLeft { get; }
    MessageEndPoint ServerEndpoint { get; }
    IEnumerable<ISignalingConnection> GetByUserId(Guid userId);
    ISignalingConnection AddSocket(ISocketServerWrapper socket);
   /// <summary>
   /// normalClosure is false unless the caller passes true.
   /// </summary>
   Task RemoveConnection(ISignalingConnection connection, bool normalClosure = false);
    Task RemoveUserConnections(Guid userId);
    Task MapToUser(Guid userId, ISignalingConnection connection);
    /// <summary>
    /// Takes no message: the generic argument T alone picks which incoming ConnectionMessage stream
    /// is returned.
    /// </summary>
    IObservable<ConnectionMessage> On<T>() where T : RequestBody;
    IAsyncEnumerable<ConnectionMessage> SendRequestToUser<T>(UnifiedMessage<T> message) where T : RequestBody;
    /// <summary>
    /// Differs from SendRequestToConnection by taking an optional replacement body and a timeout in
    /// milliseconds that defaults to -1. The single Task result holds one reply.
    /// </summary>
    Task<ConnectionMessage> ForwardRequestToConnection<T>(UnifiedMessage<T> message, T body = default, int timeOutMillis = -1) where T : RequestBody;
    IAsyncEnumerable<ConnectionMessage> SendRequest<T>(UnifiedMessage<T> message) where T : RequestBody;
    Task<ConnectionMessage> SendRequestToConnection<T>(UnifiedMessage<T> request) where T : RequestBody;
    Task<bool> ForwardEventToPeerAsync<T>(UnifiedMessage<T> message, [MaybeNull] T body = default) where T : RequestBody;
    Task<bool> ForwardEventToPeerAsync<T>(UnifiedMessage<T> message, MessageEndPoint dst, [MaybeNull] T body = default) where T : RequestBody;
    Task SendEventToPeerAsyncByConnectionId<T>(string messageName, MessageEndPoint src, MessageEndPoint dst, T body)
        where T : RequestBody;
    Task SendEventToPeerAsyncByConnectionId<T>(UnifiedMessage<T> message) where T : RequestBody;
    /// <summary>
    /// excludeConnectionId, when given, names one connection Guid to leave out of the delivery.
    /// </summary>
    Task SendEventToPeerAsyncByUserId<T>(UnifiedMessage<T> message, Guid dst, [MaybeNull] T body = default, Guid? excludeConnectionId = default) where T : RequestBody;
    /// <summary>
    /// This overload takes no source endpoint; the next one takes src explicitly.
    /// </summary>
    Task SendEventToPeersAsyncByUserId<T>(string messageType, IEnumerable<Guid> userIds, [MaybeNull] T body = default, Guid? excludeConnectionId = default) where T : RequestBody;
    Task SendEventToPeersAsyncByUserId<T>(string messageType, IEnumerable<Guid> userIds, MessageEndPoint src, [MaybeNull] T body = default, Guid? excludeConnectionId = default) where T : RequestBody;
    Task SendEventToLocalPeersByConnectionIdAsync<T>(string messageType, IEnumerable<Guid> connectionIds,[MaybeNull] T body = default) where T : RequestBody;
    Task SendEventToLocalPeersAsync<T>(string messageType, [MaybeNull] T body = default) where T : RequestBody;
    /// <summary>
    /// filterFunc returns Task&lt;bool&gt;, so a filter can await a lookup before deciding whether
    /// a connection is included.
    /// </summary>
    Task SendEventToFilteredLocalPeersAsync<T>(string messageType, Func<ISignalingConnection, Task<bool>> filterFunc,[MaybeNull] T body = default) where T : RequestBody;
    Task SendEventToPeersAsync<T>(string messageType, [MaybeNull] T body = default) where T : RequestBody;
    Task SendEventToPeerAsyncByUserId<T>(string messageName, Guid? src, Guid dst, T body) where T : RequestBody;
    /// <summary>
    /// Returns a count for the user, while HasActiveConnections answers only yes or no.
    /// </summary>
    int GetOnlineConnectionNumber(Guid userId);

    bool HasActiveConnections(Guid userId);
    string GetServerId();

    Task<List<IUnifiedMessage>> GetRequestsByUserId(Guid userId);

}
