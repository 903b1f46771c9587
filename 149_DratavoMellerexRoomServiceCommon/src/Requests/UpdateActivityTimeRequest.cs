/*
 * MediatR request to refresh a room's activity time, answered with a bool.
 */
using System;
using MediatR;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Requests
{
    public class UpdateActivityTimeRequest : IRequest<bool>
    {
        public Guid RoomId { get; set; }
    }
}
