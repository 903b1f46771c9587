/*
 * Extends the stored participant row with a Server string and a ParticipantId, and is returned by
 * the participant reads of ICallParticipantDataProvider.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions;

[ExcludeFromCodeCoverage]
public class CallParticipantDataExt : CallParticipantData
{
    public string? Server { get; set; }
    public Guid ParticipantId { get; set; }
}
