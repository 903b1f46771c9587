/*
 * A reentrant asynchronous lock: a one-slot SemaphoreSlim guards entry, and an AsyncLocal counter
 * records how many times the current async flow holds the lock. Nested LockAsync calls in that
 * flow enter without waiting. Each Releaser returned by LockAsync undoes one acquisition when
 * disposed, and the semaphore is released when the count returns to zero.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper
{
public sealed class AsyncLock
{
    private readonly object _innerLock;

    private readonly SemaphoreSlim _semaphore;

    private readonly AsyncLocal<int> _semaphoreHasBeenObtained;

    public AsyncLock()
    {
        _innerLock = new object();
        _semaphore = new SemaphoreSlim(1, 1);
        _semaphoreHasBeenObtained = new AsyncLocal<int>();
    }

    public ValueTask<Releaser> LockAsync()
    {
        var shouldWait = false;

        // Makes the read-modify-write of the counter atomic with respect to ReleaseLock.
        lock (_innerLock)
        {
            if (_semaphoreHasBeenObtained.Value == 0)
            {
                shouldWait = true;
                _semaphoreHasBeenObtained.Value = 1;
            }
            else
            {
                _semaphoreHasBeenObtained.Value++;
            }
        }

        // The Releaser is created only after the semaphore wait completes. AsyncLocal values flow
        // into child tasks, so work started while the lock is held also sees a nonzero count and
        // enters without waiting.
        return shouldWait
            ? new ValueTask<Releaser>(
                _semaphore.WaitAsync().ContinueWith(_ => new Releaser(this))
            )
            : new ValueTask<Releaser>(new Releaser(this));
    }

    private void ReleaseLock()
    {
        lock (_innerLock)
        {
            _semaphoreHasBeenObtained.Value--;

            // Example: the outer LockAsync sets the count to 1 and waits, and a nested call raises
            // it to 2; disposing both gives 1 then 0, and only the second dispose releases the
            // semaphore.
            if (_semaphoreHasBeenObtained.Value == 0)
            {
                _semaphore.Release();
            }
        }
    }
    public async Task LockAsync(Func<Task> handler)
    {
        using (await LockAsync())
        {
            await handler();
        }
    }

    public async Task<T> LockAsync<T>(Func<Task<T>> handler)
    {
        using (await LockAsync())
        {
            return await handler();
        }
    }

    public struct Releaser : IDisposable, IAsyncDisposable
    {
        private readonly AsyncLock _parent;

        public Releaser(AsyncLock parent)
        {
            _parent = parent;
        }

        public void Dispose()
        {
            _parent.ReleaseLock();
        }

        public async ValueTask DisposeAsync()
        {
            _parent.ReleaseLock();
            await Task.CompletedTask;
        }
    }
}
}
