/*
 * Orders message handling by priority: a caller awaits WaitTurn with a message name, which queues
 * an empty task on a shared TaskPriorityQueue at the level mapped from that name and completes
 * once the queue runs it. Destroy cancels the token source and disposes the queue.
 */
using Dratavo.DorriRo.LiveSupport.Share.Collections;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

/// <inheritdoc />
public class TaskQueueOrderer : ITaskQueueOrderer
{
    /// <summary>
    /// Names match case-sensitively with the default string comparer; the four listed names get
    /// High and any other name gets Medium.
    /// </summary>
    private static readonly Dictionary<string, MessagePriority> _messagePriority
        = new()
        {
            { "SETUP", MessagePriority.High },
            { "TEARDOWN", MessagePriority.High },
            { "CALL_CANCEL", MessagePriority.High },
            { "CALL_EXIT", MessagePriority.High }
        };

    private readonly TaskPriorityQueue _queue = new(false);
    private readonly CancellationTokenSource _queueWorkerCancellation = new();

    public async Task WaitTurn(string messageName)
    {
        var priority = GetMessagePriority(messageName);

        switch (priority)
        {
            case MessagePriority.Normal:
                // The queued work does nothing; awaiting it only holds the caller until the queue
                // reaches its turn at this level.
                await _queue.ExecuteAsync(QueuePriority.Low, () => Task.CompletedTask);
                break;
            case MessagePriority.Medium:
                await _queue.ExecuteAsync(QueuePriority.Medium, () => Task.CompletedTask);
                break;
            case MessagePriority.High:
                await _queue.ExecuteAsync(QueuePriority.High, () => Task.CompletedTask);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(priority), priority, null);
        }
    }

    /// <inheritdoc />
    public void Destroy()
    {
        SafeOperation.ExecuteSafe(() => _queueWorkerCancellation.Cancel());
        SafeOperation.ExecuteSafe(() => _queue.Dispose());
    }

    private static MessagePriority GetMessagePriority(string messageName)
    {
        // A null messageName makes TryGetValue throw ArgumentNullException.
        if (!_messagePriority.TryGetValue(messageName, out var priority))
        {
            priority = MessagePriority.Medium;
        }

        return priority;
    }
}
