/*
 * Races a task against a Task.Delay timer and stops the timer when the task wins; the task itself
 * is not cancelled and keeps running after a timeout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper
{
    public static class TaskExtensions
    {
        public static async Task<T> WithTimeout<T>(this Task<T> task, int msTimeout = 5000)
        {
            using CancellationTokenSource timeoutCancellationTokenSource = new();

            var completedTask = await Task.WhenAny(task, Task.Delay(msTimeout, timeoutCancellationTokenSource.Token));
            // On timeout the caller gets default(T), such as null or 0; otherwise awaiting the
            // finished task returns its result or rethrows its exception.
            if (completedTask != task) return default;
            timeoutCancellationTokenSource.Cancel();
            return await task;
        }
        public static async Task WithTimeout(this Task task, int msTimeout = 5000)
        {
            using CancellationTokenSource timeoutCancellationTokenSource = new();

            var completedTask = await Task.WhenAny(task, Task.Delay(msTimeout, timeoutCancellationTokenSource.Token));
            // This overload reports neither a timeout nor the task's outcome; it only waits up to
            // msTimeout, 5000 ms by default.
            if (completedTask == task)
                timeoutCancellationTokenSource.Cancel();

        }
        public static async Task<bool> WithTimeout(this Task task, TimeSpan timeSpan)
        {
            using CancellationTokenSource timeoutCancellationTokenSource = new();

            var completedTask = await Task.WhenAny(task, Task.Delay(timeSpan, timeoutCancellationTokenSource.Token));
            // True means the task finished in time, whether it succeeded, failed or was cancelled.
            if (completedTask != task) return false;
            timeoutCancellationTokenSource.Cancel();
            return true;

        }
    }
}
