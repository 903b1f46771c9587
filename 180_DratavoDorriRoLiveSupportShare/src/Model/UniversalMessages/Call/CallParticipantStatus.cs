/*
 * Identifies one participant by id in a call creation response.
 */
using System;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallParticipantStatus
{
    public Guid ParticipantId { get; set; }
}
