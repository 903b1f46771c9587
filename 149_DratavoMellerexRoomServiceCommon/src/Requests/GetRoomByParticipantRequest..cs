using System;
using System.Collections.Generic;
using MediatR;
using Dratavo.Mellerex.RoomService.Common.Contracts;

namespace Dratavo.Mellerex.RoomService.Common.Requests
{
    public class GetRoomByParticipantRequest : IRequest<IEnumerable<Room>>
    {
        public Guid ParticipantId { get; set; }
    }
}
