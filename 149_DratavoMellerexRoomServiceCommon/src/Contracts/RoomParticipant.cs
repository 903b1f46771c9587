/*
 * Identifies one room member by user id, as used in participant lists.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts
{
    public class RoomParticipant
    {
        public Guid UserId { get; set; }
    }
}
