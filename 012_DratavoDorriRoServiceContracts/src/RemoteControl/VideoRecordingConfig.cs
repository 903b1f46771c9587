using System.IO;
using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Config for video recordings
    /// </summary>
    [DataContract]
    public class VideoRecordingConfig
    {
        /// <summary>
        /// The maximum allowed duration for video recordings (in seconds).
        /// </summary>
        [ConfigurationSetting("VideoRecordingConfig.MaxDurationInSeconds")]
        public int MaxDurationInSeconds { get; set; }

        /// <summary>
        /// The bitrate to use when compressing the video recordings.
        /// </summary>
        [ConfigurationSetting("VideoRecordingConfig.BitrateInKbps")]
        public int BitrateInKbps { get; set; }

        /// <summary>
        /// The number of frames per seconds in the video recordings.
        /// </summary>
        [ConfigurationSetting("VideoRecordingConfig.FramesPerSecond")]
        public int FramesPerSecond { get; set; }

        /// <summary>
        /// Gets or sets location of the attachment storage folder.
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.StorageFolder", Required = false)]
        public string StorageFolder { get; set; } = "%PROGRAMDATA%\\DRATAVO\\DorriRo\\";

        /// <summary>
        /// The maximum number of concurrent recording processes.
        /// </summary>
        [ConfigurationSetting("VideoRecordingConfig.MaxConcurrentRecordings")]
        public int MaxConcurrentRecordings { get; set; }

        /// <summary>
        /// The interval used to clean up the video recording output to save space. The interval is in hours.
        /// </summary>
        [ConfigurationSetting("VideoRecordingConfig.CleanupIntervalHours")]
        public int CleanupIntervalHours { get; set; }

        /// <summary>
        /// The number of days after which standalone videos are cleared.
        /// </summary>
        [ConfigurationSetting("VideoRecordingConfig.StandaloneVideoExpiryDays")]
        public double StandaloneVideoExpiryDays { get; set; }

        /// <summary>
        /// The maximum size of a video recording to accept from the agent.
        /// </summary>
        [ConfigurationSetting("VideoRecordingConfig.MaxAgentRecordingSizeInMB")]
        public int MaxAgentRecordingSizeInMB { get; set; }

        /// <summary>
        /// The maximum duration of a video recording to accept from the agent.
        /// </summary>
        [ConfigurationSetting("VideoRecordingConfig.MaxAgentRecordingDurationInSeconds")]
        public int MaxAgentRecordingDurationInSeconds { get; set; }

        /// <summary>
        /// Gets the temporary storage directory where video recordings are stored.
        /// </summary>
        public string TemporaryStorageDirectory
        {
            // Path.Combine adds no separator if StorageFolder already ends in one; with the
            // default this gives "%PROGRAMDATA%\DRATAVO\DorriRo\RemoteControl\Videos", and the
            // environment variable is left unexpanded.
            get { return Path.Combine(StorageFolder, @"RemoteControl\Videos"); }
        }
    }
}
