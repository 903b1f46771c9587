using System;
using MediatR;

namespace Dratavo.Mellerex.RoomService.Common.Requests
{
    public class AddParticipantRequest : IRequest<bool>
    {
        public Guid RoomId { get; set; }

        public Guid UserId { get; set; }
    }
}
