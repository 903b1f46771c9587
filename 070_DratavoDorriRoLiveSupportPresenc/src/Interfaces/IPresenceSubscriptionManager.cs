/*
 * Declares lists of presence IDs keyed by a watcher connection ID, which can be set, extended,
 * shrunk, cleared or deleted, plus a reverse lookup from one watched ID to connections.
 */
namespace Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Interfaces;

public interface IPresenceSubscriptionManager
{
    IEnumerable<Guid> GetSubscribedConnections(Guid watchedPid);
    void SetList(Guid watcherCid, IEnumerable<Guid> pids);
    void AddToList(Guid watcherCid, IEnumerable<Guid> pids);
    void RemoveFromList(Guid watcherCid, IEnumerable<Guid> pids);
    void ClearList(Guid watcherCid);
    void DeleteList(Guid watcherCid);
}
