/*
 * Background service that drains a channel of TEvent items and passes each item to every
 * registered handler. ExecuteAsync repeatedly calls ReadItemsFromQueue, which consumes the reader
 * with Parallel.ForEachAsync and processes each item as a one-item batch. ProcessItems runs
 * handlers in ascending priority groups, waiting for each group to finish before starting the
 * next, and records the item count in the meter as succeeded or failed. Settings follow the
 * options monitor, but the degree of parallelism is read only when a read pass starts.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing
{
    internal class QueueProcessor<TEvent> : BackgroundService
    {
        protected readonly ChannelReader<TEvent> Reader;
        protected readonly ILogger<QueueProcessor<TEvent>> Logger;
        protected EventProcessingSettings Settings;

        private readonly ICollection<IEventHandler<TEvent>> _handlers;
        private readonly IQueueProcessorMeterItem<TEvent> _meter;

        public QueueProcessor(
            ChannelReader<TEvent> reader,
            IEnumerable<IEventHandler<TEvent>> handlers,
            ILogger<QueueProcessor<TEvent>> logger,
            IOptionsMonitor<EventProcessingSettings> settings,
            IQueueProcessorMeterItem<TEvent> meter)
        {
            Reader = reader;
            Logger = logger;

            Settings = settings.CurrentValue;
            // Each later change replaces Settings, so the next read pass uses the new
            // MaxThreadCount.
            settings.OnChange(x => Settings = x);

            // The handlers are copied once so their count and priority grouping stay fixed for the
            // service's lifetime.
            _handlers = handlers.ToList();

            _meter = meter;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Logger.LogDebug("Starting Queue Processor: {TEvent}", typeof(TEvent).FullName);

            // When a read pass ends or throws, the loop starts a new one until stopping is
            // requested.
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    Logger.LogTrace("Checking for new queue items of {TEvent}...", typeof(TEvent).FullName);

                    await ReadItemsFromQueue(stoppingToken);
                }
                catch (OperationCanceledException e) when (stoppingToken.IsCancellationRequested)
                {
                    // Cancellation during shutdown is logged at debug level rather than as an
                    // error, and the loop condition then ends the service.
                    Logger.LogDebug(e, "Queue processor for {TEvent} is stopping", typeof(TEvent).FullName);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failure during Queue Processing: {TEvent}", typeof(TEvent).FullName);
                }
            }

            Logger.LogDebug("Queue Processor stopped for {TEvent}", typeof(TEvent).FullName);
        }

        protected virtual async Task ReadItemsFromQueue(CancellationToken stoppingToken)
        {
            // ReadAllAsync yields items as they arrive, and up to GetMaxQueueItems of them are
            // processed at the same time.
            await Parallel.ForEachAsync(
                Reader.ReadAllAsync(stoppingToken),
                new ParallelOptions { MaxDegreeOfParallelism = GetMaxQueueItems(), CancellationToken = stoppingToken }, 
                (queueItem, cancellationToken) => new ValueTask(ProcessItems([queueItem], cancellationToken)));
        }

        protected async Task ProcessItems(ICollection<TEvent> items, CancellationToken stoppingToken)
        {
            Logger.LogDebug("{EventCount} item(s) will be passed to handlers of the {TEvent} queue.", items.Count, typeof(TEvent).FullName);

            try
            {
                // Lower priority values run first; with priorities 0, 0 and 5, both 0 handlers run
                // together, then the 5 handler.
                foreach (var group in _handlers.GroupBy(handler => handler.Priority).OrderBy(g => g.Key))
                {
                    var tasks = group.Select(handler => handler.HandleBatch(items, stoppingToken));
                    // If a handler throws, WhenAll rethrows after its whole group has finished,
                    // and later groups are skipped.
                    await Task.WhenAll(tasks);
                }

                // Items count as succeeded only after every priority group has completed.
                _meter.Update(true, items.Count);
            }
            catch (OperationCanceledException e) when (stoppingToken.IsCancellationRequested)
            {
                Logger.LogDebug(e, "Queue processor for {TEvent} Queue Item is stopping", typeof(TEvent).FullName);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Failure While Queuing Item to Handlers: {TEvent}", typeof(TEvent).FullName);
                // A failure counts every item in the batch as failed; cancellation counts them in
                // neither total.
                _meter.Update(false, items.Count);
            }
        }

        /// <summary>
        /// Splits the thread budget across handlers and keeps at least one: MaxThreadCount 8 with 3
        /// handlers gives 2, MaxThreadCount 1 with 2 handlers gives 0, raised to 1, and no handlers
        /// divides by 1.
        /// </summary>
        private int GetMaxQueueItems()
            => Math.Max(Settings.MaxThreadCount / (_handlers.Count is 0 ? 1 : _handlers.Count), 1);
    }
}
