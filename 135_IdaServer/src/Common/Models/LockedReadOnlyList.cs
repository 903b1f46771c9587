/*
 * Adds an indexer that reads from the wrapped list under SyncRoot. The parameterless and
 * locker-only constructors start from an empty List<T>.
 */
using System.Collections.Generic;

namespace Ida.Server.Common.Models
{
    /// <summary>
    /// Perform actions while this list has a read lock
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LockedReadOnlyList<T> : LockedReadOnlyCollection<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// Indexing requires Value to be an IReadOnlyList&lt;T&gt;. List&lt;T&gt; qualifies, but an
        /// arbitrary IEnumerable&lt;T&gt; fails at the cast.
        /// </summary>
        private IReadOnlyList<T> ReadOnlyList => (IReadOnlyList<T>)Value;

        public LockedReadOnlyList() : base(new List<T>())
        {
        }

        public LockedReadOnlyList(IEnumerable<T> enumerable) : base(enumerable)
        {
        }

        public LockedReadOnlyList(object locker) : base(new List<T>(), locker)
        {
        }

        public LockedReadOnlyList(IEnumerable<T> enumerable, object locker) : base(enumerable, locker)
        {
        }

        public T this[int index]
        {
            get
            {
                lock (SyncRoot)
                {
                    return ReadOnlyList[index];
                }
            }
        }
    }
}
