/*
 * Holds three boolean participant preferences, each false by default until set explicitly.
 */
namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model
{
    public class ParticipantPreference
    {
        public bool RemoveRcSessionOnBrowserClosure { get; set; }

        public bool MuteSupportRequestNotifications { get; set; }

        public bool SupportRequestDynamicUpdate { get; set; }
    }
}
