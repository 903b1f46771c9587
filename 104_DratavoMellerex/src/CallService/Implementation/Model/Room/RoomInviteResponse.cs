/*
 * Carries the outcome of a room invitation: whether it was accepted, the reply message, and a
 * failure reason that stays None unless set.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using static Dratavo.Mellerex.CallService.Implementation.Model.Room.FailureReason;

namespace Dratavo.Mellerex.CallService.Implementation.Model.Room;

public class RoomInviteResponse
{
    public bool HasAccepted { get; set; }
    public UnifiedMessage<CallInviteMessage> ResponseMessage { get; set; }
    public FailureReason FailureReason { get; set; } = None;
}

public enum FailureReason
{
    None = 0,
    /// <summary>
    /// Implicitly numbered 1 through 4 in declaration order.
    /// </summary>
    ImproperMessage,
    WrongRoomId,
    RequestTimeout,
    RequestCancelled
}
