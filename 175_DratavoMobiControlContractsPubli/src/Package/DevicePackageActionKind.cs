/*
 * Package actions on a device; ForceReinstall, value 0, is the only member.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    public enum DevicePackageActionKind
    {
        ForceReinstall = 0
    }
}
