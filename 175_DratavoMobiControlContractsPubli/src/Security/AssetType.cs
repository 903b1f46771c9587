/*
 * Security asset types; DeviceGroup, value 0, is the only member.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Security
{
    public enum AssetType
    {
        DeviceGroup = 0
    }
}
