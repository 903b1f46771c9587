/*
 * Queues find messages for DDS delivery. Each message is serialized into a JSON object and wrapped
 * as a DDS Message. Before the message is pushed onto the shared queue, the given priority zone
 * sets the scheduler's matching mode time.
 */
using Application.Core.DDS;
using Application.Core.DDS.Model;
using Application.Core.DDS.Services;
using Application.Features.FMD.FindMessages;
using Application.Features.FMD.Controllers;
using System.Text.Json;

namespace Application.Features.FMD.Contracts.Outgoing;

public class FindDdsMessenger
{
    private readonly ILogger<MonitorController> _logger;
    private readonly DdsScheduler _scheduler;
    private readonly DDSMessageQueue _messageQueue;

    public FindDdsMessenger(ILogger<MonitorController> logger, DdsScheduler scheduler, DDSMessageQueue messageQueue)
    {
        _logger = logger;
        _scheduler = scheduler;
        _messageQueue = messageQueue;
    }

    public void AddToDds<T>(T msg, PriorityZone priority) where T : FindMessage
    {
        // The message is serialized inside an i<T> rather than on its own, and the result is taken
        // as a JSON object for the DDS Message.
        var data = JsonSerializer.SerializeToNode(new i<T>(msg)).AsObject();

        switch (priority)
        {
            case PriorityZone.CRITICAL:
                _scheduler.SetCriticalModeTime();
                break;

            case PriorityZone.DANGEROUS:
                _scheduler.SetDangerModeTime();
                break;

            case PriorityZone.NORMAL:
                _scheduler.SetNormalModeTime();
                break;

            // An unrecognized priority is only logged. No scheduler mode is set, but the message
            // below is still pushed.
            default:
                _logger.LogError("Unexpected priority value: {priority}. Using default priority.", priority);
                break;
        }
        _messageQueue.Push(new Core.DDS.Model.Message(data));
    }
}
