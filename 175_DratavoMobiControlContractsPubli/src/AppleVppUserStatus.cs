/*
 * VPP user lifecycle states numbered 0 to 4, with None as the default.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum AppleVppUserStatus
    {
        None = 0,

        Registered = 1,

        Associated = 2,

        Retired = 3,

        Deleted = 4
    }
}
