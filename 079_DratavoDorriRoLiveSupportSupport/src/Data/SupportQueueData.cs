using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data
{
    /// <summary>
    /// A support queue row as the SupportQueue_* procedures return it. The device profile columns
    /// are filled only by the extended read and by add/update.
    /// </summary>
    public class SupportQueueData
    {
        public int Id { get; set; }
        public SupportRequestQueueStatus Status { get; set; }
        public string DisplayName { get; set; }
        public string SrIdPrefix { get; set; }
        public int SrTimeout { get; set; }
        public SupportChannel SupportChannel { get; set; }
        public SupportQueueNotificationState NotificationState { get; set; }
        public string NotificationEmailList { get; set; }
        public int? NotificationEmailConfigId { get; set; }
        public int? ProfileMcConnectionId { get; set; }
        public string ProfileFilter { get; set; }

        public static SupportQueueData FromModel(SupportQueue model)
        {
            return new SupportQueueData
            {
                Id = model.Id,
                Status = model.Enabled ? SupportRequestQueueStatus.Enabled : SupportRequestQueueStatus.Disabled,
                DisplayName = model.DisplayName,
                SrIdPrefix = model.SrIdPrefix,
                SrTimeout = model.SrTimeout,
                SupportChannel = model.SupportChannel,
                NotificationState = model.NotificationState,
                NotificationEmailList = model.NotificationEmailList,
                NotificationEmailConfigId = model.NotificationEmailConfigId
            };
        }

        public SupportQueue ToModel()
        {
            return new SupportQueue
            {
                Id = Id,
                Enabled = Status == SupportRequestQueueStatus.Enabled,
                DisplayName = DisplayName,
                SrIdPrefix = SrIdPrefix,
                SrTimeout = SrTimeout,
                SupportChannel = SupportChannel,
                NotificationState = NotificationState,
                NotificationEmailList = NotificationEmailList,
                NotificationEmailConfigId = NotificationEmailConfigId
            };
        }
    }
}
