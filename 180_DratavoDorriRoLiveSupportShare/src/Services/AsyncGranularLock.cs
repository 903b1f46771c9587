/*
 * Hands out one shared AsyncLock per string key from a concurrent map, so callers using the same
 * key wait on the same lock while different keys proceed independently.
 */
using System.Collections.Concurrent;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;

namespace Dratavo.DorriRo.LiveSupport.Share.Services;

public class AsyncGranularLock : IAsyncGranularLock
{
    private readonly ConcurrentDictionary<string, AsyncLock> _asyncLocks = new ConcurrentDictionary<string, AsyncLock>();

    public AsyncLock GetOrCreateLock(string key)
    {
        return _asyncLocks.GetOrAdd(key, new AsyncLock());
    }

    public void Delete(string key)
    {
        _asyncLocks.TryRemove(key, out _);
    }
}
