using System;

namespace Dratavo.Mellerex.RoomService.Common.Contracts
{
    public class RoomParticipant
    {
        public Guid UserId { get; set; }
    }
}
