/*
 * Extends the stored participant row with a server name and participant id, as returned by the
 * participant lookup.
 */
using System;
using Dratavo.Mellerex.DataAccess.Ado;

namespace Dratavo.Mellerex.CallService.Implementation.DataAccess.Extensions;

public class CallParticipantDataExt : CallParticipantData
{
    public string Server { get; set; }
    public Guid ParticipantId { get; set; }
}
