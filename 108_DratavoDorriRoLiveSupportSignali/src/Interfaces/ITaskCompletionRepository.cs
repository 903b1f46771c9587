/*
 * Declares the store for requests waiting on replies. Adding a request returns a
 * TaskCompletionSource whose Task yields a ConnectionMessage. HandleWaitingRequests receives an
 * incoming message with its string id and connection. Entries are read and cleared per connection
 * Guid.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface ITaskCompletionRepository
{
    TaskCompletionSource<ConnectionMessage> AddToRequestList(IUnifiedMessage message, Guid connectionId);
    TaskCompletionSource<ConnectionMessage> AddToRequestList<T>(UnifiedMessage<T> message, Guid connectionId) where T : RequestBody;
    /// <summary>
    /// Takes the string id as an explicit argument alongside the message.
    /// </summary>
    TaskCompletionSource<ConnectionMessage> AddToRequestList<T>(string id, UnifiedMessage<T> message, Guid connectionId) where T : RequestBody;
    IReadOnlyDictionary<string, IUnifiedMessage> GetPendingRequests(Guid connectionId);
    void HandleWaitingRequests(string id, IUnifiedMessage unifiedMessage, Guid connectionId, ISignalingConnection signalingConnection);
    void CancelRequest(IUnifiedMessage unifiedMessage);
    /// <summary>
    /// Returns a UnifiedMessage with the same body type T as the one passed in.
    /// </summary>
    UnifiedMessage<T> ConvertToServerRequest<T>(UnifiedMessage<T> message, Guid connectionId) where T : RequestBody;


    void ClearServerConnectionRequestIdMapping(Guid connectionId);
    void CleanConnectionMessages(ISignalingConnection signalingConnection);
}
