using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

/// <summary>
/// Total can exceed the number of Users returned when Take or Skip limit the page.
/// </summary>
public class UserSearchResponse : MellerexMessage
{
    public IEnumerable<CommonUserEntity> Users { get; set; }

    /// <summary>
    /// Total number of users when sarch was performed on all users.
    /// </summary>
    public int Total { get; set; }
}
