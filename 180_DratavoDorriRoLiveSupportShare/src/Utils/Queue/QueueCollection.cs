/*
 * Runs delegates one at a time, in the order they were queued, on a single background loop, and
 * hands each result or exception back to the awaiting caller. Each QueueActionAsync overload wraps
 * its delegate so that the wrapper completes a TaskCompletionSource. It then enqueues the wrapper
 * and releases the semaphore once, so the semaphore's count follows the number of queued items.
 * The loop started by the constructor waits on that semaphore, then dequeues and awaits one
 * wrapper before taking the next. Dispose cancels the shared token, which ends the loop and
 * cancels the tasks of callers still waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Queue;

public class QueueCollection : IDisposable
{
    private readonly ILogger _logger;
    /// <summary>
    /// Starts at zero, so the loop blocks until the first item is signalled; each Release is paired
    /// with one Enqueue.
    /// </summary>
    private readonly SemaphoreSlim _mSemaphore = new(0);

    private readonly ConcurrentQueue<Func<Task>> _mTaskQueue = new();
    /// <summary>
    /// Shared stop signal: it ends the loop's wait and, through each caller's registration, cancels
    /// that caller's pending task.
    /// </summary>
    private readonly CancellationTokenSource _disposed = new();

    public QueueCollection(ILogger logger)
    {
        _logger = logger;
        // The loop runs for the object's whole life; without it, queued actions would never
        // execute.
        RunQueueLoop();
    }
    /// <summary>
    /// An action is added to the queue to execute in the queue thread.
    /// That avoids race condition issues when run in a different thread.
    /// This allow the code to await for the result of the action, while
    /// still being executed in a different thread. 
    /// </summary>
    /// <param name="action"></param>
    /// <returns></returns>
    public async Task<T> QueueActionAsync<T>(Func<Task<T>> action)
    {
        TaskCompletionSource<T> onFinished = new ();
        // If the queue is disposed before the action runs, this callback cancels the caller's
        // task; the registration is removed when the method returns.
        using var registration = _disposed.Token.Register(() => onFinished.TrySetCanceled());
        
        // The wrapper catches every exception, so a failing action faults only the caller's task
        // and the loop goes on to the next item.
        _mTaskQueue.Enqueue(async () =>
        {
            try
            {
                T result = await action();
                onFinished.SetResult(result);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error while executing queued action");
                onFinished.SetException(ex);
            }
        });
        // Release comes after Enqueue: the loop dequeues only after being signalled, so the item
        // is already in the queue when it wakes.
        _mSemaphore.Release();
        return await onFinished.Task;
    }
    
    public async Task QueueActionAsync(Func<Task> action)
    {
        TaskCompletionSource<object> onFinished = new ();
        using var registration = _disposed.Token.Register(() => onFinished.TrySetCanceled());
        
        _mTaskQueue.Enqueue(async () =>
        {
            try
            {
                await action();
                onFinished.SetResult(true);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error while executing queued action");
                onFinished.SetException(ex);
            }
        });
        _mSemaphore.Release();
        await onFinished.Task;
        
    }

    public async Task<T> QueueActionAsync<T>(Func<T> action)
    {
        TaskCompletionSource<T> onFinished = new ();
        using var registration = _disposed.Token.Register(() => onFinished.TrySetCanceled());
        
        _mTaskQueue.Enqueue(() =>
        {
            try
            {
                T result = action();
                onFinished.SetResult(result);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error while executing queued action");
                onFinished.SetException(ex);
            }

            return onFinished.Task;
        });
        _mSemaphore.Release();
        // The failure is only logged at debug level here; the second await below rethrows the same
        // exception or cancellation to the caller.
        try
        {
            await onFinished.Task;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Error while awaiting queued action");
        }
        return await onFinished.Task.ConfigureAwait(true);
    }

    public async Task QueueActionAsync(Action action)
    {
        TaskCompletionSource<bool> onFinished = new ();
        using var registration = _disposed.Token.Register(() => onFinished.TrySetCanceled());
        
        _mTaskQueue.Enqueue(() =>
        {
            try
            {
                action();
                onFinished.SetResult(true);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error while executing queued action");
                onFinished.SetException(ex);
            }
            return onFinished.Task;
        });
        _mSemaphore.Release();
        await onFinished.Task;
    }

    private void RunQueueLoop()
    {
        _logger.LogDebug("Initializing thread for running queue collection");
        Task.Run(async () =>
        {
            // Items still queued when cancellation is requested are never run; their callers'
            // tasks are cancelled.
            while (!_disposed.IsCancellationRequested)
            {
                Func<Task> task;
                bool gotTask;

                try
                {
                    // Wait
                    // We need to wait for the received signal
                    await _mSemaphore.WaitAsync(_disposed.Token);

                    // The semaphore was released once per enqueue, so a dequeue after a successful
                    // wait normally finds an item; an empty result is skipped by the check below.
                    gotTask = _mTaskQueue.TryDequeue(out task);
                }
                catch (OperationCanceledException)
                {
                    // Expected with task cancellations
                    break;
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Error while dequeuing tasks");
                    break;
                }

                if (!gotTask || task == null) continue;
                try
                {
                    // Awaited inside the loop, so the next item does not start until this one,
                    // including its asynchronous part, has finished.
                    await task();
                }
                catch (Exception e)
                {
                    _logger.LogError( e, "Caught unhandled exception while executing tasks");
                }
            }
        });
    }

    public void Dispose()
    {
        // Cancel runs before the token source and the semaphore are disposed, so the loop's wait
        // and all caller registrations see the cancellation first.
        _disposed.Cancel();
        _disposed.Dispose();
        _mSemaphore.Dispose();

        GC.SuppressFinalize(this);
    }
}
