namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Presence;

using System;
using System.Collections.Generic;

/// <summary>
/// Unsubscribe the pids and no interest on receiving any change presence change notification of these
/// </summary>
public class PresenceUnsubscribeRequest : MellerexMessage
{
    /// <summary>
    /// List of pids for which the pids are to be unsubscribed
    /// </summary>
    public IEnumerable<Guid> Pids { get; set; } = null!;
}
