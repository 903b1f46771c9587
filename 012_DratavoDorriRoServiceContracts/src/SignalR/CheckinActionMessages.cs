using System;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Service.Contracts.SignalR
{
    /// <summary>
    /// How a requested device check-in ended.
    /// </summary>
    public enum CheckinActionResult
    {
        Scheduled,
        Completed
    }

    /// <summary>
    /// Sent to the user's live connections when a device check-in completed or was scheduled.
    /// </summary>
    [DataContract]
    public class CheckinActionCompleted
    {
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "result")]
        public CheckinActionResult Result { get; set; }

        [DataMember(Name = "checkinTimeUtc")]
        public DateTime CheckinTimeUtc { get; set; }

        [DataMember(Name = "userInfoPublicId")]
        public Guid UserInfoPublicId { get; set; }
    }

    /// <summary>
    /// Sent to the user's live connections when a device check-in failed.
    /// </summary>
    [DataContract]
    public class CheckinActionFailed
    {
        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "errorCode")]
        public int ErrorCode { get; set; }

        [DataMember(Name = "errorDescription")]
        public string ErrorDescription { get; set; }

        [DataMember(Name = "userInfoPublicId")]
        public Guid UserInfoPublicId { get; set; }
    }
}
