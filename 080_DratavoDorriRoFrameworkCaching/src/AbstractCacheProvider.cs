/*
 * Base for in-memory caches that fill a dictionary on demand and refill it once a fixed timeout
 * has passed. GetItems checks freshness under an upgradeable read lock. When the cache is stale it
 * calls PopulateItemsUnderLock, which takes the write lock, empties the dictionary, runs the
 * derived PopulateItems and then records the refresh time. The lookup, removal, populate and clear
 * paths all use one ReaderWriterLockSlim, which derived classes reach through SyncRoot. Change
 * messages go through HandleDataSourceChanged to an overridable handler, and Clear makes the next
 * GetItems refill.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;

namespace Dratavo.DorriRo.Framework.Caching
{
    public abstract class AbstractCacheProvider<TKey, TValue> : ICacheProvider<TKey, TValue>
    {
        private readonly TimeSpan _cacheRefreshTimeout;
        /// <summary>
        /// Null until the first populate, and IsCacheOutdated treats null as outdated.
        /// HandleDataSourceChanged sets it only while it is still null.
        /// </summary>
        private DateTime? _lastRefreshTime;

        protected ILog Log
        {
            get;
        }

        protected ReaderWriterLockSlim SyncRoot
        {
            get;
        }

        protected Dictionary<TKey, TValue> CachedItems
        {
            get;
        }

        protected bool PopulateMethodCalled
        {
            get;
            set;
        }

        /// <summary>
        /// Stays true once a populate has run, even if that populate added nothing, so an empty
        /// data source still counts as populated.
        /// </summary>
        public bool IsPopulated => CachedItems.Count > 0 || PopulateMethodCalled;

        protected AbstractCacheProvider(TimeSpan cacheRefreshTimeout)
        {
            // A zero timeout throws here; with it, nearly every GetItems call would see the cache
            // as outdated and reload it.
            if (cacheRefreshTimeout == default(TimeSpan))
            {
                throw new ArgumentNullException(nameof(cacheRefreshTimeout));
            }

            _cacheRefreshTimeout = cacheRefreshTimeout;
            Log = LogManager.GetLogger(GetType().FullName);
            // SupportsRecursion lets a thread that already holds the lock enter it again. For
            // example, a PopulateItems override may call TryGetValue or Remove while the write
            // lock is held.
            SyncRoot = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            CachedItems = new Dictionary<TKey, TValue>();
        }

        public virtual IDictionary<TKey, TValue> GetItems()
        {
            // Only one thread can hold upgradeable mode at a time, so concurrent GetItems callers
            // queue here and just one of them repopulates. TryGetValue readers keep running
            // alongside until the write lock is taken.
            SyncRoot.EnterUpgradeableReadLock();

            try
            {
                // Refills when no populate has run yet (new instance or after Clear) or when the
                // timeout has passed.
                if (!PopulateMethodCalled || IsCacheOutdated())
                {
                    Log.DebugFormat("{0} is {1}. Populating cache items now.", GetType().Name, PopulateMethodCalled ? "out of date" : "unpopulated");
                    PopulateItemsUnderLock();
                }

                // Returns a copy so the caller can enumerate after the lock is released without
                // racing later writes. Adding or removing keys in the copy does not change the
                // cache.
                return new Dictionary<TKey, TValue>(CachedItems);
            }
            finally
            {
                SyncRoot.ExitUpgradeableReadLock();
            }
        }

        protected virtual bool IsCacheOutdated()
        {
            if (_lastRefreshTime.HasValue)
            {
                // Example: refreshed at 12:00 UTC with a 5-minute timeout, the cache counts as
                // outdated once UtcNow passes 12:05.
                return _lastRefreshTime.Value.Add(_cacheRefreshTimeout) < DateTime.UtcNow;
            }

            return true;
        }

        protected void PopulateItemsUnderLock()
        {
            Log.TraceBegin();

            SyncRoot.EnterWriteLock();

            try
            {
                // Emptying first makes each populate a full replacement, so keys no longer
                // produced by PopulateItems disappear.
                if (CachedItems.Count > 0)
                {
                    CachedItems.Clear();
                }

                PopulateItems();
                // These two are set only after PopulateItems returns. If it throws, they keep
                // their old values and the next GetItems tries again.
                PopulateMethodCalled = true;
                _lastRefreshTime = DateTime.UtcNow;
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Runs with the write lock held. When called from PopulateItemsUnderLock, the dictionary
        /// has just been emptied.
        /// </summary>
        protected abstract void PopulateItems();

        /// <summary>
        /// Drops only the local entry and leaves the populate state alone, so GetItems does not
        /// reload it before the timeout.
        /// </summary>
        public bool Remove(TKey key)
        {
            SyncRoot.EnterWriteLock();

            try
            {
                return CachedItems.Remove(key);
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }
        }

        /// <summary>
        /// Uses the read lock only, so it never triggers a populate. Before anything has filled the
        /// cache, it finds nothing.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            SyncRoot.EnterReadLock();

            try
            {
                return CachedItems.TryGetValue(key, out value);
            }
            finally
            {
                SyncRoot.ExitReadLock();
            }
        }

        public void HandleDataSourceChanged(IMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            Log.TraceBegin();

            SyncRoot.EnterWriteLock();

            try
            {
                HandleDataSourceChangedMessage(message);
                PopulateMethodCalled = true;
                // Keeps an existing refresh time, so a change message does not push back the next
                // timed reload.
                _lastRefreshTime = _lastRefreshTime ?? DateTime.UtcNow;
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Runs under the write lock taken by HandleDataSourceChanged. The default reloads through
        /// PopulateItems; overrides can apply just the change the message describes.
        /// </summary>
        protected virtual void HandleDataSourceChangedMessage(IMessage message)
        {
            PopulateItems();
        }

        public virtual void Clear()
        {
            Log.TraceBegin();

            SyncRoot.EnterWriteLock();

            try
            {
                CachedItems.Clear();
                // Resetting the flag is enough to force a refill: GetItems checks it before
                // looking at the refresh time.
                PopulateMethodCalled = false;
            }
            finally
            {
                SyncRoot.ExitWriteLock();
            }

            Log.TraceEnd();
        }

        #region Disposing

        private bool _isDisposed;

        ~AbstractCacheProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The lock is disposed only on an explicit Dispose. The finalizer path skips managed
        /// objects, and repeated calls do nothing after the first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    SyncRoot?.Dispose();
                }

                _isDisposed = true;
            }
        }

        #endregion
    }
}
