/*
 * Hands out one shared AsyncLock per string key from a concurrent dictionary, so callers using the
 * same key wait on the same lock; Delete drops a key's lock.
 */
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using System.Collections.Concurrent;

namespace Dratavo.Mellerex.Share.Services
{
    public class AsyncGranularLock : IAsyncGranularLock
    {
        private readonly ConcurrentDictionary<string, AsyncLock> Locks = new ConcurrentDictionary<string, AsyncLock>();

        public AsyncLock GetOrCreateLock(string key) => Locks.GetOrAdd(key, new AsyncLock());

        public void Delete(string key) => Locks.TryRemove(key, out _);

    }
}
