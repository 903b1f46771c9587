/*
 * MediatR request, declared as a record, for a room's participant ids, answered with a list of
 * Guid.
 */
using System;
using System.Collections.Generic;
using MediatR;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests
{
    public record GetRoomParticipants : IRequest<IList<Guid>>
    {
        public Guid RoomId { get; set; }
    }
}
