/*
 * Room kinds; Standard is zero and so the default value.
 */
namespace Dratavo.Mellerex.Share.Model.Room
{
    public enum RoomType
    {
        Standard = 0,
        DeviceAdhoc = 1,
        SupportRequest = 2,
    }
}
