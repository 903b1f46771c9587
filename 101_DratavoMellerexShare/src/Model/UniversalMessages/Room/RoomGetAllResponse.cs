/*
 * Message body returning a collection of room contracts.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomGetAllResponse: MellerexMessage
    {
        public IEnumerable<RoomContract> Rooms { get; set; }
    }
}
