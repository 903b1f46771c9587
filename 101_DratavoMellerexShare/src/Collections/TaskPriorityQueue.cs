/*
 * Runs queued asynchronous handlers in priority order on background worker loops. ExecuteAsync
 * puts each handler into a shared PriorityQueue. Every worker started by the constructor dequeues
 * and awaits handlers one at a time until Dispose or DisposeAsync cancels the shared token.
 */
namespace Dratavo.Mellerex.Share.Collections
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class TaskPriorityQueue : IDisposable, IAsyncDisposable
    {
        private readonly PriorityQueue<Func<Task>> _queue = new PriorityQueue<Func<Task>>();

        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public TaskPriorityQueue(bool allowConcurrentExecution = false)
        {
            // With concurrency on, one worker starts per logical processor, so an eight-processor
            // machine runs up to eight handlers at once; otherwise a single worker runs them
            // strictly in turn.
            if (allowConcurrentExecution)
            {
                for (int i = 0; i < Environment.ProcessorCount; i++)
                {
                    _ = Task.Run(() => StartQueueProcessorAsync(_cancellationTokenSource.Token));
                }
            }
            else
            {
                _ = Task.Run(() => StartQueueProcessorAsync(_cancellationTokenSource.Token));
            }
        }

        public async Task ExecuteAsync(QueuePriority priority, Func<Task> handler)
        {
            // The returned task completes once the wrapped handler is queued, not after it has
            // run.
            await _queue.EnqueueAsync(priority, async () =>
            {
                try
                {
                    await handler();
                }
                catch (Exception) { /* Do not propagate exception to TaskPriorityQueue processor */ }
            });
        }

        private async Task StartQueueProcessorAsync(CancellationToken cancellationToken = default)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                Func<Task> handler = await _queue.DequeueAsync();
                try
                {
                    await handler();
                }
                catch (Exception) { /* Do not propagate exception to TaskPriorityQueue processor */ }
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Cancelling first lets each worker leave its loop at its next check of the token.
            _cancellationTokenSource.Cancel();
            await _queue.DisposeAsync();
        }

        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
            _queue.Dispose();
        }
    }
}
