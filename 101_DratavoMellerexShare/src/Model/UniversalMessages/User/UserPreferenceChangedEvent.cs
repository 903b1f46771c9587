/*
 * Event carrying three boolean user preferences: session removal on browser closure, support
 * request notification muting and dynamic updates.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class UserPreferenceChangedEvent : MellerexMessage
    {
        public bool RemoveRcSessionOnBrowserClosure { get; set; }
        public bool MuteSupportRequestNotifications { get; set; }
        public bool SupportRequestDynamicUpdate { get; set; }
    }
}
