/*
 * Exposes an array through read-only collection interfaces, each implemented explicitly, so
 * members are reachable only through an interface-typed reference. Reads such as enumeration,
 * count, indexer get, Contains, IndexOf and CopyTo forward to the array. Every mutating member
 * throws NotSupportedException, and IsReadOnly reports true. The primary constructor captures the
 * array reference, so later writes to that array show through the wrapper.
 */
using System.Collections;

/// <summary>
/// A thin wrapper around <typeparamref name="T"/>[] that exposes it as <see cref="IEnumerable{T}"/>.
/// </summary>
/// <remarks>
/// This allows consumers to switch from an array to a read-only collection without source-breaking changes.
/// </remarks>
/// <typeparam name="T">Item type.</typeparam>
internal sealed class ArrayAsEnumerableWrapper<T>(T[] items) : IEnumerable<T>, IReadOnlyCollection<T>, IReadOnlyList<T>, ICollection<T>, IList<T>
{
    #region IEnumerable<t> /IEnumerable

    /// <summary>
    /// The non-generic enumerator comes from Array.GetEnumerator and yields elements as object.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
        => items.GetEnumerator();

    /// <summary>
    /// The cast selects the array's typed enumerator instead of the non-generic one above.
    /// </summary>
    IEnumerator<T> IEnumerable<T>.GetEnumerator()
        => ((IEnumerable<T>)items).GetEnumerator();

    #endregion

    #region IReadOnlyCollection<t> /IReadOnlyList<t> /ICollection<t> /IList<t>

    int IReadOnlyCollection<T>.Count
        => items.Length;

    /// <summary>
    /// An out-of-range index surfaces the array's IndexOutOfRangeException.
    /// </summary>
    T IReadOnlyList<T>.this[int index]
        => items[index];

    int ICollection<T>.Count
        => items.Length;

    bool ICollection<T>.IsReadOnly
        => true;

    #endregion

    #region ICollection<t>

    void ICollection<T>.Add(T item)
        => throw new NotSupportedException();

    void ICollection<T>.Clear()
        => throw new NotSupportedException();

    /// <summary>
    /// Uses the array's own ICollection&lt;T&gt; implementation, which compares with
    /// EqualityComparer&lt;T&gt;.Default.
    /// </summary>
    bool ICollection<T>.Contains(T item)
        => ((ICollection<T>)items).Contains(item);

    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        => ((ICollection<T>)items).CopyTo(array, arrayIndex);

    bool ICollection<T>.Remove(T item)
        => throw new NotSupportedException();

    #endregion

    #region IList<T>

    T IList<T>.this[int index]
    {
        get => items[index];
        // Arrays allow element assignment, but this setter throws so the wrapper stays read-only.
        set => throw new NotSupportedException();
    }

    /// <summary>
    /// Returns -1 when the item is absent.
    /// </summary>
    int IList<T>.IndexOf(T item)
        => ((IList<T>)items).IndexOf(item);

    void IList<T>.Insert(int index, T item)
        => throw new NotSupportedException();

    void IList<T>.RemoveAt(int index)
        => throw new NotSupportedException();

    #endregion
}
