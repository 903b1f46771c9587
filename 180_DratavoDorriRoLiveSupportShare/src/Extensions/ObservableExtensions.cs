/*
 * Lets async handlers observe a sequence by wrapping each item's call in Observable.FromAsync.
 * SubscribeAsync uses Concat, so handlers run one after another in arrival order. The concurrent
 * overloads use Merge, so handlers overlap; the last overload also routes each call through a
 * SemaphoreSlim. The returned IDisposable ends the subscription.
 */
using System.Reactive.Linq;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;

namespace Dratavo.DorriRo.LiveSupport.Share.Extensions;

public static class ObservableExtensions
{
    public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<T, Task> onNextAsync)
    {
        return source
            .Select(item => Observable.FromAsync(() => onNextAsync(item)))
            .Concat()
            .Subscribe();
    }

    public static IDisposable SubscribeAsyncConcurrent<T>(this IObservable<T> source, Func<T, Task> onNextAsync)
    {
        return source
            .Select(item => Observable.FromAsync(() => onNextAsync(item)))
            .Merge()
            .Subscribe();
    }

    public static IDisposable SubscribeAsyncConcurrent<T>(this IObservable<T> source, Func<T, Task> onNextAsync, int maxConcurrent)
    {
        // One semaphore is created per subscription and shared by every item's call.
        var semaphore = new SemaphoreSlim(maxConcurrent, maxConcurrent);
        return source
            .Select(item => Observable.FromAsync(() => semaphore.LockAsync(() => onNextAsync(item))))
            .Merge()
            .Subscribe();
    }
}
