using System;
using System.Collections.Generic;
using MediatR;

namespace Dratavo.Mellerex.RoomService.Common.Requests
{
    public record GetRoomParticipants : IRequest<IList<Guid>>
    {
        public Guid RoomId { get; set; }
    }
}
