namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Microsoft.Extensions.Caching.Memory;

    /// <summary>
    /// Wrapper for the MemoryCache.
    /// </summary>
    public class MemoryCacheWrapper : IMemoryCacheWrapper
    {
        /// <summary>
        /// The memory cache
        /// </summary>
        private readonly IMemoryCache memoryCache;

        /// <summary>
        /// Gets or sets the sempaphores for thread safety
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, SemaphoreSlim> semaphores = new System.Collections.Concurrent.ConcurrentDictionary<string, SemaphoreSlim>();

        /// <summary>
        /// The number of callers that hold or wait on each key's semaphore
        /// </summary>
        private readonly Dictionary<string, int> semaphoreUsers = new Dictionary<string, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryCacheWrapper"/> class.
        /// </summary>
        /// <param name="memoryCache">The memory cache.</param>
        public MemoryCacheWrapper(IMemoryCache memoryCache)
        {
            // The injected cache is not checked for null; a null cache fails on first use.
            this.memoryCache = memoryCache;
        }
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="T">The type of the cache value.</typeparam>
        /// <param name="key">The entries key.</param>
        /// <returns>The cached value, or the default value if it is not cached.</returns>
        public T GetValue<T>(string key)
        {
            // Reads take no lock and may see a value mid-replacement by SetValue.
            return this.memoryCache.Get<T>(key);
        }
        
        /// <summary>
        /// Sets an object in the cache.
        /// </summary>
        /// <typeparam name="T">The type of the cache value.</typeparam>
        /// <param name="key">The entries key.</param>
        /// <param name="value">The value.</param>
        /// <param name="cacheExpirationTime">The cache expiration time.</param>
        public async Task SetValue<T>(string key, T value, TimeSpan cacheExpirationTime)
        {
            // Lock is per key, so writers to different keys do not block each other.
            var semaphore = this.GetSemaphore(key);
            try
            {
                // Waiting inside try means ReleaseSemaphore also runs if the wait itself throws.
                await semaphore.WaitAsync();
                this.memoryCache.Set(key, value, cacheExpirationTime);
            }
            finally
            {
                // The semaphore is dropped from the dictionary once no caller holds or waits on it.
                this.ReleaseSemaphore(key, semaphore);
            }
        }
        /// <summary>
        /// Gets the or create.
        /// </summary>
        /// <typeparam name="T">The type of the cache value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="factory">The factory.</param>
        public T GetOrCreate<T>(string key, Func<MemoryCacheEntryOptions, T> factory)
        {
            var cachedValue = this.memoryCache.Get<T>(key);

            // A cached default value, such as null, 0 or false, counts as a miss, so the factory
            // runs again on every call for it.
            if (!EqualityComparer<T>.Default.Equals(cachedValue, default(T)))
            {
                return cachedValue;
            }

            var semaphore = this.GetSemaphore(key);
            try
            {
                semaphore.Wait();
                // Checked again after the wait because another caller may have filled the entry
                // meanwhile.
                cachedValue = this.memoryCache.Get<T>(key);
                if (!EqualityComparer<T>.Default.Equals(cachedValue, default(T)))
                {
                    return cachedValue;
                }
             
                var newCacheEntry = new MemoryCacheEntryOptions();
                // The factory can set expiry and other options on the entry before it is stored.
                cachedValue = factory.Invoke(newCacheEntry);
                // Whatever the factory returns is stored, including default values that later read
                // as misses.
                this.memoryCache.Set(key, cachedValue, newCacheEntry);

                return cachedValue;
            }
            finally
            {
                this.ReleaseSemaphore(key, semaphore);
            }
        }

        /// <summary>
        /// Gets or creates the asynchronous.
        /// </summary>
        /// <typeparam name="T">The type of the cache value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="factory">The factory.</param>
        public async Task<T> GetOrCreateAsync<T>(string key, Func<MemoryCacheEntryOptions, Task<T>> factory)
        {
            var cachedValue = this.memoryCache.Get<T>(key);

            if (!EqualityComparer<T>.Default.Equals(cachedValue, default(T)))
            {
                return cachedValue;
            }

            var semaphore = this.GetSemaphore(key);
            try
            {
                await semaphore.WaitAsync();
                cachedValue = this.memoryCache.Get<T>(key);
                if (!EqualityComparer<T>.Default.Equals(cachedValue, default(T)))
                {
                    return cachedValue;
                }

                var newCacheEntry = new MemoryCacheEntryOptions();
                cachedValue = await factory.Invoke(newCacheEntry);
                this.memoryCache.Set(key, cachedValue, newCacheEntry);

                return cachedValue;
            }
            finally
            {
                this.ReleaseSemaphore(key, semaphore);
            }
        }

        /// <summary>
        /// Removes the specified item from the cache.
        /// </summary>
        /// <param name="key">The key of the cached item to remove.</param>
        public void Remove(string key)
        {
            // The key's semaphore is left to ReleaseSemaphore, which drops it once no caller holds
            // or waits on it.
            this.memoryCache.Remove(key);
        }
        /// <summary>
        /// Gets the Semaphore for key.
        /// </summary>
        /// <param name="key">The entries key.</param>
        /// <returns>Thread safety Semaphore</returns>
        private SemaphoreSlim GetSemaphore(string key)
        {
            // Each key's semaphore allows one holder at a time.
            lock (this.semaphoreUsers)
            {
                this.semaphoreUsers.TryGetValue(key, out var users);
                this.semaphoreUsers[key] = users + 1;
                return this.semaphores.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
            }
        }

        /// <summary>
        /// Releases the semaphore and removes it from the semaphore dictionary once no caller uses it.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="semaphor">The semaphore to clean up.</param>
        private void ReleaseSemaphore(string key, SemaphoreSlim semaphor)
        {
            // Release comes before removal so the current holder's semaphore is never left taken.
            semaphor.Release();
            lock (this.semaphoreUsers)
            {
                var users = this.semaphoreUsers[key] - 1;
                if (users == 0)
                {
                    this.semaphoreUsers.Remove(key);
                    this.semaphores.TryRemove(key, out _);
                }
                else
                {
                    this.semaphoreUsers[key] = users;
                }
            }
        }
    }
}
