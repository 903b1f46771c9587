/*
 * Declares the service that creates, looks up, updates, archives and removes call contexts, and
 * publishes call status changes as an observable stream.
 */
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;

public interface ICallContextService
{
    /// <summary>
    /// Subscribers receive CallStatusChange records, and PublishCallStatusChanged takes the same
    /// three values that such a record carries.
    /// </summary>
    IObservable<CallStatusChange> CallStatusChanged { get; }
    Task<IEnumerable<CallContextModel>> GetCallsAsync();
    Task<CallContextModel> CreateAsync(CallConfiguration callConfiguration, Guid userId);
    /// <summary>
    /// Unlike CreateAsync, this method takes an optional room id.
    /// </summary>
    Task<CallContextModel> CreateOrGetAsync(CallConfiguration callConfiguration, Guid userId, Guid? roomId = null);
    Task RemoveAsync(CallContextModel call);
    /// <summary>
    /// The result is nullable, so callers must handle a missing call. getParticipantMediaState
    /// defaults to false here and in the lookups by room and by connection.
    /// </summary>
    Task<CallContextModel?> GetAsync(Guid callId, bool getParticipantMediaState = false);
    Task<IEnumerable<CallContextModel>> GetByRoomId(Guid roomId, bool getParticipantMediaState = false);
    Task<bool> UpdateCallContextAsync(CallContextModel callContext);
    Task MoveCallToArchiveAsync(CallContextModel callContext, Guid? requesterId = null);
    Task<IEnumerable<CallContextModel>> GetCallsByConnectionId(Guid connectionId, bool getParticipantMediaState = false);
    void PublishCallStatusChanged(Guid roomId, Guid callId, CallStatus callStatus);
}
