/*
 * MediatR request that wraps a room to create and is answered with a Room.
 */
using MediatR;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests
{
    public class CreateRoomRequest : IRequest<Room>
    {
        public Room Room { get; set; }
    }
}
