/*
 * Looks up a user's id from a user name string.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class UserGetIdRequest : MellerexMessage
    {
        public string UserName { get; set; }
    }
}
