/*
 * Packs a participant's recording and hold booleans into the CallParticipantStatus flag set,
 * OR-ing one bit per true value; recording while on hold gives 1 | 2 = 3, and neither gives None.
 */
using Dratavo.Mellerex.CallService.Implementation.Model;

namespace Dratavo.Mellerex.CallService.Implementation.DataAccess.Extensions;

public static class CallParticipantStatusExtension
{
    public static CallParticipantStatus ToCallParticipantStatus(this CallParticipant callParticipant)
    {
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
