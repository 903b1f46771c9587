/*
 * Subscribes async handlers to an observable, either one item at a time or concurrently, with an
 * optional cap on concurrency.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Mellerex.Share.Utils.TaskHelper;

namespace Dratavo.Mellerex.Share.Extensions
{
    public static class ObservableExtensions
    {
        public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<T, Task> onNextAsync)
        {
            // FromAsync defers each handler call until its inner observable is subscribed; Concat
            // subscribes the next one only after the previous task completes, so handlers run one
            // at a time in item order.
            IObservable<IObservable<Unit>> asyncOnNext =
                from item in source
                select Observable.FromAsync(() => onNextAsync(item));

            // A faulted task ends the combined stream, and no error handler is passed to
            // Subscribe. Disposing the result stops the subscription.
            return asyncOnNext.Concat().Subscribe();
        }

        public static IDisposable SubscribeAsyncConcurrent<T>(this IObservable<T> source, Func<T, Task> onNextAsync)
        {
            IObservable<IObservable<Unit>> x =
                from item in source
                select Observable.FromAsync(() => onNextAsync(item));
            // Merge subscribes each inner observable as it arrives, so handlers overlap without
            // limit.
            return x.Merge().Subscribe();
        }

        public static IDisposable SubscribeAsyncConcurrent<T>(this IObservable<T> source, Func<T, Task> onNextAsync, int maxConcurrent)
        {
            // The semaphore starts with maxConcurrent slots, and each handler runs inside
            // semaphore.LockAsync.
            var semaphore = new SemaphoreSlim(maxConcurrent, maxConcurrent);
            IObservable<IObservable<Unit>> x =
                from item in source
                select Observable.FromAsync(() => semaphore.LockAsync(() => onNextAsync(item)));

            return x.Merge().Subscribe();
        }
    }
}
