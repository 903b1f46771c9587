using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Hosting.Server.EventRouting.Telemetry;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventRouting;

/// <inheritdoc />
internal class EventRouter<TEvent> : IEventRouter<TEvent>
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IEventRouterTotalMeterItem _totalMeter;
    private readonly IEventRouterMeterItem<TEvent> _meter;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventRouter{TEvent}"/> class.
    /// </summary>
    /// <param name="serviceProvider">The service provider to resolve dependencies.</param>
    /// <param name="totalMeter">The total meter item holding metadata about the telemetry.</param>
    /// <param name="meter">The meter item holding metadata about the telemetry.</param>
    public EventRouter(
        IServiceProvider serviceProvider,
        IEventRouterTotalMeterItem totalMeter,
        IEventRouterMeterItem<TEvent> meter)
    {
        _serviceProvider = serviceProvider;
        _totalMeter = totalMeter;
        _meter = meter;
    }

    /// <inheritdoc />
    public async Task Route(TEvent locationEvent)
    {
        // Resolved on every call instead of in the constructor, so each event gets whatever
        // publisher the container supplies at that time.
        var publisher = _serviceProvider.GetRequiredService<IEventPublisher<TEvent>>();
        await publisher.Publish(locationEvent);
        // Counters only move after the publish completes; a failed or cancelled publish is not
        // counted.
        UpdateTelemetry();
    }

    private void UpdateTelemetry()
    {
        _meter.Update();
        _totalMeter.Update();
    }
}
