using System;
using MediatR;
using Dratavo.Mellerex.RoomService.Common.Contracts;

namespace Dratavo.Mellerex.RoomService.Common.Requests
{
    public class GetOrCreateP2PRoomRequest : IRequest<Room>
    {
        public Guid Sender { get; set; }
        public Guid Receiver { get; set; }
    }
}
