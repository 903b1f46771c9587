/*
 * Pairs a topic name with the position events received under it.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Models;

public record PositionTopic(
    string Topic,
    IList<PositionEvent> Events);
