using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

/// <summary>
/// Reply carrying the user entities asked for.
/// </summary>
public class MellerexRegisteredUsersListMessage : MellerexMessage
{
    /// <summary>
    /// Contains list of User Entities fetched either from cache or directly from Database
    /// </summary>
    public IEnumerable<CommonUserEntity> Users { get; set; }
}
