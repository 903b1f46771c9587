/*
 * Error payload with fixed text and code, plus the room id, current count and per-room limit set
 * by the sender.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages.Room;

using System;

public class RoomParticipantLimitExceeded : ExceptionMessage
{
    public RoomParticipantLimitExceeded()
        : base("Participant limit exceeded", ErrorCode.RoomParticipantLimitExceeded)
    {
    }

    public Guid RoomId { get; set; }

    public int CurrentParticipantCount { get; set; }

    public int ParticipantLimitPerRoom { get; set; }
}
