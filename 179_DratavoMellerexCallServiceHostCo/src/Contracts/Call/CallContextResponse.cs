/*
 * Carries a call's identifier, current status, participant list and start time, held as a long,
 * back to callers.
 */
using Dratavo.Mellerex.Share.Model.Entities;

namespace Dratavo.Mellerex.CallService.Host.Common.Contracts.Call
{
    public class CallContextResponse
    {
        public Guid Id { get; set; }

        public CallStatus CallStatus { get; set; }

        public IEnumerable<CallParticipant> Participants { get; set; }

        public long StartTime { get; set; }

        private long Duration { get; set; }
    }
}
