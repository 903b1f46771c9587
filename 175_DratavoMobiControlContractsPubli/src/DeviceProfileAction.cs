/*
 * Profile action to apply: Install is the zero default and Revoke is 1.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum DeviceProfileAction
    {
        Install = 0,

        Revoke = 1
    }
}
