using System;
using MediatR;
using Dratavo.Mellerex.RoomService.Common.Contracts;

namespace Dratavo.Mellerex.RoomService.Common.Requests
{
    public class GetRoomRequest : IRequest<Room>
    {
        public Guid RoomId { get; set; }
    }
}
