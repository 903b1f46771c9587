/*
 * A support queue: its display name, request id prefix, timeout, channel and notification
 * settings.
 */
namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    public class SupportQueue
    {
        public int Id { get; set; }

        public bool Enabled { get; set; }

        public string DisplayName { get; set; }

        public string SrIdPrefix { get; set; }

        public int SrTimeout { get; set; }

        public SupportChannel SupportChannel { get; set; }

        public SupportQueueNotificationState NotificationState { get; set; }

        public string NotificationEmailList { get; set; }

        /// <summary>
        /// Nullable, so a queue may have no email config id.
        /// </summary>
        public int? NotificationEmailConfigId { get; set; }
    }
}
