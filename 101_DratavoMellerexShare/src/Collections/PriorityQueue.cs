namespace Dratavo.Mellerex.Share.Collections
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;

    /// <summary>
    /// Priority queue.
    /// </summary>
    /// <typeparam name="T">The type of the elements in the queue.</typeparam>
    public class PriorityQueue<T> : IDisposable, IAsyncDisposable
    {
        private readonly BlockingCollection<T>[] _queues = { new BlockingCollection<T>(), new BlockingCollection<T>(), new BlockingCollection<T>(), new BlockingCollection<T>() };

        /// <summary>
        /// Use Enqueue(), if you are enqueuing and then dequeuing synchronously consecutively.
        /// </summary>
        public void Enqueue(QueuePriority priority, T value)
        {
            _queues[(int)priority].Add(value);
        }

        /// <summary>
        /// To avoid deadlock in .NET Core. this will spawn a new thread, use EnqueueAsync() when you want to enqueue and then dequeue asynchronously 
        /// or is trying dequeueing in another thread. e.g. PriorityQueueExecutor.ExecuteAsync()
        /// <a href="https://stackoverflow.com/questions/62237355/asynchronous-trytake-in-net-core"></a>
        /// </summary>
        public Task EnqueueAsync(QueuePriority priority, T value)
        {
            return Task.Run(() => _queues[(int)priority].Add(value));
        }

        public bool TryDequeue(out T item)
        {
            return BlockingCollection<T>.TryTakeFromAny(_queues, out item) != -1;
        }

        public T Dequeue()
        {
            BlockingCollection<T>.TakeFromAny(_queues, out T item);
            return item;
        }

        public Task<T> DequeueAsync()
        {
            return Task.Run(() =>
            {
                BlockingCollection<T>.TakeFromAny(_queues, out T item);
                return item;
            });
        }

        public void Dispose()
        {
            foreach (BlockingCollection<T> queue in _queues)
            {
                queue.CompleteAdding();
            }
        }

        public async ValueTask DisposeAsync()
        {
            await Task.Run(Dispose);
        }
    }
}
