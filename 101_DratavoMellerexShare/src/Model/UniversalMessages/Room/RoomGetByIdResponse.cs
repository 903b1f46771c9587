/*
 * Message body returning a single room contract.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomGetByIdResponse: MellerexMessage
    {
        public RoomContract Room { get; set; }
    }
}
