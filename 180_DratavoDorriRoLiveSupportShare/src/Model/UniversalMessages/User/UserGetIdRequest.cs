/*
 * Message body that carries a user name as a string.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

public class UserGetIdRequest : MellerexMessage
{
    public string UserName { get; set; }
}
