namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Presence;

using System;
using System.Collections.Generic;

/// <summary>
/// Explicit query the presence status of a list of Pids
/// </summary>
public class PresenceGetStatesRequest : MellerexMessage
{
    /// <summary>
    /// List of pids for which the pids are to be queried
    /// </summary>
    public IEnumerable<Guid> Pids { get; set; } = null!;
}
