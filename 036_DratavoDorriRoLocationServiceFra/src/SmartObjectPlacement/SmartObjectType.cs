/*
 * Kinds of smart object to place, stored as short values starting at zero.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

public enum SmartObjectType : short
{
    Camera = 0,
    AccessPoint = 1
}
