/*
 * Participant record with technician name and email fields, which ParticipantDataConverter copies
 * into TechnicianParticipant.
 */
namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.DataAccess.Extensions;

using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

public class TechnicianParticipantData : ParticipantData
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
}
