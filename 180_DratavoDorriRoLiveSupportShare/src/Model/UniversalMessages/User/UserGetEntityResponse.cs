/*
 * Message body that returns one user entity, which may be a derived subtype.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

public class UserGetEntityResponse : MellerexMessage
{
    public CommonUserEntity User { get; set; }
}
