namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest
{
    /// <summary>
    /// Queue definition controlling timeout, channel and notification settings for its support
    /// requests.
    /// </summary>
    public class SupportQueue
    {
        /// <summary>
        /// Queue Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Current Status - Enabled / Disabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Display Name to be displayed in Technician Channels as a column
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Prefix to be added before Sr Number to generate Sr Id
        /// </summary>
        public string SrIdPrefix { get; set; }

        /// <summary>
        /// Timeout in ms
        /// </summary>
        public int SrTimeout { get; set; }

        /// <summary>
        /// Support Channel Chat / Call
        /// </summary>
        public SupportChannel SupportChannel { get; set; }

        /// <summary>
        /// Works with the two email settings below to decide notifications.
        /// </summary>
        public SupportQueueNotificationState NotificationState { get; set; }

        /// <summary>
        /// Semicolon-separated list of email addresses that will be notified when a new Support Request is
        /// submitted or a status changes.
        /// </summary>
        public string NotificationEmailList { get; set; }

        /// <summary>
        /// Null when no email configuration is linked.
        /// </summary>
        public int? NotificationEmailConfigId { get; set; }
    }

    /// <summary>
    /// One chart point: a queue name and its request count.
    /// </summary>
    public class SupportQueueChartData
    {
        public string Name { get; set; }
        public int SrCount { get; set; }
    }
}
