using System;
using System.Collections.Generic;
using MediatR;
using Dratavo.Mellerex.RoomService.Common.Contracts;

namespace Dratavo.Mellerex.RoomService.Common.Requests
{
    public class AddParticipantsRequest : IRequest<bool>
    {
        public Guid RoomId { get; set; }

        public IList<RoomParticipant> Participants { get; set; }
    }
}
