/*
 * MediatR request to add several participants to a room at once, answered with a bool; the
 * requester id is optional.
 */
using System;
using System.Collections.Generic;
using MediatR;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests
{
    public class AddParticipantsRequest : IRequest<bool>
    {
        public Guid RoomId { get; set; }

        public IList<RoomParticipant> Participants { get; set; }

        public Guid? RequesterId { get; set; }
    }
}
