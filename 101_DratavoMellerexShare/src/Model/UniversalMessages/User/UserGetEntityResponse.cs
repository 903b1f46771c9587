/*
 * Returns a single user entity, which may be a device or technician subtype.
 */
using Dratavo.Mellerex.Share.Model.Users;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class UserGetEntityResponse : MellerexMessage
    {
        public CommonUserEntity User { get; set; }
    }
}
