/*
 * Packs a participant's two boolean states into a single CallParticipantStatus flag value.
 */
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions;

public static class CallParticipantStatusExtension
{
    public static CallParticipantStatus ToCallParticipantStatus(this CallParticipant callParticipant)
    {
        // Starting from None and ORing in each set flag means that a participant who is both
        // recording and on hold yields 0x3, and one who is neither yields 0.
        var status = CallParticipantStatus.None;
        if (callParticipant.IsClientRecording)
        {
            status |= CallParticipantStatus.ClientRecording;
        }
        if (callParticipant.OnHold)
        {
            status |= CallParticipantStatus.OnHold;
        }
        return status;
    }
}
