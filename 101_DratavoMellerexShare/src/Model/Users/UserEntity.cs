/*
 * Base user body: a Guid user id plus RequestBody validation.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages;

namespace Dratavo.Mellerex.Share.Model.Users
{
    public class UserEntity : RequestBody
    {
        public Guid UserId { get; set; }
    }
}
