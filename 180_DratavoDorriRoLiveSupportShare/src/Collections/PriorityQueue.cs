using System.Collections.Concurrent;

namespace Dratavo.DorriRo.LiveSupport.Share.Collections;

/// <summary>
/// This implementation blocks the caller thread when all queues are empty.
/// </summary>
/// <typeparam name="T"></typeparam>
public class PriorityQueue<T> : IDisposable, IAsyncDisposable
{
    // A queue is represented by `BlockingCollection<T>`.
    // `_queues.Length` is the number of priorities.
    private readonly BlockingCollection<T>[] _queues =
    [
        new BlockingCollection<T>(),
        new BlockingCollection<T>(),
        new BlockingCollection<T>(),
        new BlockingCollection<T>()
    ];

    public void Enqueue(QueuePriority priority, T value)
    {
        // The priority value is used directly as an array index, so it must lie in 0..3 or this
        // throws. Adding after Dispose throws.
        _queues[(int) priority].Add(value);
    }

    public Task EnqueueAsync(QueuePriority priority, T value)
    {
        return Task.Run(() =>
        {
            _queues[(int) priority].Add(value);
        });
    }

    public bool TryDequeue(out T item)
    {
        // TakeFromAny scans the array in order, so lower indices are always served first. This
        // call returns false at once when every queue is empty.
        return BlockingCollection<T>.TryTakeFromAny(_queues, out item) != -1;
    }

    public T Dequeue()
    {
        // Start the dequeuing action. This will block while the entire collection is empty.
        BlockingCollection<T>.TakeFromAny(_queues, out var item);
        // This throws once all queues are marked complete and empty.
        return item;
    }

    public Task<T> DequeueAsync()
    {
        // Start the dequeuing action. This will block while the entire collection is empty.
        return Task.Run(() =>
        {
            BlockingCollection<T>.TakeFromAny(_queues, out var item);
            return item;
        });
    }

    public void Dispose()
    {
        foreach (var queue in _queues)
        {
            // CompleteAdding wakes blocked takers; they throw once the queues are empty and do not
            // wait forever.
            queue.CompleteAdding();
        }

        GC.SuppressFinalize(this);
    }

    public async ValueTask DisposeAsync()
    {
        await Task.Run(Dispose);
        GC.SuppressFinalize(this);
    }
}
