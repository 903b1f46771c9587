/*
 * Keeps two mirrored indexes of presence subscriptions. One maps each watching connection to the
 * user ids it watches; the other maps each watched user to the connections watching it. The bool
 * values are always stored as false, so the inner maps act as sets. Every mutation updates both
 * sides, which lets GetSubscribedConnections answer from the watched index alone. Inner maps are
 * created lazily with a lock-free lookup first and a locked second check.
 */
using Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Interfaces;
using System.Collections.Concurrent;

namespace Dratavo.DorriRo.LiveSupport.PresenceService.Implementation.Services;

public class PresenceSubscriptionManager : IPresenceSubscriptionManager
{
    private readonly IDictionary<Guid, ConcurrentDictionary<Guid, bool>> _watchers = new ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, bool>>(); // { watcherCid: { watchedPid: true | false } }
    private readonly IDictionary<Guid, ConcurrentDictionary<Guid, bool>> _watched = new ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, bool>>(); // { watchedPid: { watcherCid: true | false } }

    public IEnumerable<Guid>? GetSubscribedConnections(Guid watchedPid)
    {
        if (!this._watched.TryGetValue(watchedPid, out var watchers))
        {
            return null;
        }

        if (!watchers.IsEmpty)
        {
            // Keys of a ConcurrentDictionary is a copy taken at this moment, so later subscription
            // changes do not alter the returned list.
            return watchers.Keys;
        }

        // Inner maps that became empty are not removed, so a user who lost every watcher lands
        // here.
        return null;
    }

    public void SetList(Guid watcherCid, IEnumerable<Guid> pids)
    {
        var watchersMap = GetOrCreateWatchersMap(watcherCid);

        var watchedMap = new ConcurrentDictionary<Guid, bool>();

        foreach (var pid in pids)
        {
            // TryAdd drops duplicate ids in the input.
            watchedMap.TryAdd(pid, false);
        }

        // Only ids missing from the new list lose this watcher on the watched side. For example,
        // old {A, B} and new {B, C}: A drops the watcher, B is untouched, and C gains it below.
        foreach (var (key, value) in watchersMap)
        {
            Guid watchedPid = key;

            if (watchedMap.ContainsKey(watchedPid))
            {
                continue;
            }

            if (this._watched.TryGetValue(watchedPid, out var watchersMap2))
            {
                watchersMap2.TryRemove(watcherCid, out _);
            }
        }

        foreach (var (key, value) in watchedMap)
        {
            Guid watchedPid = key;
            GetOrCreateWatchedMap(watchedPid).TryAdd(watcherCid, false);
        }

        // The whole inner map is swapped for the new set rather than edited in place.
        this._watchers[watcherCid] = watchedMap;
    }

    public void AddToList(Guid watcherCid, IEnumerable<Guid> pids)
    {
        var watchersMap = GetOrCreateWatchersMap(watcherCid);

        foreach (var pid in pids)
        {
            // TryAdd returns false for an id already watched, so the reverse index is updated only
            // for new ids.
            if (watchersMap.TryAdd(pid, false))
            {
                GetOrCreateWatchedMap(pid).TryAdd(watcherCid, false);
            }
        }
    }

    public void RemoveFromList(Guid watcherCid, IEnumerable<Guid> pids)
    {
        if (!this._watchers.TryGetValue(watcherCid, out var watchersMap))
        {
            return;
        }

        foreach (var pid in pids)
        {
            // The reverse entry is removed only if the id was actually in this watcher's list.
            if (watchersMap.TryRemove(pid, out _))
            {
                if (this._watched.TryGetValue(pid, out var watchersMap2))
                {
                    watchersMap2.TryRemove(watcherCid, out _);
                }
            }
        }
    }

    public void ClearList(Guid watcherCid)
    {
        if (!this._watchers.TryGetValue(watcherCid, out var watchersMap))
        {
            return;
        }

        foreach (var (key, value) in watchersMap)
        {
            Guid pid = key;

            if (this._watched.TryGetValue(pid, out var sidesMap))
            {
                sidesMap.TryRemove(watcherCid, out _);
            }
        }

        // The emptied map stays in _watchers; only DeleteList removes the key.
        watchersMap.Clear();
    }

    public void DeleteList(Guid watcherCid)
    {
        ClearList(watcherCid);

        this._watchers.Remove(watcherCid);
    }

    private ConcurrentDictionary<Guid, bool> GetOrCreateWatchersMap(Guid watcherCid)
    {
        if (this._watchers.TryGetValue(watcherCid, out var watchersMap))
        {
            return watchersMap;
        }

        // The second lookup inside the lock stops two racing callers from each installing a
        // separate map for the same key. GetOrCreateWatchedMap follows the same pattern.
        lock (this._watchers)
        {
            if (this._watchers.TryGetValue(watcherCid, out watchersMap))
            {
                return watchersMap;
            }

            watchersMap = new ConcurrentDictionary<Guid, bool>();

            this._watchers[watcherCid] = watchersMap;
        }

        return watchersMap;
    }

    private ConcurrentDictionary<Guid, bool> GetOrCreateWatchedMap(Guid watchedPid)
    {
        if (this._watched.TryGetValue(watchedPid, out var watchedMap))
        {
            return watchedMap;
        }

        lock (this._watched)
        {
            if (this._watched.TryGetValue(watchedPid, out watchedMap))
            {
                return watchedMap;
            }

            watchedMap = new ConcurrentDictionary<Guid, bool>();

            this._watched[watchedPid] = watchedMap;
        }

        return watchedMap;
    }
}
