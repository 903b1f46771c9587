/*
 * Room message adding an integer ExpiresIn to the inherited RoomId.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomInactivityEvent : RoomMessage
    {
        public int ExpiresIn { get; set; }
    }
}
