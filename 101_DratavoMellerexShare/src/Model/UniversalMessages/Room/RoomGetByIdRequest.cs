/*
 * Identifies the requested room only through the inherited RoomId.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomGetByIdRequest: RoomMessage
    {
    }
}
