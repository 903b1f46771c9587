// Stands in for EasyCaching.InMemory's DefaultInMemoryCachingProvider (the EasyCaching.InMemory package is
// not served here): a named in-process cache whose entries expire after the time given when set.
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using EasyCaching.Core;

namespace EasyCaching.InMemory
{
    public class DefaultInMemoryCachingProvider : IEasyCachingProvider
    {
        private readonly ConcurrentDictionary<string, (object Value, DateTimeOffset ExpiresAt)> _entries = new();
        private readonly InMemoryOptions _options;

        public DefaultInMemoryCachingProvider(string name, InMemoryOptions options)
        {
            Name = name;
            _options = options;
            CacheStats = new CacheStats();
        }

        public string Name { get; }

        public bool IsDistributedCache => false;

        public bool UseLock => false;

        public int MaxRdSecond => _options.MaxRdSecond;

        public CachingProviderType CachingProviderType => CachingProviderType.InMemory;

        public CacheStats CacheStats { get; }

        public object Database => _entries;

        public ProviderInfo GetProviderInfo() => new()
        {
            CacheStats = CacheStats,
            EnableLogging = _options.EnableLogging,
            LockMs = _options.LockMs,
            MaxRdSecond = MaxRdSecond,
            ProviderName = Name,
            ProviderType = CachingProviderType,
            SerializerName = _options.SerializerName,
            SleepMs = _options.SleepMs,
        };

        public CacheValue<T> Get<T>(string cacheKey)
        {
            if (TryGetLive(cacheKey, out var value))
            {
                CacheStats.OnHit();
                return new CacheValue<T>((T)value, true);
            }

            CacheStats.OnMiss();
            return CacheValue<T>.NoValue;
        }

        public CacheValue<T> Get<T>(string cacheKey, Func<T> dataRetriever, TimeSpan expiration)
        {
            var cached = Get<T>(cacheKey);
            return cached.HasValue ? cached : SetRetrieved(cacheKey, dataRetriever(), expiration);
        }

        public void Set<T>(string cacheKey, T cacheValue, TimeSpan expiration)
        {
            ArgumentException.ThrowIfNullOrEmpty(cacheKey);
            var expiresAt = DateTimeOffset.UtcNow + expiration;
            if (MaxRdSecond > 0)
            {
                expiresAt = expiresAt.AddSeconds(Random.Shared.Next(MaxRdSecond));
            }

            if (_options.DBConfig.SizeLimit is { } limit && !_entries.ContainsKey(cacheKey) && _entries.Count >= limit)
            {
                // Full: make room from expired entries only.
                RemoveExpired();
                if (_entries.Count >= limit)
                {
                    return;
                }
            }

            _entries[cacheKey] = (cacheValue, expiresAt);
        }

        public bool TrySet<T>(string cacheKey, T cacheValue, TimeSpan expiration)
        {
            if (Exists(cacheKey))
            {
                return false;
            }

            Set(cacheKey, cacheValue, expiration);
            return Exists(cacheKey);
        }

        public void SetAll<T>(IDictionary<string, T> value, TimeSpan expiration)
        {
            foreach (var item in value)
            {
                Set(item.Key, item.Value, expiration);
            }
        }

        public bool Exists(string cacheKey) => TryGetLive(cacheKey, out _);

        public void Remove(string cacheKey) => _entries.TryRemove(cacheKey, out _);

        public void RemoveAll(IEnumerable<string> cacheKeys)
        {
            foreach (var key in cacheKeys)
            {
                Remove(key);
            }
        }

        public void RemoveByPrefix(string prefix) => RemoveAll(GetAllKeysByPrefix(prefix));

        public void RemoveByPattern(string pattern)
        {
            var regex = new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$");
            RemoveAll(_entries.Keys.Where(key => regex.IsMatch(key)).ToList());
        }

        public IEnumerable<string> GetAllKeysByPrefix(string prefix)
            => _entries.Keys.Where(key => key.StartsWith(prefix, StringComparison.Ordinal) && Exists(key)).ToList();

        public IDictionary<string, CacheValue<T>> GetAll<T>(IEnumerable<string> cacheKeys)
            => cacheKeys.Distinct().ToDictionary(key => key, Get<T>);

        public IDictionary<string, CacheValue<T>> GetByPrefix<T>(string prefix) => GetAll<T>(GetAllKeysByPrefix(prefix));

        public int GetCount(string prefix = "") => GetAllKeysByPrefix(prefix ?? string.Empty).Count();

        public void Flush() => _entries.Clear();

