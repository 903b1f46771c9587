namespace Dratavo.Mellerex.CallService.Host.Common.Contracts.Call
{
    using System.Collections.Generic;

    /// <summary>
    /// Request for invitation of participant to join a specific call.
    /// </summary>
    public class ParticipantsInviteRequest
    {
        public IEnumerable<Guid> Participants { get; set; }
    }
}
