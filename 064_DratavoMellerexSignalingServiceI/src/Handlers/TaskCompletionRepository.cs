using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model;
using ISignalingConnection = Dratavo.Mellerex.SignalingService.Common.Interfaces.ISignalingConnection;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers;

/// <summary>
///     Provide a hash for storing request GUID and task for it.
/// </summary>
public class TaskCompletionRepository : ITaskCompletionRepository
{
    private readonly int _defaultRequestTimeoutSec;

    /// <summary>
    ///     Message timeout settings for each meessage
    /// </summary>
    private readonly Dictionary<string, int> _messageTimeoutMap;

    /// <summary>
    ///     dictionary for responders completion source by way of request and respond id"
    ///     key is request resppond Id which is unique for each request and response pair
    ///     value is response set result
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<ConnectionMessage>> _responderCompletionDict = new();

    /// <summary>
    ///     dictionary for responders try to keep track of message and its respond per connection
    ///     key is connection id value is dictionary with key request respond id and value message
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, IUnifiedMessage>>
        _connectionPendingResponderRequestDict = new();

    /// <summary>
    /// Dictionary to keep track of unique for each connection
    /// </summary>
    private readonly Dictionary<Guid, int> _connectionRequestIdDict = new();

    public TaskCompletionRepository(IOptions<RequestTimeoutConfiguration>? requestTimeoutConfiguration)
    {
        _defaultRequestTimeoutSec = requestTimeoutConfiguration?.Value.DefaultRequestTimeoutInSec ?? 5;
        _messageTimeoutMap = requestTimeoutConfiguration?.Value.RequestTimeoutMap ?? new();
    }

    public void HandleWaitingRequests(string id, IUnifiedMessage unifiedMessage, Guid connectionId, ISignalingConnection? signalingConnection)
    {
        //Try to find any request
        if (!_responderCompletionDict.TryGetValue(id, out var responder))
        {
            return;
        }

        //Remove the connection from the pending request for the connection
        RemovePendingMessage(connectionId, id);

        //Remove the connection from the pending request for the destination
        RemovePendingMessage(connectionId, unifiedMessage, id);

        //Remove from the dictionary
        _responderCompletionDict.TryRemove(id, out _);

        //Set result, responder will continue
        responder.TrySetResult(new ConnectionMessage
        {
            Connection = signalingConnection,
            Message = unifiedMessage
        });
    }

    public TaskCompletionSource<ConnectionMessage> AddToRequestList<T>(UnifiedMessage<T> message, Guid connectionId) where T : RequestBody
    {
        return AddToRequestList(GetRequestRespondId(message, connectionId), message, connectionId);
    }

    public TaskCompletionSource<ConnectionMessage> AddToRequestList(IUnifiedMessage message, Guid connectionId)
    {
        return AddToRequestList(GetRequestRespondId(message, connectionId), message, connectionId);
    }

    /// <summary>
    /// Converts a given unified message into a request message by assigning a unique message ID.
    /// The message ID is incremented and tracked per connection, ensuring uniqueness for each connection.
    /// </summary>
    /// <typeparam name="T">The type of the request body, which must inherit from <see cref="RequestBody"/>.</typeparam>
    /// <param name="message">The original unified message to be converted.</param>
    /// <param name="connectionId">The connection ID for which the message ID should be unique.</param>
    /// <returns>A new unified message representing a request with a unique message ID.</returns>
    public UnifiedMessage<T> ConvertToServerRequest<T>(UnifiedMessage<T> message, Guid connectionId)
        where T : RequestBody
    {
        ArgumentNullException.ThrowIfNull(message);

        int latestId;
        lock (_connectionRequestIdDict)
        {
            if (_connectionRequestIdDict.TryGetValue(connectionId, out latestId))
            {
                latestId++;
            }
            else
            {
                latestId = 1;
            }

            _connectionRequestIdDict[connectionId] = latestId;
        }

        var dependentRequestMessage = MellerexMessageHelper.GetRequestMessage(message.MessageName, Interlocked.Increment(ref latestId), message.Src, message.Dst, message.Body);

        return dependentRequestMessage;
    }

