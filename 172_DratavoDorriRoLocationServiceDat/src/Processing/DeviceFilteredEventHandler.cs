/*
 * Handles DeviceFilteredEvent by running the processing pipeline on a fresh
 * DeviceProcessingContext. When the pipeline returns true, it publishes a DeviceProcessedEvent
 * built from the original event plus the PreviousPosition and Floor the steps left in the context.
 * A false result is only traced. Exceptions from the pipeline or the publisher are logged and not
 * rethrown.
 */
using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

internal class DeviceFilteredEventHandler : IEventHandler<DeviceFilteredEvent>
{
    private readonly IPipeline<DeviceProcessingContext> _pipeline;
    private readonly ILogger<DeviceFilteredEventHandler> _logger;
    private readonly IEventPublisher<DeviceProcessedEvent> _deviceProcessingEventPublisher;

    public DeviceFilteredEventHandler(IPipeline<DeviceProcessingContext> pipeline, ILogger<DeviceFilteredEventHandler> logger, IEventPublisher<DeviceProcessedEvent> deviceProcessingEventPublisher)
    {
        _pipeline = pipeline;
        _logger = logger;
        _deviceProcessingEventPublisher = deviceProcessingEventPublisher;
    }

    public async Task Handle(DeviceFilteredEvent eventToHandle, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogTrace("Handling DeviceFiltered event {@event}", eventToHandle);
            // A new context per event means no step state carries over between events.
            DeviceProcessingContext processingContext = new(eventToHandle.Device, eventToHandle.DeviceTransitionType);
            bool result = await _pipeline.Execute(processingContext, cancellationToken);
            if (result)
            {
                // Built only after the pipeline finishes, so PreviousPosition and Floor reflect
                // what the steps stored. Either can still be null if no step set them.
                DeviceProcessedEvent deviceProcessedEvent = new(eventToHandle, processingContext.PreviousPosition, (Floor?)processingContext.Floor);
                _logger.LogTrace("Event {@event} will be published for further processing", deviceProcessedEvent);
                // The cancellation token is not passed to Publish, so a started publish is not
                // cancelled through it.
                await _deviceProcessingEventPublisher.Publish(deviceProcessedEvent);
            }
            else
            {
                _logger.LogTrace("Event {@event} failed to process within the processing pipeline.", eventToHandle);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Exception while processing the filtered device.");
        }
    }
}
