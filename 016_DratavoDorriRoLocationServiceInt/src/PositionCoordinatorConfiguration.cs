/*
 * Holds a connection timeout in seconds, which is zero unless set.
 */
namespace Dratavo.DorriRo.LocationService.Integration.ManagementService;

public record PositionCoordinatorConfiguration
{
    public int ConnectionTimeoutSeconds { get; init; }
}
