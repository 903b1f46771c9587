/*
 * Person subtype of the common user entity that adds a name and an email; its Type always reads
 * User.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Users;

public class TechnicianUserEntity : CommonUserEntity
{
    public override ParticipantType Type { get => ParticipantType.User; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string Email { get; set; }
}
