/*
 * Runs an action while holding one count of the given semaphore and releases it in a finally
 * block, so a throwing action still frees the slot; the wait has no timeout or cancellation.
 */
namespace Dratavo.Mellerex.Share.Utils.TaskHelper;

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
    /// <summary>
    /// The synchronous action runs inline while the count is held.
    /// </summary>
    public static async Task<T> LockAsync<T>(this SemaphoreSlim semaphoreSlim, Func<T> action)
    {
        await semaphoreSlim.WaitAsync();
        try
        {
            return action();
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }
}
