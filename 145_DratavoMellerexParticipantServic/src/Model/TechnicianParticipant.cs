namespace Dratavo.Mellerex.ParticipantService.Model
{
    public class TechnicianParticipant : MellerexParticipant
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }
}
