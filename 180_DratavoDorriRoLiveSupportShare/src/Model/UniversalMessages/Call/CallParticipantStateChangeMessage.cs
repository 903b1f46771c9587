/*
 * Reports a participant's hold and client-recording state; both flags are nullable, so either can
 * be omitted.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallParticipantStateChangeMessage : CallMessage
{
    public bool? OnHold { get; set; }
    public bool? IsClientRecording { get; set; }
}
