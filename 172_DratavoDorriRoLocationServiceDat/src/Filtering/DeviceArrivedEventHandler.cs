/*
 * Handles a device-arrival event by running it through the device filtering pipeline. When the
 * pipeline reports success, the event is wrapped in a DeviceFilteredEvent and routed to the router
 * service the location service client returns for the device's floor. An event the pipeline
 * rejects only produces a trace log. A missing router logs an error and drops the event, and any
 * exception is logged and swallowed.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

class DeviceArrivedEventHandler : IEventHandler<DeviceArrivedEvent>
{
    private readonly IPipeline<DeviceFilteringContext> _pipeline;
    private readonly ILocationServiceClient _locationServiceClient;
    private readonly ILogger<DeviceArrivedEventHandler> _logger;

    public DeviceArrivedEventHandler(IPipeline<DeviceFilteringContext> pipeline, ILocationServiceClient locationServiceClient, ILogger<DeviceArrivedEventHandler> logger)
    {
        _pipeline = pipeline;
        _locationServiceClient = locationServiceClient;
        _logger = logger;
    }

    public async Task Handle(DeviceArrivedEvent eventToHandle, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogTrace("Handling DeviceArrived event {@event}", eventToHandle);

            // The context starts with an empty string-to-point dictionary. Device is set both as a
            // constructor argument and again through the initializer.
            var context = new DeviceFilteringContext(eventToHandle.Device,
                                                     new Dictionary<string, Point2DF>(),
                                                     eventToHandle.DeviceTransitionType)
            {
                Device = eventToHandle.Device
            };

            // Only a true result leads to routing; false means the pipeline filtered the event
            // out.
            var success = await _pipeline.Execute(context, cancellationToken);

            if (success)
            {
                var filteredEvent = new DeviceFilteredEvent(eventToHandle);

                _logger.LogTrace("Event {@event} will be routed for further processing", filteredEvent);
                // The router is looked up per floor by InternalFloorId, and a null result means no
                // instance serves that floor.
                var deviceFilterRouterService = await _locationServiceClient.GetService<IEventRouter<DeviceFilteredEvent>>(filteredEvent.Device.InternalFloorId);

                if (deviceFilterRouterService is null)
                {
                    _logger.LogError("There is no LocationService instance available to handle events for {FloorId} floor.", filteredEvent.Device.InternalFloorId);
                    return;
                }

                await deviceFilterRouterService.Route(filteredEvent);
            }
            else
            {
                _logger.LogTrace("Event {@event} was filtered out by the filtering pipeline.", eventToHandle);
            }
        }
        catch (Exception e)
        {
            // Catching everything keeps a pipeline or routing failure from reaching the caller, so
            // that event is logged and not retried here.
            _logger.LogError(e, "Exception while filtering arrived device event.");
        }
    }
}
