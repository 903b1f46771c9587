using System;
using MediatR;

namespace Dratavo.Mellerex.RoomService.Common.Requests
{
    public class UpdateActivityTimeRequest : IRequest<bool>
    {
        public Guid RoomId { get; set; }
    }
}