    /// <summary>
    /// Clear all in process request id to connections mapping
    /// </summary>
    /// <param name="connectionId"></param>
    public void ClearServerConnectionRequestIdMapping(Guid connectionId)
    {
        lock (_connectionRequestIdDict)
        {
            _connectionRequestIdDict.Remove(connectionId);
        }
    }

    /// <summary>
    ///     Store request ID with TaskCompleteSource which is used to set result for awaiter when a respond
    ///     received for a given request. All we are able to create a object view of of connection id to store provided
    ///     message in that view.
    ///     Total three GUIDs are stored for each request
    ///     1. For request ID
    ///     2. If message has Source client
    ///     3. If message has destination client
    /// </summary>
    /// <param name="id"></param>
    /// <param name="message"></param>
    /// <param name="connectionId"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public TaskCompletionSource<ConnectionMessage> AddToRequestList<T>(string id, UnifiedMessage<T> message, Guid connectionId) where T : RequestBody
    {
        var timeout = GetMessageTimeout(message);
        var completionSource = CreateResponderTaskCompletionSource(id, connectionId, timeout);

        _responderCompletionDict.AddOrUpdate(id, _ => completionSource, (key, value) => completionSource);

        AddPendingMessage(connectionId, id, message);

        if (message.Src is {ConnectionId: not null})
        {
            AddPendingMessage(message.Src.ConnectionId!.Value, id, message);
        }

        return completionSource;
    }

    /// <summary>
    ///     Provides a view of pending requests for a given connection, returning a mapping of request IDs to their
    ///     associated messages. This allows tracking of requests initiated by the specified connection until a response is
    ///     received.
    /// </summary>
    /// <param name="connectionId">The unique identifier of the connection for which to fetch pending request messages.</param>
    /// <returns>
    ///     A dictionary where each key is a request ID, and each value is the corresponding <see cref="IUnifiedMessage" />
    ///     indicating a
    ///     pending request message awaiting response.
    /// </returns>
    public IReadOnlyDictionary<string, IUnifiedMessage> GetPendingRequests(Guid connectionId)
    {
        if (!_connectionPendingResponderRequestDict.TryGetValue(connectionId, out var message))
        {
            return new ConcurrentDictionary<string, IUnifiedMessage>();
        }

        return message;
    }

    /// <summary>
    ///     Generate an ID using the way by which a respond can be matched with the request task
    ///     We can generate same ID at both sides as the messaging is similar.
    /// </summary>
    /// <param name="message"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static string GetRequestRespondId<T>(UnifiedMessage<T> message, Guid connectionId) where T : RequestBody
    {
        ArgumentNullException.ThrowIfNull(message);

        switch (message.MessageType)
        {
            case MessageType.Request:
                var source = message.Src?.ConnectionId?.ToString() ?? message.Src?.Server ?? "";
                return $"{message.Id}:{source}:{connectionId}";
            case MessageType.Response:
                var destination = message.Dst?.ConnectionId?.ToString() ?? message.Dst?.Server ?? "";
                return $"{message.Id}:{destination}:{connectionId}";
            case MessageType.Cancel:
                var body = message.Body as ICancelMessage;
                if (body == null)
                {
                    return $"{message.Id}:{message.Dst?.ConnectionId?.ToString() ?? ""}:{connectionId}";
                }
                else
                {
                    return $"{body.TransactionId}:{message.Src?.ConnectionId?.ToString() ?? ""}:{connectionId}";
                }
            default:
                throw new InvalidOperationException("Invalid Message type");
        }
    }

