using System.Threading.Tasks;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

public static class TaskExtensions
{
    /// <summary>
    /// Waits up to timeout milliseconds. The task keeps running after a timeout; it is not
    /// cancelled.
    /// </summary>
    public static async Task AwaitWithTimeout(this Task task,
        int timeout,
        Action success = null,
        Action onTimeout = null)
    {
        var delay = Task.Delay(timeout);
        var completedTask = await Task.WhenAny(task, delay);
        if (completedTask == task)
        {
            // Awaiting the finished task surfaces any exception it ended with before success runs.
            await completedTask;
            success?.Invoke();
        }
        else
        {
            // A timeout is reported only through onTimeout, and no exception is thrown.
            onTimeout?.Invoke();
        }
    }
}
