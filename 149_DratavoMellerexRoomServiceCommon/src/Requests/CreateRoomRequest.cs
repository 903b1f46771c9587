using MediatR;
using Dratavo.Mellerex.RoomService.Common.Contracts;

namespace Dratavo.Mellerex.RoomService.Common.Requests
{
    public class CreateRoomRequest : IRequest<Room>
    {
        public Room Room { get; set; }
    }
}
