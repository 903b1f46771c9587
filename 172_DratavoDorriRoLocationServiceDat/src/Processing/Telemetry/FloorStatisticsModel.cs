/*
 * Immutable record carrying three integer floor counts: total, connected and managed.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing.Telemetry;

public sealed record FloorStatisticsModel(int Total, int Connected, int Managed);
