using System.Collections.Concurrent;
using System.Linq;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer
{
    /// <summary>
    /// Represents a connection context pool.
    /// </summary>
    /// <typeparam name="T">A sub type of <see cref="ConnectionContext" />.</typeparam>
    public sealed class ConnectionContextPool<T>
        where T : ConnectionContext
    {
        /// <summary>
        /// Contains the collection of pooled connection contexts mapped by their IDs.
        /// </summary>
        private readonly ConcurrentDictionary<int, T> _pool = new ConcurrentDictionary<int, T>();

        /// <summary>
        /// Gets the number of items in the pool.
        /// </summary>
        public int Count => _pool.Count;

        /// <summary>
        /// Adds the given context into the pool.
        /// </summary>
        /// <param name="context">Instance of the connection context.</param>
        public void Add(T context)
        {
            // A second context for the same connection replaces the first without disconnecting
            // it.
            int key = context.Connection.GetHashCode();
            _pool[key] = context;
        }

        /// <summary>
        /// Finds the context by the given connection.
        /// </summary>
        /// <param name="connection">Instance of <see cref="ConnectionContext" />.</param>
        /// <returns>An instance of <see cref="ConnectionContext" />, or null if not found.</returns>
        public T Find(ICommConnection connection)
        {
            return Find(connection.GetHashCode());
        }

        /// <summary>
        /// Finds the context by the given key.
        /// </summary>
        /// <param name="key">The expected key</param>
        /// <returns>An instance of <see cref="ConnectionContext" />, or null if not found.</returns>
        public T Find(int key)
        {
            _pool.TryGetValue(key, out var context);
            return context;
        }

        /// <summary>
        /// Removes the context by the given connection from the pool.
        /// </summary>
        /// <param name="connection">Instance of <see cref="ConnectionContext" />.</param>
        /// <returns>True if the context was found and removed, false if not found.</returns>
        public bool Remove(ICommConnection connection)
        {
            return Remove(connection.GetHashCode());
        }

        /// <summary>
        /// Removes the context by the given key from the pool.
        /// </summary>
        /// <param name="key">The expected key.</param>
        /// <returns>True if the context was found and removed, false if not found.</returns>
        public bool Remove(int key)
        {
            return _pool.TryRemove(key, out var _);
        }

        /// <summary>
        /// Disconnects the connection associated with the given connection context and removes it from the pool.
        /// </summary>
        /// <param name="connection">Instance of <see cref="ICommConnection" />.</param>
        public void Disconnect(ICommConnection connection)
        {
            Disconnect(connection.GetHashCode());
        }

        /// <summary>
        /// Disconnects the connection associated with the given key and removes it from the pool.
        /// </summary>
        /// <param name="key">The expected key.</param>
        public void Disconnect(int key)
        {
            // The context is removed before the disconnect, so the pool never hands out a
            // connection that is closing; an unknown key does nothing.
            var context = Find(key);
            if (context != null)
            {
                Remove(key);
                context.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Clears all connection contexts from the pool.
        /// </summary>
        public void Clear()
        {
            // Clear only forgets the contexts and leaves their connections open.
            _pool.Clear();
        }

        /// <summary>
        /// Converts the pool to an array of instances of required type.
        /// </summary>
        /// <returns>An array of instances of required type.</returns>
        public T[] ToArray()
        {
            // A snapshot, so callers can enumerate it while other threads add or remove contexts.
            return _pool.Values.ToArray();
        }
    }
}
