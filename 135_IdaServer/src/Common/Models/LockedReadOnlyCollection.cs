/*
 * Adds a Count that reads the wrapped sequence's count while holding SyncRoot.
 */
using System.Collections.Generic;

namespace Ida.Server.Common.Models
{
    /// <summary>
    /// Will perform actions in a lock when enumerating
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LockedReadOnlyCollection<T> : LockedEnumerable<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// Value must implement IReadOnlyCollection&lt;T&gt;. The constructors accept any
        /// IEnumerable&lt;T&gt;, so the cast fails with InvalidCastException only when Count is
        /// read.
        /// </summary>
        private IReadOnlyCollection<T> ReadOnlyCollection => (IReadOnlyCollection<T>)Value;

        public LockedReadOnlyCollection(IEnumerable<T> enumerable) : base(enumerable)
        {
        }

        public LockedReadOnlyCollection(IEnumerable<T> enumerable, object locker) : base(enumerable, locker)
        {
        }

        public int Count
        {
            get
            {
                lock (SyncRoot)
                {
                    return ReadOnlyCollection.Count;
                }
            }
        }

    }
}
