using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Caching.Implementation.Services
{
    /// <summary>
    ///     Provides access to a memory cache.
    /// </summary>
    public class MemoryCacheStorage : ICacheStorage, IDisposable
    {
        /// <summary>
        /// Key used by the overloads that take no key, so they share one slot per prefix.
        /// </summary>
        private const string NoKeyStorageKey = "DefaultKey";
        private readonly string _keyPrefix;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MemoryCacheStorage));
        /// <summary>
        /// Every entry this instance writes is tied to this token; Clear cancels it and swaps in a
        /// new source.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private readonly object _clearLock = new object();
        private readonly bool _ownsStorage;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="itemLifeTimeSpan">The life lifetime span.</param>
        /// <param name="useSlidingExpiry">Use the sliding expiry strategy.</param>
        /// <param name="cache">cache instance</param>
        /// <param name="keyPrefix">key prefix for current cache instance</param>
        public MemoryCacheStorage(TimeSpan itemLifeTimeSpan, bool useSlidingExpiry, IMemoryCache cache,
            string keyPrefix)
        {
            ItemLifeTimeSpan = itemLifeTimeSpan;
            UseSlidingExpiry = useSlidingExpiry;
            Storage = cache;
            _cancellationTokenSource = new CancellationTokenSource();
            _keyPrefix = keyPrefix;
        }

        /// <summary>
        ///     Constructor, which creates a new cache.
        /// </summary>
        /// <param name="itemLifeTimeSpan">The life lifetime span.</param>
        /// <param name="useSlidingExpiry">Use the sliding expiry strategy.</param>
        public MemoryCacheStorage(TimeSpan itemLifeTimeSpan, bool useSlidingExpiry)
            : this(itemLifeTimeSpan, useSlidingExpiry,
                new MemoryCache(Options.Create(new MemoryCacheOptions())), null)
        {
            _ownsStorage = true;
        }

        /// <summary>
        ///     Finalizer.
        /// </summary>
        ~MemoryCacheStorage()
        {
            // Runs with disposing false, so the finalizer releases nothing; only Dispose frees the
            // cancellation source.
            Dispose(false);
        }

        /// <summary>
        ///     Gets the life lifetime span.
        /// </summary>
        public TimeSpan ItemLifeTimeSpan { get; }

        /// <summary>
        ///     Use the sliding expiry strategy.
        /// </summary>
        public bool UseSlidingExpiry { get; }

        /// <summary>
        ///     Gets or sets the cache cleaner that tracks stored keys.
        /// </summary>
        public ICacheCleaner CacheCleaner { get; set; }
        
        private IMemoryCache Storage { get; }

        /// <summary>
        ///     Gets an object from the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The cached item.</returns>
        public object GetObject(string key)
        {
            _logger.TraceBegin();

            Storage.TryGetValue(GetCacheKeyWithPrefix(key), out var result);

            _logger.TraceEnd();

            return result;
        }

        /// <summary>
        ///     Gets an object from the cache.
        /// </summary>
        /// <returns>The cached item.</returns>
        public object GetObject()
        {
            return GetObject(NoKeyStorageKey);
        }

        /// <inheritdoc cref="ICacheStorage.GetOrCreate(string, Func{string, object})" />
        public object GetOrCreate(string key, Func<string, object> factory)
        {
            var cacheKey = GetCacheKeyWithPrefix(key);
            // The factory runs only on a miss. IMemoryCache.GetOrCreate does not lock, so two
            // callers that miss together may both run the factory, and the later write wins.
            return Storage.GetOrCreate(cacheKey, cacheEntry =>
            {
                // The factory receives the key without the prefix.
                var result = factory(key);

                CacheSetOptions(cacheEntry, result);

                // The cleaner tracks the prefixed key, since that is the key stored in
                // IMemoryCache.
                CacheCleaner?.AddKey(cacheKey);

                return result;
            });
        }

        /// <inheritdoc cref="ICacheStorage.GetOrCreate{T}" />
        public T GetOrCreate<T>(string key, Func<string, T> factory)
        {
            var cacheKey = GetCacheKeyWithPrefix(key);
            return Storage.GetOrCreate(cacheKey, cacheEntry =>
            {
                var result = factory(key);

                CacheSetOptions(cacheEntry, result);

                CacheCleaner?.AddKey(cacheKey);

                return result;
            });
        }

        /// <inheritdoc cref="ICacheStorage.GetOrCreateAsync{T}" />
        public Task<T> GetOrCreateAsync<T>(string key, Func<string, Task<T>> factory)
        {
            var cacheKey = GetCacheKeyWithPrefix(key);
            return Storage.GetOrCreateAsync(cacheKey, async cacheEntry =>
            {
                // The entry is committed only after the task completes; a factory that throws
                // caches nothing.
                var result = await factory(key);

                CacheSetOptions(cacheEntry, result);

                CacheCleaner?.AddKey(cacheKey);

                return result;
            })!;
        }

        /// <summary>
        ///     Puts an object in the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The item to cache.</param>
        /// <param name="expirationTimespan">The item's expiration timespan.</param>
        /// <param name="useSlidingExpiry">Use the sliding expiry strategy.</param>
        public void StoreObject(string key, object value, TimeSpan expirationTimespan, bool useSlidingExpiry)
        {
            _logger.TraceBegin();

            // A null value is skipped quietly, so storing null never replaces or removes an entry
            // already there.
            if (value != null)
            {
                var policy = new MemoryCacheEntryOptions();
                if (useSlidingExpiry)
                {
                    policy.SlidingExpiration = expirationTimespan;
                }
                else
                {
                    policy.AbsoluteExpirationRelativeToNow = expirationTimespan;
                }

                // Clear relies on this token to expire the entry, whatever its timed expiry.
                policy.AddExpirationToken(CreateClearToken());

                var cacheKey = GetCacheKeyWithPrefix(key);
                Storage.Set(cacheKey, value, policy);
                CacheCleaner?.AddKey(cacheKey);
            }

            _logger.TraceEnd();
        }

        /// <summary>
        ///     Puts an object in the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The item to cache.</param>
        public void StoreObject(string key, object value)
        {
            StoreObject(key, value, ItemLifeTimeSpan, UseSlidingExpiry);
        }

        /// <summary>
        ///     Puts an object in the cache.
        /// </summary>
        /// <param name="value">The item to cache.</param>
        public void StoreObject(object value)
        {
            StoreObject(NoKeyStorageKey, value);
        }

        /// <summary>
        ///     Removes an object from the cache.
        /// </summary>
        /// <param name="key">The key.</param>
        public void RemoveObject(string key)
        {
            _logger.TraceBegin();
            Storage.Remove(GetCacheKeyWithPrefix(key));
            _logger.TraceEnd();
        }

        /// <summary>
        ///     Removes all objects from the cache.
        /// </summary>
        public void Clear()
        {
            // Cancelling fires each entry's change token, so they expire together; the checks skip
            // an already cancelled source.
            lock (_clearLock)
            {
                if (_cancellationTokenSource != null
                    && !_cancellationTokenSource.IsCancellationRequested
                    && _cancellationTokenSource.Token.CanBeCanceled
                   )
                    _cancellationTokenSource.Cancel();

                _cancellationTokenSource?.Dispose();
                // A new source keeps entries written after Clear from starting out expired.
                _cancellationTokenSource = new CancellationTokenSource();
            }
        }

        #region IDisposable

        /// <summary>
        ///     Cleanup.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Performs the dispose.
        /// </summary>
        /// <param name="disposing">Indicates whether called from dispose method.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After Dispose the source is null, so any later store or GetOrCreate throws a
                // NullReferenceException when it reads the token.
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                if (_ownsStorage)
                {
                    Storage.Dispose();
                }
            }
        }

        #endregion

        private string GetCacheKeyWithPrefix(string key)
        {
            // With prefix "users", key "42" becomes "users.42"; a null or empty prefix leaves the
            // key unchanged.
            return !string.IsNullOrEmpty(_keyPrefix)
                ? $"{_keyPrefix}.{key}"
                : key;
        }

        private IChangeToken CreateClearToken()
        {
            lock (_clearLock)
            {
                return new CancellationChangeToken(_cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Uses the instance lifetime and expiry mode; per-call values are only possible through
        /// StoreObject.
        /// </summary>
        private void CacheSetOptions(ICacheEntry cacheEntry, object result)
        {
            if (UseSlidingExpiry)
            {
                cacheEntry.SlidingExpiration = ItemLifeTimeSpan;
            }
            else
            {
                cacheEntry.AbsoluteExpirationRelativeToNow = ItemLifeTimeSpan;
            }
            cacheEntry.AddExpirationToken(CreateClearToken());
            cacheEntry.Value = result;

        }
    }
}
