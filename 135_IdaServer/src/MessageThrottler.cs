/*
 * Limits how many messages are processed at once, through a process-wide Instance. WaitAsync waits
 * for a free slot and returns a WorkPass whose Dispose releases it, or null when throttling is
 * off. Passes are recycled through a shared queue. Init replaces the instance when the limit
 * changes and retires the old one once its last pass comes back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Ida.Server.Utils;

namespace Ida.Server
{
    sealed class MessageThrottler : IDisposable
    {
        static readonly LimitedCapacityQueue<WorkPass> _queue = new LimitedCapacityQueue<WorkPass>();

        readonly SemaphoreSlim _semaphore; // We are using a semaphore to limit how many messages are processed concurrently

        public MessageThrottler(int maxCount)
        {
            MaxCount = maxCount;
            _semaphore = maxCount > 0 ? new SemaphoreSlim(maxCount, maxCount) : null;
        }

        public static MessageThrottler Instance { get; private set; }
        public int MaxCount { get; }
        public bool Shutdown { get; set; }

        public static void Init(int maxCount)
        {
            var oldThrottler = Instance;
            // Nothing happens when the limit is unchanged. A missing instance counts as 0, so
            // Init(0) with no instance does nothing.
            if ((oldThrottler?.MaxCount ?? 0) == maxCount)
            {
                return;
            }

            if (maxCount > 0)
            {
                Instance = new MessageThrottler(maxCount);
                // For example, Init(4) sets the pass queue's capacity to 5.
                _queue.Capacity = maxCount + 1;
            }
            else
            {
                Instance = null;
            }

            if (oldThrottler != null)
            {
                oldThrottler.Shutdown = true;
                // The old throttler is disposed now only if all its slots are free. Otherwise,
                // because Shutdown is set, the WorkPass.Dispose that frees the last slot disposes
                // it.
                if (oldThrottler.MaxCount == oldThrottler._semaphore.CurrentCount)
                {
                    oldThrottler.Dispose();
                }
            }
        }

        public static async Task<IDisposable> WaitAsync(CancellationToken cancellationToken = default)
        {
            // Instance is read once, so the pass keeps the throttler whose semaphore it took even
            // if Init swaps Instance in the meantime. A cancelled wait throws
            // OperationCanceledException without taking a slot.
            var throttler = Instance;
            var semaphore = throttler?._semaphore;

            if (semaphore is null)
            {
                return null;
            }

            await semaphore.WaitAsync(cancellationToken);

            var pass = _queue.TryDequeue(out var queuedPass) ? queuedPass : new WorkPass();

            pass.Throttler = throttler;
            return pass;
        }

        public void Dispose()
        {
            _semaphore?.Dispose();
        }

        sealed class WorkPass : IDisposable
        {
            public MessageThrottler Throttler { get; set; }

            public void Dispose()
            {
                if (Throttler != null)
                {
                    var semaphore = Throttler._semaphore;
                    if (semaphore != null)
                    {
                        semaphore.Release();
                        if (Throttler.Shutdown && semaphore.CurrentCount == Throttler.MaxCount)
                        {
                            Throttler.Dispose();
                        }
                    }

                    // Clearing Throttler makes a second Dispose do nothing until the pass is
                    // handed out again from the queue.
                    Throttler = null;
                    _queue.TryEnqueue(this);
                }
            }
        }
    }
}
