/*
 * Group icon colors run 0 to 5, with None at 6 rather than zero.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public enum DeviceGroupIcon
    {
        Yellow = 0,
        Red = 1,
        Green = 2,
        Blue = 3,
        Purple = 4,
        Cyan = 5,
        None = 6
    }
}
