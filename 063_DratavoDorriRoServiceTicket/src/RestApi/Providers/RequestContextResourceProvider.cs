/*
 * Keeps resource objects of type T in an in-memory dictionary keyed by GUID, filled with Put, read
 * through GetResource and emptied with Remove. The dictionary is static, so every instance for the
 * same T shares the same entries, and entries stay until Remove is called.
 */
using System;
using System.Collections.Concurrent;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers
{
    using Framework.AccessControl.Providers;
    using Framework.Core;

    /// <summary>
    /// Implements the request context provider that caches resource information needed only for the 
    /// lifetime of an API request.
    /// </summary>
    /// <typeparam name="T">The resource type.</typeparam>
    public class RequestContextResourceProvider<T> : IRequestContextResourceProvider<T>
        where T : class, new()
    {
        #region Public Attributes

        public bool HasExtendedData { get; set; }

        #endregion

        #region IAccessControlResourceProvider<T> Implementation

        public T GetResource(string id)
        {
            // A null or empty id yields a fresh default T instead of a lookup; any other id must
            // parse as a GUID or Guid.Parse throws.
            if (string.IsNullOrEmpty(id))
            {
                return new T();
            }

            return Get(Guid.Parse(id));
        }

        public T GetExtendedResource(T entity)
        {
            return entity;
        }

        #endregion

        #region Public Member Functions

        /// <summary>
        /// An id that was never Put, or has been removed, raises NotFoundException.
        /// </summary>
        static T Get(Guid id)
        {
            object result;
            if (Cache.TryGetValue(id, out result))
            {
                return result as T;
            }

            throw new NotFoundException();
        }

        public void Put(Guid id, T value)
        {
            Cache[id] = value;
        }

        public void Remove(Guid id)
        {
            object removed;
            Cache.TryRemove(id, out removed);
        }

        #endregion

        #region Private Attributes

        private static readonly ConcurrentDictionary<Guid, object> Cache = new ConcurrentDictionary<Guid, object>();

        #endregion
    }
}
