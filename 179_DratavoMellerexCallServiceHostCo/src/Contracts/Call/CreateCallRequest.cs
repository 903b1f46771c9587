/*
 * Input for starting a call in a room, with the call type and invitation text.
 */
namespace Dratavo.Mellerex.CallService.Host.Common.Contracts.Call
{
    public class CreateCallRequest
    {
        public Guid RoomId { get; set; }

        public string Type { get; set; }

        public string InvitationMessage { get; set; }
    }
}
