/*
 * Message body returning the single room contract that was found or created.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Room
{
    public class RoomGetOrCreateResponse : MellerexMessage
    {
        public RoomContract Room { get; set; }
    }
}
