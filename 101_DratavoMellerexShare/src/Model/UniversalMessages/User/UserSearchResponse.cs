/*
 * Returns user entities together with an integer Total count.
 */
using Dratavo.Mellerex.Share.Model.Users;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class UserSearchResponse : MellerexMessage
    {
        public IEnumerable<CommonUserEntity> Users { get; set; }
        public int Total { get; set; }
    }
}
