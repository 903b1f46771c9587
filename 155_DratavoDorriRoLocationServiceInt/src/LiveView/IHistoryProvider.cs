/*
 * Fills an inspection context with one timed position or many historical positions, and exposes a
 * nullable disconnect time.
 */
namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

internal interface IHistoryProvider
{
    DateTime? DisconnectTime { get; set; }

    Task FillSingleTimedPosition(InspectionContext context);
    Task FillMultipleHistoricalPositions(InspectionContext context);
}
