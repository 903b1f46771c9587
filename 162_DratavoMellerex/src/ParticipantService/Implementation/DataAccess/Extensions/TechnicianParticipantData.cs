/*
 * Adds technician name and email to ParticipantData; the converter copies them onto a
 * TechnicianParticipant whose Type is always Technician.
 */
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.ParticipantService.Model;

namespace Dratavo.Mellerex.ParticipantService.Implementation.DataAccess.Extensions;

public class TechnicianParticipantData : ParticipantData
{
    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string Email { get; set; }
}
