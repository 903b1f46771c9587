/*
 * Extends the base participant with a technician's first name, last name and email.
 */
namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model
{
    public class TechnicianParticipant : MellerexParticipant
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }
}
