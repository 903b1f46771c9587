/*
 * MediatR request to remove a room by its id, answered with a bool.
 */
using System;
using MediatR;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests
{
    public class RemoveRoomRequest : IRequest<bool>
    {
        public Guid RoomId { get; set;}
    }
}
