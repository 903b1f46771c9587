/*
 * Holds each caller until its message's turn comes on a shared priority queue. The message name is
 * mapped to a priority, and an empty work item is queued at that priority. Awaiting that item
 * means the caller resumes only once the queue has run it. Destroy cancels the token source and
 * then disposes the queue; it has no link to the ordering logic.
 */
using Dratavo.Mellerex.Share.Collections;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers
{
    public class TaskQueueOrderer : ITaskQueueOrderer
    {
        private readonly TaskPriorityQueue _queue = new TaskPriorityQueue(false);
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Lookup uses the default case-sensitive string comparer, so "setup" falls through to
        /// Normal; names not listed here also get Normal.
        /// </summary>
        private static readonly Dictionary<string, MessagePriority> MessageNameToPriority = new Dictionary<string, MessagePriority>()
        {
            { "SETUP", MessagePriority.Critical },
            { "TEARDOWN", MessagePriority.Critical },
            { "CALL_CANCEL", MessagePriority.Critical },
            { "CALL_EXIT", MessagePriority.Critical },
        };

        /// <summary>
        /// The queued delegate does no work; awaiting it only waits until the queue reaches this
        /// priority slot. A null name throws from the dictionary lookup.
        /// </summary>
        public async Task WaitTurn(string messageName)
        {
            var priority = GetPriorityForMessage(messageName);
            switch (priority)
            {
                case MessagePriority.Critical:
                    await _queue.ExecuteAsync(QueuePriority.Critical, () => Task.CompletedTask);
                    break;
                case MessagePriority.High:
                    await _queue.ExecuteAsync(QueuePriority.High, () => Task.CompletedTask);
                    break;
                case MessagePriority.Normal:
                    await _queue.ExecuteAsync(QueuePriority.Normal, () => Task.CompletedTask);
                    break;
                default:
                    // Reached only if GetPriorityForMessage returns a MessagePriority value
                    // outside the three handled cases.
                    throw new ArgumentOutOfRangeException(nameof(priority), priority, null);
            }

        }

        public void Destroy()
        {
            // Cancel runs before Dispose, each inside its own ExecuteSafe call.
            SafeOperation.ExecuteSafe(() => cancellationTokenSource.Cancel());
            SafeOperation.ExecuteSafe(() => _queue.Dispose());
        }

        private static MessagePriority GetPriorityForMessage(string messageName)
        {
            if (!MessageNameToPriority.TryGetValue(messageName, out var priority))
            {
                return MessagePriority.Normal;
            }

            return priority;
        }
    }
}
