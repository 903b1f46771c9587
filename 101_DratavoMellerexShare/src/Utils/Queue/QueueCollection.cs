/*
 * Runs queued delegates one at a time, in the order they were queued, on a single background loop
 * that the constructor starts. Each QueueActionAsync overload wraps the caller's delegate so its
 * result or exception lands in a TaskCompletionSource. It then enqueues the wrapper, signals the
 * semaphore and awaits that source. The loop waits on the semaphore, dequeues one wrapper and
 * awaits it before taking the next. Dispose cancels the shared token, which ends the loop and
 * cancels callers still awaiting.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Dratavo.Mellerex.Share.Utils.Queue;

public class QueueCollection : IDisposable
{
    private readonly ILogger _logger;

    /// <summary>
    /// Starts at zero and is released once per enqueue, so its count tracks wrappers not yet taken,
    /// and the loop blocks while the queue is empty.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(0);
    private readonly ConcurrentQueue<Func<Task>> _tasks = new();
    /// <summary>
    /// Shared by the loop and every pending caller, so cancelling it in Dispose stops both.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();

    public QueueCollection(ILogger logger)
    {
        _logger = logger;
        InitializeThread();
    }

    public async Task<T> QueueActionAsync<T>(Func<Task<T>> action)
    {
        var onFinished = new TaskCompletionSource<T>();
        // If Dispose runs while this caller is still awaiting, the caller gets a cancelled task;
        // the registration is dropped when the method returns.
        using var registration = _cancellationTokenSource.Token.Register(() => onFinished.TrySetCanceled());
        _tasks.Enqueue(async () =>
        {
            try
            {
                var data = await action();
                onFinished.SetResult(data);
            }
            catch (Exception e)
            {
                _logger.LogError("Error while executing queued action");
                onFinished.SetException(e);
            }
        });

        // Released only after Enqueue, so the wake-up it causes finds this wrapper already queued.
        _semaphore.Release();
        return await onFinished.Task;
    }

    public async Task QueueActionAsync(Func<Task> action)
    {
        var onFinished = new TaskCompletionSource<object>();
        using var registration = _cancellationTokenSource.Token.Register(() => onFinished.TrySetCanceled());
        _tasks.Enqueue(async () =>
        {
            try
            {
                await action();
                onFinished.SetResult(null);
            }
            catch (Exception e)
            {
                _logger.LogError("Error while executing queued action");
                onFinished.SetException(e);
            }
        });

        _semaphore.Release();
        await onFinished.Task;
    }


    public async Task<T> QueueActionAsync<T>(Func<T> action)
    {
        var onFinished = new TaskCompletionSource<T>();
        using var registration = _cancellationTokenSource.Token.Register(() => onFinished.TrySetCanceled());
        // The synchronous wrapper settles the source before returning its task, so the loop's
        // await finds it done; a fault also reaches the loop's catch and is logged there too.
        _tasks.Enqueue(() =>
        {
            try
            {
                var data =  action();
                onFinished.SetResult(data);
            }
            catch (Exception e)
            {
                _logger.LogError("Error while executing queued action");
                onFinished.SetException(e);
            }

            return onFinished.Task;
        });

        _semaphore.Release();
        try
        {
            // The first await only logs a failure at debug level; the second await returns the
            // value or rethrows the failure to the caller.
            await onFinished.Task;
        }
        catch (Exception e)
        {
            _logger.LogDebug($"Error while awaiting queued action {e}");
        }
        return await onFinished.Task;
    }

    public async Task QueueActionAsync(Action action)
    {
        var onFinished = new TaskCompletionSource<bool>();
        using var registration = _cancellationTokenSource.Token.Register(() => onFinished.TrySetCanceled());
        _tasks.Enqueue(() =>
        {
            try
            {
                action();
                onFinished.SetResult(true);
            }
            catch (Exception e)
            {
                _logger.LogError("Error while executing queued action");
                onFinished.SetException(e);
            }

            return onFinished.Task;
        });

        _semaphore.Release();
        await onFinished.Task;
    }

    /// <summary>
    /// Cancels before disposing, so the loop's pending WaitAsync ends with
    /// OperationCanceledException and waiting callers receive a cancelled task.
    /// </summary>
    public void Dispose()
    {
        _cancellationTokenSource.Cancel(); 
        _cancellationTokenSource.Dispose(); 
        _semaphore.Dispose();
    }

    private void InitializeThread()
    {
        _logger.LogDebug($"Initializing thread for running queue collection");
        Task.Run(async () =>
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                Func<Task> task;
                bool isDequeued;
                try
                {
                    // Passing the token lets Dispose wake an idle loop, which then breaks out
                    // instead of waiting forever.
                    await _semaphore.WaitAsync(_cancellationTokenSource.Token);
                    isDequeued = _tasks.TryDequeue(out task);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    _logger.LogError($"Error while dequeuing tasks: {e}");
                    break;
                }

                if (isDequeued && task != null)
                {
                    try
                    {
                        // actionAysnc should handle its exception itself
                        // if there is an exception, we have to make sure that the
                        // actionAsync would not let down the whole caling thead (which cosume queues) 
                        await task();
                    }
                    catch (Exception e)
                    {
                        // Faulted tasks returned by the synchronous wrappers end up here; the
                        // async wrappers catch their own exceptions.
                        _logger.LogError($"Caught unhandled exception while executing tasks: {e}");
                    }
                }
            }
        });
    }
}
