/*
 * Tracks requests that are waiting for a reply. Each outstanding request gets a
 * TaskCompletionSource stored under a string key, made of a message id, the peer connection or
 * server, and a connection id. The message is also indexed under each connection involved. A reply
 * or cancel passed to HandleWaitingRequests removes those entries and completes the source with
 * the connection and message. A per-message or default timeout completes it with a Timeout error
 * instead, and CleanConnectionMessages completes every request indexed under a departing
 * connection with a TargetDisconnect error. A separate per-connection counter numbers requests the
 * server itself sends out.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

public class TaskCompletionRepository : ITaskCompletionRepository
{
    /// <summary>
    /// Default wait in seconds, used for any message whose name has no entry in _messageTimoutMap.
    /// </summary>
    private readonly int _timeout;
    /// <summary>
    /// Message name to timeout in seconds; an entry here overrides _timeout for that message name.
    /// </summary>
    private readonly Dictionary<string, int> _messageTimoutMap;
    /// <summary>
    /// Request key to its pending source; a key is present only while the request is waiting.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<ConnectionMessage>> _taskCompletionSourceDictionary = new();

    // Here is the dictionary connectionId --> <requestKey --> Message>
    private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, IUnifiedMessage>> _connectionMessageMappping = new();

    /// <summary>
    /// Keeps track of the last source request ID allocated for each of the connection
    /// </summary>
    private readonly Dictionary<Guid, int> _serverConnectionRequestIdMapping = new();


    public TaskCompletionRepository(IOptions<RequestTimeoutConfiguration> requestTimeoutConfiguration)
    {
        // With no options object at all, the default wait is 5 seconds.
        _timeout = requestTimeoutConfiguration?.Value.DefaultRequestTimeoutInSec ?? 5;

        _messageTimoutMap = requestTimeoutConfiguration?.Value.RequestTimeoutMap ?? [];
    }

    public void HandleWaitingRequests(
        string id,
        IUnifiedMessage unifiedMessage,
        Guid connectionId,
        ISignalingConnection? signalingConnection)
    {
        // An unknown key (already answered, timed out, cancelled or never added) is ignored, so
        // duplicate or late replies do nothing.
        if (!_taskCompletionSourceDictionary.TryGetValue(id, out var sourceDictionary))
        {
            return;
        }

        // Remove losers
        RemoveMessageFromMappingDictionary(connectionId, id);
        // The same key is also removed from the Src and Dst connections' maps, for whichever of
        // them differ from connectionId.
        RemoveMessageFromMappingDictionary(connectionId, unifiedMessage, id);

        // Removal happens before the result is set so that continuations running on completion
        // cannot find the request still pending. TrySetResult, as a timeout or a cancel for the
        // same request may complete it at the same moment.
        _taskCompletionSourceDictionary.TryRemove(id, out _);
        sourceDictionary.TrySetResult(new ConnectionMessage {Connection = signalingConnection, Message = unifiedMessage});
    }


    /// <summary>
    /// The key comes from the generic GetRequestRespondId, which throws for message types other
    /// than Request, Respond and CancelRequest.
    /// </summary>
    public TaskCompletionSource<ConnectionMessage> AddToRequestList<T>(UnifiedMessage<T> message, Guid connectionId)
        where T : RequestBody
    {
        return AddToRequestList(GetRequestRespondId(message, connectionId), message, connectionId);
    }

    public TaskCompletionSource<ConnectionMessage> AddToRequestList(IUnifiedMessage message, Guid connectionId)
    {
        return AddToRequestList(
            GetRequestRespondId(message, connectionId),
            message,
            connectionId);
    }

    public UnifiedMessage<T> ConvertToServerRequest<T>(
        UnifiedMessage<T> message,
        Guid connectionId)
        where T : RequestBody
    {
        ArgumentNullException.ThrowIfNull(message);

        int requestSequenceNumner;
        // The map is a plain Dictionary, so reads and writes share this lock to keep
        // read-increment-store per connection atomic.
        lock (_serverConnectionRequestIdMapping)
        {
            // Trace: the first call for a connection stores 1, the second finds 1 and stores 2.
            if (_serverConnectionRequestIdMapping.TryGetValue(connectionId, out requestSequenceNumner))
            {
                requestSequenceNumner++;
            }
            else
            {
                requestSequenceNumner = 1;
            }

            _serverConnectionRequestIdMapping[connectionId] = requestSequenceNumner;
        }

        // The stored value is the pre-increment number, while the message carries that number plus
        // one; a connection's first request goes out as 2, the next as 3. Interlocked here only
        // touches the local copy; the lock above is what keeps the shared map safe.
        return MellerexMessageHelper.GetRequestMessage<T>(
            message.MessageName,
            Interlocked.Increment(ref requestSequenceNumner),
            message.Src,
            message.Dst,
            message.Body);
    }

    /// <summary>
    /// After removal, the next ConvertToServerRequest for this connection starts again by storing
    /// 1.
    /// </summary>
    public void ClearServerConnectionRequestIdMapping(Guid connectionId)
    {
        lock (_serverConnectionRequestIdMapping)
        {
            _serverConnectionRequestIdMapping.Remove(connectionId);
        }
    }


    public TaskCompletionSource<ConnectionMessage> AddToRequestList<T>(
        string id,
        UnifiedMessage<T> message,
        Guid connectionId)
        where T : RequestBody
    {
        // The timeout is attached before the source is published, so every source handed out can
        // end by timing out.
        var completionSource = AddWithTimeout(id, message, connectionId, GetTimeout(message));
        // An existing source under the same key is replaced, so a reply completes only the most
        // recently added one.
        _taskCompletionSourceDictionary.AddOrUpdate(
            id,
            completionSource,
            (_, _) => completionSource);

        // Indexing under both the receiving connection and the Src connection lets either one's
        // CleanConnectionMessages fail the request; if both are the same connection, TryAdd keeps
        // the first entry.
        AddMessageToMappingDictionary(connectionId, id, message);
        if (message.Src?.ConnectionId != null)
        {
            AddMessageToMappingDictionary(message.Src.ConnectionId.Value, id, message);
        }

        return completionSource;
    }

    /// <summary>
    /// Unlike the generic overload, this one indexes the message only under connectionId; later
    /// removals for Src or Dst then find nothing and skip.
    /// </summary>
    private TaskCompletionSource<ConnectionMessage> AddToRequestList(string id, IUnifiedMessage message, Guid connectionId)
    {
        var completionSource = AddWithTimeout(id, message, connectionId, GetTimeout(message));
        _taskCompletionSourceDictionary.AddOrUpdate(
            id,
            completionSource,
            (_, _) => completionSource);

        AddMessageToMappingDictionary(connectionId, id, message);

        return completionSource;
    }


    /// <summary>
    /// Returns a collection of outstanding requests for a connection
    /// </summary>
    /// <param name="connectionId">Connection Id to retrieve requests for</param>
    /// <returns></returns>
    public IReadOnlyDictionary<string, IUnifiedMessage> GetPendingRequests(Guid connectionId)
    {
        // An unknown connection yields a new empty dictionary that is not stored; a known one
        // returns the live map, which keeps changing as requests finish.
        if (!_connectionMessageMappping.TryGetValue(connectionId, out var pendingMessageDictionary))
        {
            return new ConcurrentDictionary<string, IUnifiedMessage>();
        }

        return pendingMessageDictionary;
    }

    private void AddMessageToMappingDictionary(Guid connectionId, string id, IUnifiedMessage message)
    {
        // Shares its lock with the empty-map removal, so an entry is never put into an inner map
        // between its IsEmpty check and its removal.
        lock (_connectionMessageMappping)
        {
            _connectionMessageMappping.AddOrUpdate(
                connectionId,
                _ => new ConcurrentDictionary<string, IUnifiedMessage>([new KeyValuePair<string, IUnifiedMessage>(id, message)]),
                (_, value) =>
                {
                    // When the key is already present, the first message stays.
                    value.TryAdd(id, message);
                    return value;
                });
        }
    }

    private void RemoveMessageFromMappingDictionary(Guid connectionId, string id)
    {
        if (_connectionMessageMappping.TryGetValue(connectionId, out var connectionMessageDictionary))
        {
            connectionMessageDictionary.TryRemove(id, out _);

            // An emptied per-connection map is dropped so the outer dictionary does not grow with
            // every connection ever seen; under the lock, so no request is added to it meanwhile.
            lock (_connectionMessageMappping)
            {
                if (connectionMessageDictionary.IsEmpty)
                {
                    // Removal by key and value succeeds only if the connection still maps to this
                    // same inner dictionary, not to a newer one.
                    _connectionMessageMappping.TryRemove(KeyValuePair.Create(connectionId, connectionMessageDictionary));
                }
            }
        }
    }

    /// <summary>
    /// A null message removes nothing; a connection equal to connectionId is skipped because
    /// callers remove that one separately.
    /// </summary>
    private void RemoveMessageFromMappingDictionary(Guid connectionId, IUnifiedMessage? message, string requestId)
    {
        if (message != null)
        {
            if (message.Src is {ConnectionId: not null})
            {
                if (message.Src.ConnectionId.Value != connectionId)
                {
                    RemoveMessageFromMappingDictionary(message.Src.ConnectionId.Value, requestId);
                }
            }

            if (message.Dst is {ConnectionId: not null})
            {
                if (message.Dst.ConnectionId.Value != connectionId)
                {
                    RemoveMessageFromMappingDictionary(message.Dst.ConnectionId.Value, requestId);
                }
            }
        }
    }


    private TaskCompletionSource<ConnectionMessage> AddWithTimeout(
        string requestId,
        IUnifiedMessage message,
        Guid connectionId,
        TimeSpan seconds)
    {
        var completionSource = new TaskCompletionSource<ConnectionMessage>();

        // The continuation acts only when the awaited result is false and the source has not
        // already run to completion by another path.
        completionSource.Task.WithTimeout(seconds).ContinueWith(async hasFinishedTask =>
        {
            if (!await hasFinishedTask && (completionSource.Task.Status != TaskStatus.RanToCompletion))
            {
                if (_taskCompletionSourceDictionary.TryGetValue(requestId, out var messageSource))
                {
                    // The reference check stops a timeout from removing or failing a newer source
                    // that replaced this one under the same key.
                    if (messageSource == completionSource)
                    {
                        _taskCompletionSourceDictionary.TryRemove(requestId, out _);
                        completionSource.TrySetResult(
                            new ConnectionMessageError(null, ConnectionMessageErrorCodeEnum.Timeout));

                        // The entry added under the request's Src connection is cleaned too.
                        RemoveMessageFromMappingDictionary(connectionId, message, requestId);
                        RemoveMessageFromMappingDictionary(connectionId, requestId);
                    }
                }
            }
        });

        return completionSource;
    }

    private TimeSpan GetTimeout(IUnifiedMessage? message)
    {
        // Example: with a map of {"Ping": 10}, a message named "Ping" waits 10 seconds; any other
        // name, or an empty one, gets _timeout.
        if (!string.IsNullOrEmpty(message?.MessageName) && _messageTimoutMap.TryGetValue(message.MessageName, out var timeout))
        {
            return TimeSpan.FromSeconds(timeout);
        }

        return TimeSpan.FromSeconds(_timeout);
    }


    /// <summary>
    /// A Request is keyed as id, Src connection and connectionId. Example: id 7 from connection A,
    /// received on C, gives "7:A:C". With no Src connection the Src server name is used, and
    /// failing that an empty segment, giving "7::C". A Respond uses Dst instead, so it yields the
    /// same key as the request when its Dst equals the request's Src and connectionId matches.
    /// </summary>
    public static string GetRequestRespondId<T>(UnifiedMessage<T> message, Guid connectionId) where T : RequestBody
    {
        ArgumentNullException.ThrowIfNull(message);

        switch (message.MessageType)
        {
            case MessageType.Request:
                var requestSrcConnectionId = message.Src?.ConnectionId?.ToString() ?? message.Src?.Server ?? "";
                return $"{message.Id}:{requestSrcConnectionId}:{connectionId}";

            case MessageType.Respond:
                var respondDstConnectionId = message.Dst?.ConnectionId?.ToString() ?? message.Dst?.Server ?? "";
                return $"{message.Id}:{respondDstConnectionId}:{connectionId}";

            // With an ICancelMessage body, the key uses the cancelled TransactionId and Src;
            // otherwise it falls back to the message id and Dst.
            case MessageType.CancelRequest:
                // Since this is going to FOH we need to figure out what the original request ID was and use that to look up a waiting transaction
                return message.Body is ICancelMessage cancelMessage ?
                    $"{cancelMessage.TransactionId}:{message.Src?.ConnectionId}:{connectionId}" :
                    $"{message.Id}:{message.Dst?.ConnectionId}:{connectionId}";

            default:
                throw new InvalidOperationException("Invalid Message type");
        }
    }

    /// <summary>
    /// Same scheme as the generic overload, but the id segment is OriginalMessage's Id; a null
    /// OriginalMessage leaves that segment empty.
    /// </summary>
    public static string GetRequestRespondId(IUnifiedMessage message, Guid connectionId)
    {
        ArgumentNullException.ThrowIfNull(message);

        switch (message.MessageType)
        {
            case MessageType.Request:
                var requestSrcConnectionId = message.Src?.ConnectionId?.ToString() ?? message.Src?.Server ?? "";
                return $"{message.OriginalMessage?.Id}:{requestSrcConnectionId}:{connectionId}";

            case MessageType.Respond:
                var respondDstConnectionId = message.Dst?.ConnectionId?.ToString() ?? message.Dst?.Server ?? "";
                return $"{message.OriginalMessage?.Id}:{respondDstConnectionId}:{connectionId}";

            case MessageType.CancelRequest:
                return message.GetBody() is ICancelMessage cancelMessage ?
                    $"{cancelMessage.TransactionId}:{message.Src?.ConnectionId}:{connectionId}" :
                    $"{message.OriginalMessage?.Id}:{message.Dst?.ConnectionId}:{connectionId}";

            default:
                throw new InvalidOperationException("Invalid Message type");
        }
    }

    /// <summary>
    /// Same Request and Respond keys, built from a header.
    /// </summary>
    public static string GetRequestRespondId(UnifiedMessageHeader? message, Guid connectionId)
    {
        ArgumentNullException.ThrowIfNull(message);

        switch (message.MessageType)
        {
            case MessageType.Request:
                var requestSrcConnectionId = message.Src?.ConnectionId?.ToString() ?? message.Src?.Server ?? "";
                return $"{message.Id}:{requestSrcConnectionId}:{connectionId}";

            case MessageType.Respond:
                var respondDstConnectionId = message.Dst?.ConnectionId?.ToString() ?? message.Dst?.Server ?? "";
                return $"{message.Id}:{respondDstConnectionId}:{connectionId}";

            case MessageType.CancelRequest:
                // The body is converted with ToObject; a null body falls through to the message id
                // branch. In this overload both cancel keys use the Dst connection.
                var cancelMessage = message.Body?.ToObject<ICancelMessage>();

                return cancelMessage != null ?
                    $"{cancelMessage.TransactionId}:{message.Dst?.ConnectionId}:{connectionId}" :
                    $"{message.Id}:{message.Dst?.ConnectionId}:{connectionId}";

            default:
                throw new InvalidOperationException("Invalid Message type");
        }
    }


    /// <summary>
    /// This method handles cleaning all of the outstanding requests for the connection and return
    /// a ConnectionMessageError. Very heavy-handed and dangerous. You're throwing all of those on the ground!
    /// </summary>
    /// <param name="signalingConnection"></param>
    public void CleanConnectionMessages(ISignalingConnection signalingConnection)
    {
        // Example: a connection with two waiting requests ends with both sources failed with
        // TargetDisconnect and its map entry gone.
        var connectionId = signalingConnection.ConnectionId;

        if (!_connectionMessageMappping.TryGetValue(connectionId, out var connectionMessageDictionary))
        {
            // Nothing to do
            return;
        }

        // Looping in valuable data that we will need to cleanup
        foreach (var openRequest in connectionMessageDictionary)
        {
            // Entries whose source has already completed are skipped here, but are still cleared
            // below.
            if (!_taskCompletionSourceDictionary.TryGetValue(openRequest.Key, out var messageSource))
            {
                continue;
            }

            var requestMessageKey = openRequest.Key;
            var requestMessageValue = openRequest.Value;

            // The source is removed before it is completed, matching the order in
            // HandleWaitingRequests.
            _taskCompletionSourceDictionary.TryRemove(requestMessageKey, out _);
            // The other party's entry is stored under the same key as this one.
            RemoveMessageFromMappingDictionary(connectionId, requestMessageValue, requestMessageKey);

            // Return a connection error
            messageSource.TrySetResult(
                new ConnectionMessageError(signalingConnection, ConnectionMessageErrorCodeEnum.TargetDisconnect));
        }

        // The inner map is emptied and its outer entry dropped regardless of how many sources were
        // found.
        connectionMessageDictionary.Clear();
        _connectionMessageMappping.TryRemove(connectionId, out _);
    }


    /// <summary>
    /// The body must be an ICancelMessage, and Src and Dst must both carry connection ids; reading
    /// Value of a null id throws InvalidOperationException.
    /// </summary>
    public void CancelRequest(IUnifiedMessage? unifiedMessage)
    {
        if (unifiedMessage?.GetBody() is not ICancelMessage)
        {
            throw new InvalidOperationException("Attempted to cancel with a wrong message type");
        }

        var sourceConnectionId = unifiedMessage.Src!.ConnectionId!.Value;
        var targetConnectionId = unifiedMessage.Dst!.ConnectionId!.Value;
        // The key is built with the target connection, which is how the cancelled request is found
        // among pending keys.
        var requestRespondId = GetRequestRespondId(unifiedMessage, targetConnectionId);

        // The waiter is completed with the cancel message itself and a null connection, and the
        // source connection's index entry is removed.
        HandleWaitingRequests(requestRespondId, unifiedMessage, sourceConnectionId, null);
    }
}
