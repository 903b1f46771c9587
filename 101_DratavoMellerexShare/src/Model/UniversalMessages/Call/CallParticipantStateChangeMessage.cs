/*
 * Participant state change within a call; both flags are nullable, so either may be absent.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallParticipantStateChangeMessage : CallMessage
    {
        public bool? OnHold { get; set; }
        public bool? IsClientRecording { get; set; }

    }
}
