namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

/// <summary>
/// Sent when a user changes these three preference flags.
/// </summary>
public class UserPreferenceChangedEvent : MellerexMessage
{
    /// <summary>
    /// Remove support request on browser closure.
    /// </summary>
    public bool RemoveRcSessionOnBrowserClosure { get; set; }

    /// <summary>
    /// Support request notifications are muted or unmuted.
    /// </summary>
    public bool MuteSupportRequestNotifications { get; set; }
    
    /// <summary>
    ///  Support request list dynamic update flag.
    /// </summary>
    public bool SupportRequestDynamicUpdate { get; set; }
}
