/*
 * Runs an operation and sends any exception it throws to an error handler instead of letting it
 * propagate; an exception thrown by the handler itself does propagate.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;

public static class SafeOperation
{
    public static async Task ExecuteSafeAsync<T>(
        this T variable,
        Func<T, Task> operation,
        Func<T, Exception, Task> onError
    )
    {
        try
        {
            await operation(variable);
        }
        catch (Exception e)
        {
            await onError(variable, e);
        }
    }

    public static void ExecuteSafe(Action operation, Action<Exception> onError = null)
    {
        try
        {
            operation();
        }
        catch (Exception e)
        {
            // With no handler, the exception is swallowed and the call returns normally.
            onError?.Invoke(e);
        }
    }

    public static async Task ExecuteSafeAsync(
        Func<Task> operation,
        Func<Exception, Task> onError
    )
    {
        try
        {
            await operation();
        }
        catch (Exception e)
        {
            // This overload invokes the handler unconditionally, so a handler must be supplied.
            await onError(e);
        }
    }

    public static async Task ExecuteSafeAsync(
        Func<Task> operation,
        Action<Exception> onError = null
    )
    {
        try
        {
            await operation();
        }
        catch (Exception e)
        {
            onError?.Invoke(e);
        }
    }
}
