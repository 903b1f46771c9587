using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing.Telemetry;
using System.Threading.Channels;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing;

/// <summary>
/// Processes Events in batches.
/// </summary>
/// <typeparam name="TEvent">Type of event that is being processed.</typeparam>
internal class BatchProcessor<TEvent> : QueueProcessor<TEvent>
{
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="BatchProcessor{TEvent}"/> class.
    /// </summary>
    /// <param name="reader">The channel reader to read from.</param>
    /// <param name="handlers">The handlers that will process the events.</param>
    /// <param name="logger">The logger to use for logging.</param>
    /// <param name="settings">Configuration - uses the wrapper type.</param>
    /// <param name="timeProvider">The instance of <see cref="TimeProvider"/> for mocking in tests.</param>
    /// <param name="meter">The <see cref="IQueueProcessorMeterItem{TEvent}"/> for telemetry purposes.</param>
    public BatchProcessor(
        ChannelReader<TEvent> reader,
        IEnumerable<IEventHandler<TEvent>> handlers,
        ILogger<QueueProcessor<TEvent>> logger,
        IOptionsMonitor<EventProcessingSettings> settings,
        TimeProvider timeProvider,
        IQueueProcessorMeterItem<TEvent> meter)
        : base(reader, handlers, logger, settings, meter)
    {
        _timeProvider = timeProvider;
    }

    /// <inheritdoc/>
    protected override async Task ReadItemsFromQueue(CancellationToken stoppingToken)
    {
        TEvent item;

        // Settings are read once so one batch uses consistent values even if the options change
        // mid-loop.
        var settings = Settings;
        var batch = new List<TEvent>(settings.BatchSizeLimit);
        // False means the channel was completed and drained; returns without processing an empty
        // batch.
        if (!await Reader.WaitToReadAsync(stoppingToken).ConfigureAwait(false))
        {
            return;
        }

        // When fewer items than a full batch are waiting, it waits the timeout to let more arrive.
        // Example: a limit of 10000 with 20 queued and 500 ms waits 500 ms and then reads up to
        // 10000.
        if (Reader.Count < settings.BatchSizeLimit && settings.BatchTimeoutMilliseconds > 0)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(settings.BatchTimeoutMilliseconds), _timeProvider, stoppingToken).ConfigureAwait(false);
        }

        // Stops at the limit; the remaining items stay queued for the next call.
        while (batch.Count < settings.BatchSizeLimit && Reader.TryRead(out item))
        {
            batch.Add(item);
        }

        await ProcessItems(batch, stoppingToken).ConfigureAwait(false);
    }
}
