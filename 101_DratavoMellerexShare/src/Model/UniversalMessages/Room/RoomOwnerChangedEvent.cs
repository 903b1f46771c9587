/*
 * Room message naming the user id reported as the room's owner.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomOwnerChangedEvent : RoomMessage
    {
        public Guid UserId { get; set; }
    }
}
