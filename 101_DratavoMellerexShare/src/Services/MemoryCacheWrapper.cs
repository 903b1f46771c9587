/*
 * Wraps IMemoryCache with a per-key SemaphoreSlim so that writes and cache-miss loads for the same
 * key run one at a time. GetSemaphore and ReleaseAndRemove must be paired. The first counts a
 * caller under a lock on the user table and returns the key's semaphore; the second releases it
 * and deletes both entries once the count returns to zero. Reads through Get take no lock.
 */
using Microsoft.Extensions.Caching.Memory;
using Dratavo.Mellerex.Share.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.Share.Services
{
    public class MemoryCacheWrapper : IMemoryCacheWrapper
    {
        private readonly IMemoryCache _memoryCache;
        private readonly ConcurrentDictionary<string, SemaphoreSlim> _semaphores = new ConcurrentDictionary<string, SemaphoreSlim>();
        /// <summary>
        /// Counts the callers holding or waiting on each key's semaphore; it is guarded by locking
        /// on itself.
        /// </summary>
        private readonly Dictionary<string, int> _semaphoreUsers = new Dictionary<string, int>();

        public MemoryCacheWrapper(IMemoryCache memoryCache)
        {
            this._memoryCache = memoryCache;
        }

        /// <summary>
        /// Get value from cache by key
        /// </summary>
        public T Get<T>(string key)
        {
            return _memoryCache.Get<T>(key);
        }

        /// <summary>
        /// Set key & value with expiration time
        /// </summary>
        public async Task Set<T>(string key, T value, TimeSpan cacheExpirationTime)
        {
            var semaphore = GetSemaphore(key);
            try
            {
                await semaphore.WaitAsync();
                _memoryCache.Set(key, value, cacheExpirationTime);
            }
            finally
            {
                ReleaseAndRemove(key, semaphore);
            }
        }

        public async Task<T> GetOrCreateAsync<T>(string key, Func<MemoryCacheEntryOptions, Task<T>> factory)
        {
            var cachedData = _memoryCache.Get<T>(key);

            // A cached value equal to default(T), such as null or 0, counts as a miss, so such
            // values are recomputed on each call.
            if (!EqualityComparer<T>.Default.Equals(cachedData, default(T)))
                return cachedData;

            var semaphore = GetSemaphore(key);

            try
            {
                await semaphore.WaitAsync();
                // Checked again after acquiring the semaphore, because a caller that held it
                // earlier may have filled the entry in the meantime.
                cachedData = _memoryCache.Get<T>(key);
                if (!EqualityComparer<T>.Default.Equals(cachedData, default(T)))
                    return cachedData;

                var cacheEntryOptions = new MemoryCacheEntryOptions();
                // The factory receives the entry options and may adjust them, for instance the
                // expiration, before Set applies them.
                cachedData = await factory(cacheEntryOptions);
                _memoryCache.Set(key, cachedData, cacheEntryOptions);

                return cachedData;
            }
            finally
            {
                ReleaseAndRemove(key, semaphore);
            }

        }

        public void Remove(string key)
        {
            // The key's semaphore is left to ReleaseAndRemove, which drops it once no caller uses it
            _memoryCache.Remove(key);
        }

        private SemaphoreSlim GetSemaphore(string key)
        {
            // Get or create a semaphore for the key
            lock (_semaphoreUsers)
            {
                _semaphoreUsers.TryGetValue(key, out var users);
                _semaphoreUsers[key] = users + 1;
                return _semaphores.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
            }
        }

        private void ReleaseAndRemove(string key, SemaphoreSlim semaphore)
        {
            semaphore.Release();
            // Remove the semaphore from the dictionary once no caller uses it
            lock (_semaphoreUsers)
            {
                // With two callers on key a, the count goes from 2 to 1 after the first release,
                // then to 0, which removes both the semaphore and the count.
                var users = _semaphoreUsers[key] - 1;
                if (users == 0)
                {
                    _semaphoreUsers.Remove(key);
                    _semaphores.TryRemove(key, out _);
                }
                else
                {
                    _semaphoreUsers[key] = users;
                }
            }
        }

    }
}
