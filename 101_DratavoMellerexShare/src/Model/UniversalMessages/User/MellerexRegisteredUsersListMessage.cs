/*
 * Message body carrying a list of user entities; each entry can serialize as a device or
 * technician user through the base type's polymorphic attributes.
 */
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class MellerexRegisteredUsersListMessage : MellerexMessage
    {
        public IEnumerable<CommonUserEntity> Users { get; set; }
    }
}
