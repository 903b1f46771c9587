/*
 * Declares the presence operations: reading presence data for a set of users, setting a user's
 * online, call and status values, and managing subscriptions that pair a connection ID with
 * presence IDs.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;

namespace Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Interfaces;

public interface IPresenceService
{
    Task<IEnumerable<PresenceData>> GetUsersStates(IEnumerable<Guid> userIds);
    Task SetOnlineState(Guid userId, bool state);
    Task SetCallState(Guid userId, bool state);
    Task SetStatus(Guid userId, PresenceStatus? status);
    /// <summary>
    /// This is the only subscription member that is asynchronous and returns presence data;
    /// Unsubscribe and RemoveSubscription are synchronous and return nothing.
    /// </summary>
    Task<IEnumerable<PresenceData>> Subscribe(Guid cid, IEnumerable<Guid> pids, bool reset);
    void Unsubscribe(Guid cid, IEnumerable<Guid> pids);
    void RemoveSubscription(Guid cid);
    Task HandleStatesChanged(IEnumerable<PresenceData> states);
}
