/*
 * Races a task against a delay, throwing TimeoutException if the delay wins, without cancelling
 * the original task.
 */
namespace Dratavo.DorriRo.VideoAgent.ONVIF;

public static class TaskExtensions
{
    public static async Task<TResult> WithTimeout<TResult>(this Task<TResult> task, TimeSpan timeout)
    {
        if (await Task.WhenAny(task, Task.Delay(timeout)) == task)
        {
            return await task;
        }

        throw new TimeoutException();
    }
}
