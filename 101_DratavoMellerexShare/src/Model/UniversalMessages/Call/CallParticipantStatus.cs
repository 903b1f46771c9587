/*
 * Status entry naming one call participant by id.
 */
using System;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallParticipantStatus
    {
        public Guid ParticipantId { get; set; }
    }
}
