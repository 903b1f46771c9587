namespace Dratavo.Mellerex.Share.Utils.TaskHelper;

public static class TaskExtensions
{
    /// <summary>
    /// Await a task until either the task completes or the time expires.
    /// </summary>
    /// <typeparam name="T">Task return type.</typeparam>
    /// <param name="task">Task being awaited.</param>
    /// <param name="msTimeout">Specify timeout duration in ms. Default is 5000 ms.</param>
    /// <returns>The result of the task if it completed, else default(T).</returns>
    public static async Task<T> WithTimeout<T>(this Task<T> task, int msTimeout = 5000)
    {
        using var timeoutCancellationTokenSource = new CancellationTokenSource();
        var completedTask = await Task.WhenAny(task, Task.Delay(msTimeout, timeoutCancellationTokenSource.Token));
        if (completedTask == task)
        {
            timeoutCancellationTokenSource.Cancel();
            return await task;  // Very important in order to propagate exceptions
        }

        return default;
    }

    public static async Task WithTimeout(this Task task, int msTimeout = 5000)
    {
        using var timeoutCancellationTokenSource = new CancellationTokenSource();
        var completedTask = await Task.WhenAny(task, Task.Delay(msTimeout, timeoutCancellationTokenSource.Token));
        if (completedTask == task)
        {
            timeoutCancellationTokenSource.Cancel();
        }
    }

    /// <summary>
    /// Waits for task execution for the given time and proceeds after that
    /// </summary>
    /// <param name="task"></param>
    /// <param name="timeSpan"></param>
    /// <returns></returns>
    public static async Task<bool> WithTimeout(this Task task, TimeSpan timeSpan)
    {
        using var timeoutCancellationTokenSource = new CancellationTokenSource();
        var completedTask = await Task.WhenAny(task, Task.Delay(timeSpan, timeoutCancellationTokenSource.Token));
        var finishedSuccessfully = completedTask == task;
        if (finishedSuccessfully)
        {
            timeoutCancellationTokenSource.Cancel();
        }

        return finishedSuccessfully;
    }
}
