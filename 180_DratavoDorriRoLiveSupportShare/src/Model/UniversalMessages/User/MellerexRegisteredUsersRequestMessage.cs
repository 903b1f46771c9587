using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

/// <summary>
/// Asks for the entities of the listed user ids.
/// </summary>
public class MellerexRegisteredUsersRequestMessage : MellerexMessage
{
    /// <summary>
    /// Ids of users to be fetched
    /// Server will attempt to fetch the data from Cache and fetch any missing data from Database
    /// </summary>
    public IEnumerable<Guid> Ids { get; set; }
}
