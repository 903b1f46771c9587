/*
 * Names a building floor and holds its boundary coordinate arrays, which are empty by default.
 */
namespace Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;

public record LocationBoundary(string BuildingName, string FloorName)
{
    public double[][][][] Boundaries { get; set; } = [];
}
