/*
 * Runs async delegates on background loops that take them from a PriorityQueue of Func<Task>.
 * There is one loop by default, or one per processor when concurrency is allowed. ExecuteAsync
 * only enqueues a wrapped delegate, so awaiting it ends once the item is queued, not when the
 * handler has run. Handler exceptions are swallowed both in that wrapper and in the worker loop.
 * Disposing cancels the shared token and completes adding on the queue.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Collections;

/// <summary>
/// This task queue has following characteristics:
/// <para>A task will be executed in the order of queue priority.</para>
/// <para>Unless concurrent execution is allowed, each task will be executed sequentially one by one.</para>
/// </summary>
public class TaskPriorityQueue : IDisposable, IAsyncDisposable
{
    private readonly PriorityQueue<Func<Task>> _taskQueue = new();
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    public TaskPriorityQueue(bool allowConcurrentExecution = false)
    {
        if (allowConcurrentExecution)
        {
            // With 8 processors, for example, eight loops start and up to eight handlers can run
            // at the same time.
            for (var i = 0; i < Environment.ProcessorCount; i++)
            {
                _ = Task.Run(() => DequeueAndExecuteTaskAsync(_cancellationTokenSource.Token));
            }
        }
        else
        {
            _ = Task.Run(() => DequeueAndExecuteTaskAsync(_cancellationTokenSource.Token));
        }
    }

    public async Task ExecuteAsync(QueuePriority priority, Func<Task> handler)
    {
        await _taskQueue.EnqueueAsync(priority, async () =>
        {
            try
            {
                await handler();
            }
            catch (Exception)
            {
            }
        });
    }

    private async Task DequeueAndExecuteTaskAsync(CancellationToken cancellationToken = default)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            // The token is checked only before this wait, so cancelling does not interrupt a
            // worker already waiting here for an item.
            var handler = await _taskQueue.DequeueAsync();
            try
            {
                await handler();
            }
            catch (Exception)
            {
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        _cancellationTokenSource.Cancel();
        await _taskQueue.DisposeAsync();
        GC.SuppressFinalize(this);
    }

    public void Dispose()
    {
        _cancellationTokenSource.Cancel();
        _taskQueue.Dispose();
        GC.SuppressFinalize(this);
    }
}
