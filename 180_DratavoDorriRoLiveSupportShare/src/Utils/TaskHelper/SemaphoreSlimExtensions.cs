/*
 * Runs a delegate while holding one slot of a SemaphoreSlim. Each overload waits for a slot, runs
 * the delegate, then releases the slot in a finally block, so the slot is returned even when the
 * delegate throws; that exception still reaches the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;

public static class SemaphoreSlimExtensions
{
    public static async Task LockAsync(this SemaphoreSlim semaphoreSlim, Func<Task> action)
    {
        await semaphoreSlim.WaitAsync();
        try
        {
            await action();
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    public static async Task<T> LockAsync<T>(this SemaphoreSlim semaphoreSlim, Func<Task<T>> action)
    {
        await semaphoreSlim.WaitAsync();
        try
        {
            return await action();
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    public static async Task<T> LockAsync<T>(
        this SemaphoreSlim semaphoreSlim,
        Func<T> action
    )
    {
        await semaphoreSlim.WaitAsync();
        try
        {
            // The delegate runs synchronously while the slot is held.
            return action();
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }
}
