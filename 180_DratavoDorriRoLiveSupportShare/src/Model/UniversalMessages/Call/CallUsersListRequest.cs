/*
 * Asks for a call's user list, carrying a free-text description.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallUsersListRequest : CallMessage
{
    public string Description { get; set; }
}
