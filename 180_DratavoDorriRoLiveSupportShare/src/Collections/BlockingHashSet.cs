/*
 * Wraps a HashSet and locks on that same set in every member, so calls from different threads run
 * one at a time. The set is private and no member returns it, so callers cannot iterate it or hold
 * the lock across calls. A Contains followed by an Add is two separate locked steps, not one
 * atomic check-and-add.
 */
using System.Collections;

namespace Dratavo.DorriRo.LiveSupport.Share.Collections;

/// <summary>
/// BlockingHashSet is a thread-safe hash set that blocks threads when accessing the underlying hash set.
/// </summary>
/// <typeparam name="T"></typeparam>
public class BlockingHashSet<T>
{
    private readonly HashSet<T> _items = [];

    public BlockingHashSet()
    {
    }

    public BlockingHashSet(IEnumerable<T> collection)
    {
        if (collection == null)
        {
            throw new ArgumentNullException(nameof(collection));
        }

        // Duplicates in the supplied collection collapse to a single entry.
        _items = new HashSet<T>(collection);
    }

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

    public bool Contains(T item)
    {
        lock (_items)
        {
            return _items.Contains(item);
        }
    }

    public void Add(T item)
    {
        lock (_items)
        {
            _items.Add(item);
        }
    }

    public bool Remove(T item)
    {
        lock (_items)
        {
            return _items.Remove(item);
        }
    }

    public void Clear()
    {
        lock (_items)
        {
            _items.Clear();
        }
    }
}
