/*
 * Event carrying a changed support request, an optional queue notification state and an optional
 * timeout in seconds.
 */
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestChangedEvent : MellerexMessage
    {
        public Dratavo.Mellerex.Share.Model.SupportRequest.SupportRequest Request { get; set; }
        public SupportQueueNotificationState? Notification { get; set; }
        public int? TimeoutSec { get; set; }
    }
}