    public static string GetRequestRespondId(IUnifiedMessage message, Guid connectionId)
    {
        ArgumentNullException.ThrowIfNull(message);

        switch (message.MessageType)
        {
            case MessageType.Request:
                var source = message.Src?.ConnectionId?.ToString() ?? message.Src?.Server ?? "";
                return $"{message.OriginalMessage?.Id}:{source}:{connectionId}";
            case MessageType.Response:
                var destination = message.Dst?.ConnectionId?.ToString() ?? message.Dst?.Server ?? "";
                return $"{message.OriginalMessage?.Id}:{destination}:{connectionId}";
            case MessageType.Cancel:
                var body = message.GetBody() as ICancelMessage;
                if (body == null)
                {
                    return $"{message.OriginalMessage?.Id}:{message.Dst?.ConnectionId?.ToString() ?? ""}:{connectionId}";
                }
                else
                {
                    return $"{body.TransactionId}:{message.Src?.ConnectionId?.ToString() ?? ""}:{connectionId}";
                }
            default:
                throw new InvalidOperationException("Invalid Message type");
        }
    }

    public static string GetRequestRespondId(UnifiedMessageHeader message, Guid connectionId)
    {
        ArgumentNullException.ThrowIfNull(message);

        switch (message.MessageType)
        {
            case MessageType.Request:
                var source = message.Src?.ConnectionId?.ToString() ?? message.Src?.Server ?? "";
                return $"{message.Id}:{source}:{connectionId}";
            case MessageType.Response:
                var destination = message.Dst?.ConnectionId?.ToString() ?? message.Dst?.Server ?? "";
                return $"{message.Id}:{destination}:{connectionId}";
            case MessageType.Cancel:
                var body = message.Body?.ToObject<ICancelMessage>();
                if (body == null)
                {
                    return $"{message.Id}:{message.Dst?.ConnectionId?.ToString() ?? ""}:{connectionId}";
                }
                else
                {
                    return $"{body.TransactionId}:{message.Dst?.ConnectionId?.ToString() ?? ""}:{connectionId}";
                }
            default:
                throw new InvalidOperationException("Invalid Message type");
        }
    }

    public void CleanConnectionMessages(ISignalingConnection signalingConnection)
    {
        var connectionId = signalingConnection.ConnectionId;

        if (!_connectionPendingResponderRequestDict.TryGetValue(connectionId, out var messages))
        {
            return;
        }

        foreach (var requestId in messages)
        {
            if (_responderCompletionDict.TryGetValue(requestId.Key, out var responder))
            {
                _responderCompletionDict.TryRemove(requestId.Key, out _);
                var message = requestId.Value;
                RemovePendingMessage(connectionId, message, requestId.Key);

                responder.TrySetResult(new ConnectionMessageError(
                    signalingConnection,
                    ConnectionMessageErrorCodeEnum.ServerAbandonedRequest));
            }
        }

        messages.Clear();
        _connectionPendingResponderRequestDict.TryRemove(connectionId, out _);
    }

    /// <summary>
    /// Cancels the request using cancel request message.
    /// NOTE: For now just set cancel message over same flow. Maintained another function for easy modification if required.
    /// </summary>
    /// <param name="unifiedMessage"></param>
    public void CancelRequest(IUnifiedMessage unifiedMessage)
    {
        if (unifiedMessage?.GetBody() is not ICancelMessage)
        {
            throw new InvalidOperationException("Attempted to cancel with a wrong message type");
        }

        var serverConnectionId = unifiedMessage.Src.ConnectionId!.Value;
        var destinationConnectionId = unifiedMessage.Dst.ConnectionId!.Value;

        var requestId = GetRequestRespondId(unifiedMessage, destinationConnectionId);

        // There is no any signaling connection here, as we are on processing connection countext
        HandleWaitingRequests(requestId, unifiedMessage, serverConnectionId, null);
    }

    /// <summary>
    ///     Provide an awaitable task, that is awaited by initiator
    /// </summary>
    /// <param name="id"></param>
    /// <param name="message"></param>
    /// <param name="connectionId"></param>
    /// <returns></returns>
    private TaskCompletionSource<ConnectionMessage> AddToRequestList(string id, IUnifiedMessage message, Guid connectionId)
    {
        var timeout = GetMessageTimeout(message);
        var completionSource = CreateResponderTaskCompletionSource(id, connectionId, timeout);

        _responderCompletionDict.AddOrUpdate(id, _ => completionSource, (key, value) => completionSource);

        AddPendingMessage(connectionId, id, message);

        return completionSource;
    }

