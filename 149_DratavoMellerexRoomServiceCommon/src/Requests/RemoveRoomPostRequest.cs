using System;
using MediatR;
using Dratavo.Mellerex.RoomService.Common.Contracts;

namespace Dratavo.Mellerex.RoomService.Common.Requests
{
    public class RemoveRoomPostRequest
    {
        public Guid RoomId { get; set; }
    }
}
