/*
 * Keeps a list of cache storages and clears each of them on Reset, wrapping the loop in
 * trace-begin and trace-end log entries.
 */
using System.Collections.Generic;
using log4net;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    /// <inheritdoc />
    public class CacheManager : ICacheManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CacheManager));
        /// <summary>
        /// Add does not check for null or duplicates, so a storage added twice is cleared twice by
        /// Reset.
        /// </summary>
        private readonly List<ICacheStorage> _caches = new List<ICacheStorage>();

        /// <inheritdoc />
        public int Count => _caches.Count;

        /// <inheritdoc />
        public void Add(ICacheStorage cacheStorage) => _caches.Add(cacheStorage);

        /// <inheritdoc />
        public void Reset()
        {
            log.TraceBegin();
            foreach (var cache in _caches)
            {
                cache.Clear();
            }

            log.TraceEnd();
        }
    }
}
