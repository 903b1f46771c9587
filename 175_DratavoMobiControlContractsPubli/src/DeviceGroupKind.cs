/*
 * Device group kinds; Regular is the zero default and Virtual is 1.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum DeviceGroupKind
    {
        Regular = 0,

        Virtual = 1
    }
}
