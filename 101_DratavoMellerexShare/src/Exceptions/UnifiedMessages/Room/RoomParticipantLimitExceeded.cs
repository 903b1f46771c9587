/*
 * Error payload for a full room, reporting the current participant count against the per-room
 * limit.
 */
using System;

namespace Dratavo.Mellerex.Share.Exceptions.UnifiedMessages.Room
{
    public class RoomParticipantLimitExceeded : ExceptionMessage
    {
        /// <summary>
        /// Text and code are fixed; the room id and both counts stay zero until set.
        /// </summary>
        public RoomParticipantLimitExceeded()
            : base("Participant limit exceeded", ErrorCode.RoomParticipantLimitExceeded)
        {
        }

        public Guid RoomId { get; set; }
        public int CurrentParticipantCount { get; set; }
        public int ParticipantLimitPerRoom { get; set; }
    }
}
