using Dratavo.DorriRo.Service.Contracts.RemoteControl;
using Dratavo.RemoteControl.Server.Messages;

namespace Dratavo.DorriRo.Service.RemoteControl.Models
{
    /// <summary>
    /// The stored remote control settings as the remote control server takes them.
    /// </summary>
    public static class RemoteControlConfigExtensions
    {
        public static VideoRecordingSettings ToModel(this VideoRecordingConfig config) => config == null ? null : new VideoRecordingSettings
        {
            MaxDurationInSeconds = config.MaxDurationInSeconds,
            BitrateInKbps = config.BitrateInKbps,
            FramesPerSecond = config.FramesPerSecond,
            StorageFolder = config.StorageFolder,
            MaxConcurrentRecordings = config.MaxConcurrentRecordings,
        };

        public static ScreenConverterSettings ToModel(this ScreenConverterConfig config) => config == null ? null : new ScreenConverterSettings
        {
            DeltaMergeThreshold = config.DeltaMergeThreshold,
        };
    }
}
