namespace Dratavo.Mellerex.ParticipantService.Model
{
    public class ParticipantPreference
    {
        public bool RemoveRcSessionOnBrowserClosure { get; set; }

        public bool MuteSupportRequestNotifications { get; set; }

        public bool SupportRequestDynamicUpdate { get; set; }
    }
}
