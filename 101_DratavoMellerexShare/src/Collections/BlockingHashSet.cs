namespace Dratavo.Mellerex.Share.Collections
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Thread-safe HashSet backed by an underlying HashedSet with a lock around access
    /// over hashed set operations.
    /// </summary>
    /// <typeparam name="T">generic type to be inserted in hashset</typeparam>
    public class BlockingHashSet<T>
    {
        #region fields -------------------------------------------------------

        /// <summary>
        /// Internal object reference or HashSet.
        /// </summary>
        private readonly HashSet<T> _items = new HashSet<T>();

        #endregion

        #region constructor --------------------------------------------------

        /// <summary>
        /// Parameterless constructor for hash set.
        /// </summary>
        public BlockingHashSet()
        {
        }

        /// <summary>
        /// Parameterized constructor for hash set.
        /// </summary>
        /// <param name="collection">Collection to be inserted.</param>
        /// <exception cref="ArgumentNullException">Throws exception if collection is null.</exception>
        public BlockingHashSet(IEnumerable<T> collection)
        {
            if (collection is null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            _items = new HashSet<T>(collection);
        }

        #endregion



        #region methods ------------------------------------------------------

        /// <summary>
        /// Blocking count method.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_items)
                {
                    return _items.Count;
                }
            }
        }

        /// <summary>
        /// Blocking check if item is present in HashSet.
        /// </summary>
        /// <param name="item">Item to be checked for.</param>
        /// <returns>Boolean value to indicate if item is present in the collection.</returns>
        public bool Contains(T item)
        {
            lock (_items)
            {
                return _items.Contains(item);
            }
        }

        /// <summary>
        /// Blocking method to add an item into hashset.
        /// </summary>
        /// <param name="item">Item to be inserted.</param>
        public void Add(T item)
        {
            lock (_items)
            {
                _items.Add(item);
            }
        }

        /// <summary>
        /// Removes an item from the set.
        /// </summary>
        /// <param name="item">Item to be removed.</param>
        /// <returns><see langword="true"/> if the item has been removed.</returns>
        public bool Remove(T item)
        {
            lock (_items)
            {
                return _items.Remove(item);
            }
        }

        /// <summary>
        /// Removes all items from the set.
        /// </summary>
        public void Clear()
        {
            lock (_items)
            {
                _items.Clear();
            }
        }
        #endregion
    }
}
