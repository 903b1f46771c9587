using System.Collections.Generic;

namespace Ida.Server.Common.Models
{
    /// <summary>
    /// Every member locks SyncRoot, so callers sharing that root (for example via the locker
    /// constructor) see consistent updates.
    /// </summary>
    public class LockedCollection<T> : LockedReadOnlyCollection<T>, ICollection<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LockedCollection{T}"/> class around the specified collection.
        /// </summary>
        public LockedCollection(IEnumerable<T> enumerable)
            : base(enumerable)
        {}

        /// <summary>
        /// Initializes a new instance of the <see cref="LockedCollection{T}"/> class around the specified collection
        /// that locks on the specified synchronization root.
        /// </summary>
        public LockedCollection(IEnumerable<T> enumerable, object locker)
            : base(enumerable, locker)
        {}

        /// <summary>
        /// Gets a value indicating whether this collection is read only.
        /// </summary>
        public bool IsReadOnly => Collection.IsReadOnly;

        /// <summary>
        /// Adds the specified item to this collection.
        /// </summary>
        public void Add(T item)
        {
            lock (SyncRoot)
            {
                Collection.Add(item);
            }
        }

        /// <summary>
        /// Removes all items from this collection.
        /// </summary>
        public void Clear()
        {
            lock (SyncRoot)
            {
                Collection.Clear();
            }
        }

        /// <summary>
        /// Determines whether this collection contains the specified item.
        /// </summary>
        public bool Contains(T item)
        {
            lock (SyncRoot)
            {
                return Collection.Contains(item);
            }
        }

        /// <summary>
        /// Copies the items of this collection to an array, starting at the specified array index.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (SyncRoot)
            {
                Collection.CopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// Removes the specified item from this collection.
        /// </summary>
        public bool Remove(T item)
        {
            lock (SyncRoot)
            {
                return Collection.Remove(item);
            }
        }
        #region private properties
        /// <summary>
        /// The cast assumes the wrapped value implements ICollection&lt;T&gt;; otherwise members
        /// throw InvalidCastException.
        /// </summary>
        private ICollection<T> Collection => (ICollection<T>) Value;

        #endregion
    }
}
