namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Presence;

using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;
using System.Collections.Generic;

/// <summary>
/// This message carries list of pids and related presence derived from a subscribed query
/// </summary>
public class PresenceStates : MellerexMessage
{
    /// <summary>
    /// List of presence information
    /// </summary>
    public IEnumerable<PresenceData> States { get; set; } = null!;
}
