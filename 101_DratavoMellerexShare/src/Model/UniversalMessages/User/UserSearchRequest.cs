/*
 * Search body with search text, an optional participant type filter and optional Take and Skip
 * paging values.
 */
using Dratavo.Mellerex.Share.Model.Users;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class UserSearchRequest : MellerexMessage
    {
        public string SearchText { get; set; }
        public ParticipantType? ParticipantType { get; set; }
        public int? Take { get; set; }
        public int? Skip { get; set; }
    }
}
