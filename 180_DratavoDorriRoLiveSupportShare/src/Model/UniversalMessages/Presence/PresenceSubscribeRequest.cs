namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Presence;

using System;
using System.Collections.Generic;

/// <summary>
/// Subscribe to a pids and interested in presence change notification
/// </summary>
public class PresenceSubscribeRequest : MellerexMessage
{
    /// <summary>
    /// Yes reset older instruction else suplicate the request
    /// </summary>
    public bool Reset { get; set; }

    /// <summary>
    /// List of pids for which the pids are to be suibscribed
    /// </summary>
    public IEnumerable<Guid> Pids { get; set; } = null!;
}