        public TimeSpan GetExpiration(string cacheKey)
            => _entries.TryGetValue(cacheKey, out var entry) && entry.ExpiresAt > DateTimeOffset.UtcNow
                ? entry.ExpiresAt - DateTimeOffset.UtcNow
                : TimeSpan.Zero;

        public Task<CacheValue<T>> GetAsync<T>(string cacheKey, CancellationToken cancellationToken = default)
            => Task.FromResult(Get<T>(cacheKey));

        public async Task<CacheValue<T>> GetAsync<T>(string cacheKey, Func<Task<T>> dataRetriever, TimeSpan expiration, CancellationToken cancellationToken = default)
        {
            var cached = Get<T>(cacheKey);
            return cached.HasValue ? cached : SetRetrieved(cacheKey, await dataRetriever(), expiration);
        }

        public Task<object> GetAsync(string cacheKey, Type type, CancellationToken cancellationToken = default)
            => Task.FromResult(TryGetLive(cacheKey, out var value) ? value : null);

        public Task SetAsync<T>(string cacheKey, T cacheValue, TimeSpan expiration, CancellationToken cancellationToken = default)
        {
            Set(cacheKey, cacheValue, expiration);
            return Task.CompletedTask;
        }

        public Task<bool> TrySetAsync<T>(string cacheKey, T cacheValue, TimeSpan expiration, CancellationToken cancellationToken = default)
            => Task.FromResult(TrySet(cacheKey, cacheValue, expiration));

        public Task SetAllAsync<T>(IDictionary<string, T> value, TimeSpan expiration, CancellationToken cancellationToken = default)
        {
            SetAll(value, expiration);
            return Task.CompletedTask;
        }

        public Task<bool> ExistsAsync(string cacheKey, CancellationToken cancellationToken = default) => Task.FromResult(Exists(cacheKey));

        public Task RemoveAsync(string cacheKey, CancellationToken cancellationToken = default)
        {
            Remove(cacheKey);
            return Task.CompletedTask;
        }

        public Task RemoveAllAsync(IEnumerable<string> cacheKeys, CancellationToken cancellationToken = default)
        {
            RemoveAll(cacheKeys);
            return Task.CompletedTask;
        }

        public Task RemoveByPrefixAsync(string prefix, CancellationToken cancellationToken = default)
        {
            RemoveByPrefix(prefix);
            return Task.CompletedTask;
        }

        public Task RemoveByPatternAsync(string pattern, CancellationToken cancellationToken = default)
        {
            RemoveByPattern(pattern);
            return Task.CompletedTask;
        }

        public Task<IEnumerable<string>> GetAllKeysByPrefixAsync(string prefix, CancellationToken cancellationToken = default)
            => Task.FromResult(GetAllKeysByPrefix(prefix));

        public Task<IDictionary<string, CacheValue<T>>> GetAllAsync<T>(IEnumerable<string> cacheKeys, CancellationToken cancellationToken = default)
            => Task.FromResult(GetAll<T>(cacheKeys));

        public Task<IDictionary<string, CacheValue<T>>> GetByPrefixAsync<T>(string prefix, CancellationToken cancellationToken = default)
            => Task.FromResult(GetByPrefix<T>(prefix));

        public Task<int> GetCountAsync(string prefix = "", CancellationToken cancellationToken = default) => Task.FromResult(GetCount(prefix));

        public Task FlushAsync(CancellationToken cancellationToken = default)
        {
            Flush();
            return Task.CompletedTask;
        }

        public Task<TimeSpan> GetExpirationAsync(string cacheKey, CancellationToken cancellationToken = default)
            => Task.FromResult(GetExpiration(cacheKey));

        private CacheValue<T> SetRetrieved<T>(string cacheKey, T value, TimeSpan expiration)
        {
            if (value is null)
            {
                return CacheValue<T>.NoValue;
            }

            Set(cacheKey, value, expiration);
            return new CacheValue<T>(value, true);
        }

        private bool TryGetLive(string cacheKey, out object value)
        {
            if (_entries.TryGetValue(cacheKey, out var entry))
            {
                if (entry.ExpiresAt > DateTimeOffset.UtcNow)
                {
                    value = entry.Value;
                    return true;
                }

                _entries.TryRemove(new KeyValuePair<string, (object, DateTimeOffset)>(cacheKey, entry));
            }

            value = null;
            return false;
        }

        private void RemoveExpired()
        {
            foreach (var key in _entries.Keys)
            {
                TryGetLive(key, out _);
            }
        }
    }
}
