/*
 * Pairs a connection id with the installation GUID it belongs to.
 */
namespace Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;

public record McConnectionInfo
{
    public int McConnectionId { get; init; }

    public Guid McInstallationId { get; init; }
}
