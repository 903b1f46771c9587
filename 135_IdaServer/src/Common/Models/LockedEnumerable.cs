/*
 * Wraps a sequence so that enumeration hands a lock object to a DisposableLocker-based enumerator.
 * The lock object is the one given to the constructor or, if none was given, the wrapped sequence
 * itself. Setting Value unwraps a nested LockedEnumerable and rejects null. Derived collections
 * lock SyncRoot around Count and indexing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ida.Server.Common.Models
{
    /// <summary>
    /// Will lock an enumerable to ensure there are no changes when accessed
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LockedEnumerable<T> : IEnumerable<T>
    {
        private readonly object _lock;
        private IEnumerable<T> _value;

        public LockedEnumerable(IEnumerable<T> enumerable, object locker)
        {
            // Value is assigned before _lock, so this first assignment never takes the lock.
            Value = enumerable;
            _lock = locker;
        }

        public LockedEnumerable(IEnumerable<T> enumerable)
            : this(enumerable, null)
        {
        }

        /// <summary>
        /// Because Value rejects null, SyncRoot is never null after construction.
        /// </summary>
        public object SyncRoot => _lock ?? _value;

        public IEnumerable<T> Value
        {
            get => _value;
            set
            {
                // Only the inner sequence is kept, not the inner locker. For example, wrapping new
                // LockedEnumerable(list) stores list directly.
                if (value is LockedEnumerable<T> locked)
                {
                    value = locked.Value;
                }

                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (_lock != null)
                {
                    lock (_lock) _value = value;
                }
                else
                {
                    _value = value;
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The enumerator captures the current Value and SyncRoot, so a later Value assignment
            // does not affect a running enumeration.
            return new Enumerator(Value, SyncRoot);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Non-generic enumeration throws, so callers must enumerate through IEnumerable<T>.
            throw new NotSupportedException();
        }

        private class Enumerator : DisposableLocker, IEnumerator<T>
        {
            private readonly IEnumerator<T> _enumerator;

            public Enumerator(IEnumerable<T> enumerable, object locker) : base(locker)
            {
                _enumerator = enumerable.GetEnumerator();
            }

            public T Current => _enumerator.Current;

            object IEnumerator.Current => _enumerator.Current;

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            public void Reset()
            {
                _enumerator.Reset();
            }
        }
    }
}
