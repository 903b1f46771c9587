/*
 * Configured-state values start at 1, so default value 0 matches no member.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

public enum LocationImageConfiguredType : short
{
    All = 1,
    Configured = 2,
    Unconfigured = 3
}
