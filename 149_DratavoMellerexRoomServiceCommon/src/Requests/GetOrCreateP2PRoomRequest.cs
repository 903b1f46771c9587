/*
 * MediatR request that names a sender and a receiver and is answered with a Room for that pair.
 */
using System;
using MediatR;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests
{
    public class GetOrCreateP2PRoomRequest : IRequest<Room>
    {
        public Guid Sender { get; set; }
        public Guid Receiver { get; set; }
    }
}