    /// <summary>
    /// Maintain each request sent by connectionId
    /// </summary>
    /// <param name="connectionId"></param>
    /// <param name="id"></param>
    /// <param name="message"></param>
    private void AddPendingMessage(Guid connectionId, string id, IUnifiedMessage message)
    {
        lock (_connectionPendingResponderRequestDict)
        {
            _connectionPendingResponderRequestDict.AddOrUpdate(connectionId, _ => new ConcurrentDictionary<string, IUnifiedMessage>([new(id, message)]),
                (_, value) =>
                {
                    value.TryAdd(id, message);
                    return value;
                });
        }
    }

    /// <summary>
    /// Clear pending request using id
    /// </summary>
    /// <param name="connectionId"></param>
    /// <param name="id"></param>
    private void RemovePendingMessage(Guid connectionId, string id)
    {
        if (_connectionPendingResponderRequestDict.TryGetValue(connectionId, out var messageDict))
        {
            messageDict.TryRemove(id, out _);

            lock (_connectionPendingResponderRequestDict)
            {
                if (messageDict.IsEmpty)
                {
                    _connectionPendingResponderRequestDict.TryRemove(KeyValuePair.Create(connectionId, messageDict));
                }
            }
        }
    }

    /// <summary>
    /// Clear pending request using message and ids
    /// </summary>
    /// <param name="connectionId"></param>
    /// <param name="message"></param>
    /// <param name="id"></param>
    private void RemovePendingMessage(Guid connectionId, IUnifiedMessage? message, string id)
    {
        if (message != null)
        {
            if (message.Src is {ConnectionId: not null} && message.Src is {ConnectionId: not null} && message.Src.ConnectionId != connectionId)
            {
                RemovePendingMessage(message.Src.ConnectionId!.Value, id);
            }

            if (message.Dst is {ConnectionId: not null} && message.Dst is {ConnectionId: not null} && message.Dst.ConnectionId != connectionId)
            {
                RemovePendingMessage(message.Dst.ConnectionId!.Value, id);
            }
        }
    }

    /// <summary>
    /// Create a task completion for awaiter
    /// </summary>
    /// <param name="requestId"></param>
    /// <param name="connectionId"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    private TaskCompletionSource<ConnectionMessage> CreateResponderTaskCompletionSource(string requestId, Guid connectionId, TimeSpan timeout)
    {
        var completionSource = new TaskCompletionSource<ConnectionMessage>();

        _ = completionSource.Task.WithTimeout(timeout).ContinueWith(async hasFinishedTask =>
        {
            if (!await hasFinishedTask)
            {
                //Only set timeout if we still have the pending request, otherwise this can create confusion on fully working
                //requests just by having tne timeout thrown.
                if (completionSource.Task.Status != TaskStatus.RanToCompletion && _responderCompletionDict.TryGetValue(requestId, out var currentCompletionSource) &&
                    currentCompletionSource == completionSource)
                {
                    _responderCompletionDict.TryRemove(requestId, out _);

                    completionSource.TrySetResult(new ConnectionMessageError(null, ConnectionMessageErrorCodeEnum.RequestTimeout));

                    //Don't forget to remove pending request
                    if (_connectionPendingResponderRequestDict.TryGetValue(connectionId, out var pendingMessages) &&
                        pendingMessages.TryGetValue(requestId, out var pendingMessage))
                    {
                        RemovePendingMessage(connectionId, pendingMessage, requestId);
                    }

                    RemovePendingMessage(connectionId, requestId);
                }
            }
        });

        return completionSource;
    }

    /// <summary>
    ///  Adding configuration based settings for request timeout
    /// </summary>
    /// <param name="unifiedMessage"></param>
    /// <returns></returns>
    private TimeSpan GetMessageTimeout(IUnifiedMessage? unifiedMessage)
    {
        if (string.IsNullOrEmpty(unifiedMessage?.MessageName) || !_messageTimeoutMap.TryGetValue(unifiedMessage.MessageName, out var timeout))
        {
            return TimeSpan.FromSeconds(_defaultRequestTimeoutSec);
        }

        return TimeSpan.FromSeconds(timeout);
    }
}
