/*
 * Bit flags for a participant's client recording and hold states; None means that neither is set.
 */
namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions;

[Flags]
public enum CallParticipantStatus : long
{
    None = 0x0,
    ClientRecording = 0x1,
    OnHold = 0x2
}
