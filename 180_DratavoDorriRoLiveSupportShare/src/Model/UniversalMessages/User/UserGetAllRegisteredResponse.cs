using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

/// <summary>
/// Ids only; full entities must be fetched separately.
/// </summary>
public class UserGetAllRegisteredResponse : MellerexMessage
{
    /// <summary>
    /// List of technical users in the system
    /// </summary>
    public IEnumerable<Guid> Users { get; set; }
}
