/*
 * Declares tracking of outstanding requests per connection. AddToRequestList registers a request
 * and returns the TaskCompletionSource that the sender awaits. HandleWaitingRequests completes it
 * when a reply with the matching id arrives, and CancelRequest cancels it. CleanConnectionMessages
 * and ClearServerConnectionRequestIdMapping clear state tied to a connection.
 */
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface ITaskCompletionRepository
{
    TaskCompletionSource<ConnectionMessage> AddToRequestList(IUnifiedMessage message, Guid connectionId);

    TaskCompletionSource<ConnectionMessage> AddToRequestList<T>(UnifiedMessage<T> message, Guid connectionId)
        where T : RequestBody;

    /// <summary>
    /// This overload lets the caller choose the key under which the request is stored, instead of
    /// taking it from the message.
    /// </summary>
    TaskCompletionSource<ConnectionMessage> AddToRequestList<T>(string id,UnifiedMessage<T> message, Guid connectionId)
        where T : RequestBody;

    IReadOnlyDictionary<string, IUnifiedMessage> GetPendingRequests(Guid connectionId);

    void HandleWaitingRequests(string id, IUnifiedMessage unifiedMessage, Guid connectionId,
        ISignalingConnection signalingConnection);

    void CancelRequest(IUnifiedMessage unifiedMessage);

    /// <summary>
    /// This returns a message of the same body type, rewritten as a server request for
    /// connectionId.
    /// </summary>
    UnifiedMessage<T> ConvertToServerRequest<T>(UnifiedMessage<T> message, Guid connectionId)
        where T : RequestBody;

    void ClearServerConnectionRequestIdMapping(Guid connectionId);

    void CleanConnectionMessages(ISignalingConnection signalingConnection);
}
