/*
 * Enumerates access point outcomes; Update is 0, so default(AccessPointResolution) is Update.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

public enum AccessPointResolution
{ 
    Delete = -1,

    Update = 0,

    Add = 1,

    NoAction = 100,

    Unknown = 101
}
