namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Presence;

using Dratavo.DorriRo.LiveSupport.Share.Model.Presence;

/// <summary>
/// Status is nullable, so a request may arrive without a new status.
/// </summary>
public class PresenceSetStatusRequest : MellerexMessage
{
    /// <summary>
    /// New online status for the hs
    /// </summary>
    public PresenceStatus? Status { get; set; }
}
