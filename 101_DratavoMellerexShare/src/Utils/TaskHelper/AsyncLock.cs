namespace Dratavo.Mellerex.Share.Utils.TaskHelper;

public sealed class AsyncLock
{
    public struct Releaser : IDisposable, IAsyncDisposable
    {
        private readonly AsyncLock _toRelease;

        public Releaser(AsyncLock parent)
        {
            _toRelease = parent;
        }

        public void Dispose()
        {
            _toRelease.Release();
        }

        public async ValueTask DisposeAsync()
        {
            _toRelease.Release();
            await Task.CompletedTask;
        }
    }

    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly object _syncLock = new();
    private readonly AsyncLocal<int> _lockCount = new();

    public ValueTask<Releaser> LockAsync()
    {
        var wait = false;

        lock (_syncLock)
        {
            if (_lockCount.Value == 0)
            {
                wait = true;
                _lockCount.Value = 1;
            }
            else _lockCount.Value += 1;
        }

        if (wait)
            return new ValueTask<Releaser>(_semaphore.WaitAsync()
                .ContinueWith((_, thisObj) => new Releaser((AsyncLock) thisObj!), this));

        return new ValueTask<Releaser>(new Releaser(this));
    }

    /// <summary>
    /// This would make sure that the code block which has used by using statement
    /// till thats its been disposed would only be executed by the first thread.
    /// in other words all other threads have to be on the wait
    /// untill first thread fully executed the protected code and asyn lock is been disposed
    /// </summary>
    /// <param name="handler"></param>
    /// <returns></returns>
    public async Task LockAsync(Func<Task> handler)
    {
        using (await LockAsync())
        {
            await handler();
        }
    }

    /// <summary>
    /// This would make sure that the code block which has used by using statement
    /// till thats its been disposed would only be executed by the first thread.
    /// in other words all other threads have to be on the wait
    /// untill first thread fully executed the protected code and asyn lock is been disposed
    /// </summary>
    /// <param name="handler"></param>
    /// <returns></returns>
    public async Task<T> LockAsync<T>(Func<Task<T>> handler)
    {
        using (await LockAsync())
        {
            return await handler();
        }
    }

    /// <summary>
    /// This would make sure that the code block which has used by using statement
    /// till thats its been disposed would only be executed by the first thread.
    /// in other words all other threads have to be on the wait
    /// untill first thread fully executed the protected code and asyn lock is been disposed
    /// </summary>
    /// <param name="handler"></param>
    /// <returns></returns>
    public T Lock<T>(Func<T> handler)
    {
        var releaser = LockAsync().Result;
        try
        {
            return handler();
        }
        finally
        {
            releaser.Dispose();
        }
    }

    private void Release()
    {
        lock (_syncLock)
        {
            var i = --_lockCount.Value;

            if (i == 0)
                _semaphore.Release();
        }
    }
}
