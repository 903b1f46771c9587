using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventRouting.Telemetry;

/// <summary>
/// Aggregate router telemetry across all event types, updated once for each routed event.
/// </summary>
public interface IEventRouterTotalMeterItem : IMeterItem
{
    /// <summary>
    /// Called to update the number of events being handled by a specific event router
    /// </summary>
    void Update();
}
