/*
 * Technician user entity whose Type always reports User, with first name, last name and email
 * details.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.Users
{
    public class TechnicianUserEntity : CommonUserEntity
    {
        public override ParticipantType Type => ParticipantType.User;

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }
}
