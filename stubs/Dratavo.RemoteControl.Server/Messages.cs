// Stand-in for the maker's remote-control protocol library (Dratavo.RemoteControl.Server.Messages and Dratavo.MobiControl.Messages): the settings handed to a host.
namespace Dratavo.RemoteControl.Server.Messages
{
    public class VideoRecordingSettings
    {
        public int MaxDurationInSeconds { get; set; }
        public int BitrateInKbps { get; set; }
        public int FramesPerSecond { get; set; }
        public string StorageFolder { get; set; }
        public int MaxConcurrentRecordings { get; set; }
    }

    public class ScreenConverterSettings
    {
        public int DeltaMergeThreshold { get; set; }
    }

    public class RemoteControlSettings
    {
        public VideoRecordingSettings VideoRecordingSettings { get; set; }
        public ScreenConverterSettings ScreenConverterSettings { get; set; }
        public string WaylandRdpUserName { get; set; }
        public string WaylandRdpPassword { get; set; }
    }
}

namespace Dratavo.MobiControl.Messages
{
    /// <summary>The text a viewer receives when its session request has been taken: no device end is present here.</summary>
    public static class SessionReplies
    {
        public const string NoDevice = "{\"type\":\"session\",\"status\":\"NoDevice\"}";
    }
}

namespace Dratavo.MobiControl.Interfaces
{
    /// <summary>The device end of a session.</summary>
    public interface IDeviceEndpoint
    {
        bool IsConnected { get; }
    }
}
