/*
 * Search message body with text, an optional participant type filter, and optional take and skip
 * paging counts.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

public class UserSearchRequest : MellerexMessage
{
    public string SearchText { get; set; }

    public ParticipantType? ParticipantType { get; set; }

    public int? Take { get; set; }

    public int? Skip { get; set; }
}
