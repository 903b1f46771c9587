/*
 * Runs an operation and hands any exception it throws to an error handler instead of the caller.
 */
namespace Dratavo.Mellerex.Share.Utils.TaskHelper;

public static class SafeOperation
{
    public static async Task ExecuteSafeAsync<T>(T variable, Func<T, Task> operation, Func<T, Exception, Task> onError)
    {
        try
        {
            await operation(variable);
        }
        catch (Exception exception)
        {
            // An exception thrown by the handler itself is not caught and reaches the caller.
            await onError(variable, exception);
        }
    }
    
    public static void ExecuteSafe(Action operation, Action<Exception> onError = null)
    {
        try
        {
            operation();
        }
        catch (Exception exception)
        {
            // With no handler, the exception is dropped silently.
            onError?.Invoke(exception);
        }
    }
    
    public static async Task ExecuteSafeAsync(Func<Task> operation, Func<Exception,Task> onError)
    {
        try
        {
            await operation();
        }
        catch (Exception exception)
        {
            // As above, a throwing handler's exception propagates to the caller.
            await onError(exception);
        }
    }

    public static async Task ExecuteSafeAsync(Func<Task> operation, Action<Exception> onError = null)
    {
        try
        {
            await operation();
        }
        catch (Exception exception)
        {
            onError?.Invoke(exception);
        }
    }
}
