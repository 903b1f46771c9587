using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Application.Abstractions;
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.DDS.Model;

namespace Application.Core.DDS.Model
{
    /// <summary>One queued data-delivery item: the JSON object sent to the server.</summary>
    public record Message(JsonObject Data);

    /// <summary>Wraps a message under the key "i" before it is queued.</summary>
    public record i<T>([property: JsonPropertyName("i")] T Item);
}

namespace Application.Core.DDS
{
    /// <summary>The data-delivery (DDS) queue that producers push to and the DDS job drains.</summary>
    public sealed class DDSMessageQueue
    {
        private readonly ConcurrentQueue<Message> _queue = new();

        public int Count => _queue.Count;

        public void Push(Message message) => _queue.Enqueue(message);

        public bool TryPop(out Message message) => _queue.TryDequeue(out message);
    }

    /// <summary>
    /// Sends the queued items to the server as one DATA_DELIVERY_MSG over Comm; while Comm is down
    /// the items stay queued for the next run.
    /// </summary>
    public sealed class DataDeliveryController(DDSMessageQueue queue, ICommManagerService comm, ILogger<DataDeliveryController> logger)
    {
        public async Task Deliver()
        {
            if (queue.Count == 0 || !comm.IsConnected || !comm.IsAuthenticated)
            {
                return;
            }

            var items = new JsonArray();
            while (queue.TryPop(out var message))
            {
                items.Add(message.Data);
            }

            logger.LogDebug("Delivering {Count} DDS items", items.Count);
            await comm.SendMuxMessage(new DeviceMuxMessage
            {
                MessageType = DeviceMuxMessageKind.DATA_DELIVERY_MSG,
                Payload = new DeviceMuxPayload(items.ToJsonString())
            });
        }
    }
}

namespace Application.Core.DDS.Services
{
    /// <summary>Runs the data delivery on the DDS schedule.</summary>
    public sealed class DdsJob(DataDeliveryController controller) : IJob
    {
        public Task PreRun() => Task.CompletedTask;

        public Task Run() => controller.Deliver();

        public Task PostRun() => Task.CompletedTask;
    }

    /// <summary>
    /// Sets how often the DDS job runs: the more urgent the last queued message, the sooner it is sent.
    /// </summary>
    public sealed class DdsScheduler(ITaskScheduler scheduler)
    {
        // The periods stand nowhere in the first commit; these follow the order critical < danger < normal.
        private static readonly TimeSpan Critical = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan Danger = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan Normal = TimeSpan.FromSeconds(60);

        public void SetCriticalModeTime() => scheduler.ScheduleJob<DdsJob>(Critical);

        public void SetDangerModeTime() => scheduler.ScheduleJob<DdsJob>(Danger);

        public void SetNormalModeTime() => scheduler.ScheduleJob<DdsJob>(Normal);
    }
}
