/*
 * Room message carrying the user id requested as the new owner.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomOwnerUpdateRequest : RoomMessage
    {
        public Guid UserId { get; set; }
    }
}
