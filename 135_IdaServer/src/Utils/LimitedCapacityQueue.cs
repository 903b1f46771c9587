using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Ida.Server.Utils;

/// <summary>
/// Represents a thread-safe queue with a limited capacity, allowing enqueueing and dequeueing of items while
/// enforcing capacity constraints.
/// </summary>
/// <remarks>This queue is designed for concurrent use and ensures that the number of items does not exceed the
/// specified capacity. Attempts to enqueue when the queue is full may result in overflow behavior, which is controlled
/// by the caller using methods like <see cref="TryEnqueue"/>. The queue supports operations such as trimming to a
/// minimal size and clearing all items.  Functionality highlights: - Thread safety: All operations are thread-safe,
/// making the class suitable for multi-threaded scenarios. - Capacity management: The queue evaluates whether
/// enqueueing is allowed before adding an item. - Memory cleanup: Items implementing <see cref="IDisposable"/> are
/// automatically disposed during <see cref="Trim"/> operations.</remarks>
internal sealed class LimitedCapacityQueue<T>
{
    private readonly ConcurrentQueue<T> _queue = new();
    private int _count;

    /// <summary>
    /// Gets or sets the maximum number of items that can be stored in the queue.
    /// </summary>
    public int Capacity { get; set; }

    /// <summary>
    /// Gets the number of items currently stored in the queue.
    /// </summary>
    public int Count => _count;

    /// <summary>
    /// Attempts to add an item to the queue if the queue has not reached its capacity.
    /// </summary>
    /// <param name="item">The item to enqueue.</param>
    /// <returns><see langword="true"/> if the item was successfully enqueued; otherwise, <see langword="false"/>.</returns>
    public bool TryEnqueue(T item)
    {
        bool result;
        
        int capacity = Capacity;

        if ((Interlocked.Increment(ref _count) <= capacity) || (capacity <= 0))
        {
            _queue.Enqueue(item);
            result = true;
        }
        else
        {
            Interlocked.Decrement(ref _count);
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Adds an item to the queue and increments the internal count.
    /// </summary>
    /// <remarks>This method is thread-safe, ensuring that the internal count is updated atomically during
    /// the enqueue operation.</remarks>
    /// <param name="item">The item to enqueue.</param>
    /// <returns>The total number of items in the queue after the enqueue operation.</returns>
    public int Enqueue(T item)
    {
        _queue.Enqueue(item);
        
        return Interlocked.Increment(ref _count);
    }

    /// <summary>
    /// Attempts to remove and return the object at the beginning of the queue.
    /// </summary>
    /// <param name="item">When this method returns, contains the object removed from the queue, if the operation succeeded; otherwise, the
    /// default value for the type of the object. This parameter is passed uninitialized.</param>
    /// <returns><see langword="true"/> if an object was successfully removed and returned; otherwise, <see
    /// langword="false"/>.</returns>
    public bool TryDequeue(out T item)
    {
        bool result;
        
        if (_queue.TryDequeue(out item))
        {
            Interlocked.Decrement(ref _count);
            result = true;
        }
        else
        {
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Clears all items from the queue and resets the internal count.
    /// </summary>
    /// <remarks>This method is thread-safe and can be called concurrently with other queue operations.
    /// After execution, the queue will be empty.</remarks>
    public void Clear()
    {
        Interlocked.Exchange(ref _count, 0);

        _queue.Clear();
    }

    /// <summary>
    /// Removes items from the queue until the queue size is less than or equal to the specified minimal size.
    /// </summary>
    /// <remarks>Items that implement <see cref="IDisposable"/> are disposed when dequeued. This method
    /// ensures thread safety during the trimming process.</remarks>
    public void Trim(int minimalSize)
    {
        while ((_count > minimalSize) && TryDequeue(out var item))
        {
            (item as IDisposable)?.Dispose();
        }
    }
}
