/*
 * MediatR request to add one user to a room, answered with a bool.
 */
using System;
using MediatR;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests
{
    public class AddParticipantRequest : IRequest<bool>
    {
        public Guid RoomId { get; set; }

        public Guid UserId { get; set; }
    }
}
