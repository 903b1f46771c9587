/*
 * Room kinds. The first three are pinned to 0–2, and the rest continue at 3, 4 and 5.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Room
{
    public enum RoomType
    {
        Standard=0,
        DeviceAdhoc=1,
        SupportRequest=2,
        ChatWithUser,
        Support,
        SupportRoom
    }
}
