/*
 * Two flags limiting inviting or closing to the caller; both default to false.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public class RoomConstraints
    {
        public bool OnlyAllowCallerInvite { get; set; }

        public bool OnlyAllowCallerClose { get; set; }
    }
}
