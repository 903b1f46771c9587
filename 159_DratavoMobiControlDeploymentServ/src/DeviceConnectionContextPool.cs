using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer
{
    /// <summary>
    /// Represents a connection context pool.
    /// </summary>
    /// <typeparam name="T">A sub type of <see cref="ConnectionContext" />.</typeparam>
    public sealed class DeviceConnectionContextPool<T> : IDisposable
        where T : DeviceContext
    {
        /// <summary>
        /// Lock object used to synchronize access to _devicesByConnection and _devicesByDeviceId collections.
        /// </summary>
        private readonly ReaderWriterLockSlim _lockForDevices;

        /// <summary>
        /// Contains the collection of pooled connection contexts mapped by their connections.
        /// </summary>
        private readonly Dictionary<int, T> _devicesByConnection;

        /// <summary>
        /// Contains the collection of pooled connection contexts mapped by their Ids.
        /// </summary>
        private readonly Dictionary<string, T> _devicesByDeviceId;

        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of <see cref="DeviceConnectionContextPool{T}"/>.
        /// </summary>
        public DeviceConnectionContextPool()
        {
            // Without recursion, a thread already holding this lock must not take it again;
            // Disconnect calls Find and Remove one after the other instead of nesting them.
            _lockForDevices = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
            _devicesByConnection = new Dictionary<int, T>();
            _devicesByDeviceId = new Dictionary<string, T>();
        }

        /// <summary>
        /// Gets the number of items in the pool.
        /// </summary>
        public int Count
        {
            get
            {
                _lockForDevices.EnterReadLock();
                int count = _devicesByConnection.Count;
                _lockForDevices.ExitReadLock();
                return count;
            }
        }

        /// <summary>
        /// Adds the given context into the pool.
        /// </summary>
        /// <param name="context">Instance of the connection context.</param>
        public void Add(T context)
        {
            // Contexts with no connection or an empty device id are silently ignored, so both
            // indexes always hold the same context.
            if (context.Connection != null && !string.IsNullOrEmpty(context.DeviceId))
            {
                _lockForDevices.EnterWriteLock();
                _devicesByConnection[context.Connection.GetHashCode()] = context;
                // A reconnecting device replaces its id entry, while the old connection's entry
                // stays until it is removed.
                _devicesByDeviceId[context.DeviceId] = context;
                _lockForDevices.ExitWriteLock();
            }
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
            _lockForDevices.EnterReadLock();
            _devicesByConnection.TryGetValue(key, out var context);
            _lockForDevices.ExitReadLock();
            return context;
        }
            
        /// <summary>
        /// Finds the context by device Id.
        /// </summary>
        /// <param name="deviceId">Device id.</param>
        /// <returns>An instance of <see cref="ConnectionContext" />, or null if not found.</returns>
        public T FindByDeviceId(string deviceId)
        {
            T context = default(T);
            // Null or empty ids return null without taking the lock.
            if (!string.IsNullOrEmpty(deviceId))
            {
                _lockForDevices.EnterReadLock();
                _devicesByDeviceId.TryGetValue(deviceId, out context);
                _lockForDevices.ExitReadLock();
            }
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
            _lockForDevices.EnterWriteLock();

            var exists = _devicesByConnection.TryGetValue(key, out var deviceContext);
            if (exists)
            {
                _devicesByConnection.Remove(key);
                if (!string.IsNullOrEmpty(deviceContext.DeviceId))
                {
                    // The id entry is removed only if it still points at this context, so removing
                    // a stale connection does not drop the device's newer connection.
                    if (_devicesByDeviceId.TryGetValue(deviceContext.DeviceId, out var found) && found == deviceContext)
                    {
                        _devicesByDeviceId.Remove(deviceContext.DeviceId);
                    }
                }
            }

            _lockForDevices.ExitWriteLock();
            return exists;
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
            // After disposal the lock is gone, so Clear does nothing instead of throwing.
            if (_disposed)
            {
                return;
            }
            _lockForDevices.EnterWriteLock();
            _devicesByConnection.Clear();
            _devicesByDeviceId.Clear();
            _lockForDevices.ExitWriteLock();
        }

        /// <summary>
        /// Converts the pool to an array of instances of required type.
        /// </summary>
        /// <returns>An array of instances of required type.</returns>
        public T[] ToArray()
        {
            _lockForDevices.EnterReadLock();
            // The array is sized and filled under the same read lock, so the count cannot change
            // between the two steps.
            T[] contexts = new T[_devicesByConnection.Count];
            _devicesByConnection.Values.CopyTo(contexts, 0);
            _lockForDevices.ExitReadLock();
            return contexts;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clear must run before the disposed flag is set, or it would return early and
                // skip clearing.
                Clear();
                _disposed = true;
                // Dispose the ReaderWriterLockSlim distinctly
                _lockForDevices.Dispose();
            }
        }
    }
}
