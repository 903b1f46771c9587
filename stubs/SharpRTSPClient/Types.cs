// Stands for the SharpRTSPClient package (not served): the event arguments, stream configuration
// data and log sinks its RTSP client exposes to callers.
namespace SharpRTSPClient
{
    public enum RtpTransport
    {
        TCP,
        UDP
    }

    public enum StoppedReason
    {
        Requested,
        ConnectionFailed,
        AuthenticationFailed,
        ConnectionLost
    }

    public interface IStreamConfigurationData
    {
    }

    public sealed class H264StreamConfigurationData : IStreamConfigurationData
    {
        public byte[] Sps { get; init; }
        public byte[] Pps { get; init; }
    }
}

namespace SharpRTSPClient.Events
{
    public sealed class NewStreamEventArgs(string streamType, IStreamConfigurationData streamConfigurationData) : EventArgs
    {
        public string StreamType { get; } = streamType;
        public IStreamConfigurationData StreamConfigurationData { get; } = streamConfigurationData;
    }

    public sealed class SimpleDataEventArgs(IEnumerable<ReadOnlyMemory<byte>> data, DateTime timeStamp) : EventArgs
    {
        public IEnumerable<ReadOnlyMemory<byte>> Data { get; } = data;
        public DateTime TimeStamp { get; } = timeStamp;
    }

    public sealed class StoppedEventArgs(StoppedReason reason) : EventArgs
    {
        public StoppedReason Reason { get; } = reason;
    }
}

namespace SharpRTSPClient.Logging
{
    public static class Log
    {
        public static Action<string, Exception> SinkTrace { get; set; }
        public static Action<string, Exception> SinkDebug { get; set; }
        public static Action<string, Exception> SinkInfo { get; set; }
        public static Action<string, Exception> SinkWarn { get; set; }
        public static Action<string, Exception> SinkError { get; set; }

        internal static void Debug(string message, Exception exception = null) => SinkDebug?.Invoke(message, exception);
        internal static void Error(string message, Exception exception = null) => SinkError?.Invoke(message, exception);
    }
}
