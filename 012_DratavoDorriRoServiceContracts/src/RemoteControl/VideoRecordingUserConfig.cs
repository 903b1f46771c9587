using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Configurable options when recording a remote control session.
    /// </summary>
    [DataContract]
    public class VideoRecordingUserConfig
    {
        /// <summary>
        /// A flag indicating whether mouse movement events should be indicated in recordings.
        /// </summary>
        [DataMember(Name = "recordMouseMovement")]
        [ConfigurationSetting("VideoRecordingUserConfig.RecordMouseMovement", UserAccessSetting = UserAccessTypes.FullAccess)]
        public bool? RecordMouseMovement { get; set; }

        /// <summary>
        /// A flag indicating whether mouse click events should be indicated in recordings.
        /// </summary>
        [DataMember(Name = "recordMouseClicks")]
        [ConfigurationSetting("VideoRecordingUserConfig.RecordMouseClicks", UserAccessSetting = UserAccessTypes.FullAccess)]
        public bool? RecordMouseClicks { get; set; }

        /// <summary>
        /// A flag indicating if the device skin should be present when recording remote control sessions.
        /// </summary>
        [DataMember(Name = "includeDeviceSkin")]
        [ConfigurationSetting("VideoRecordingUserConfig.IncludeDeviceSkin", UserAccessSetting = UserAccessTypes.FullAccess)]
        public bool? IncludeDeviceSkin { get; set; }
    }
}
