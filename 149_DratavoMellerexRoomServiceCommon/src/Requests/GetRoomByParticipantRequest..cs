/*
 * MediatR request for the rooms that include a given participant id, answered with a sequence of
 * Room.
 */
using System;
using System.Collections.Generic;
using MediatR;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests
{
    public class GetRoomByParticipantRequest : IRequest<IEnumerable<Room>>
    {
        public Guid ParticipantId { get; set; }
    }
}
