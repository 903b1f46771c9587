namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public class ConnectionConfiguration
    {
        // for how many concurrent connection req server wil process the signaling
        public int? MaxConcurrentSignalingConnects { get; set; }

        // total time out at client end (how long Client waits)
        public int? TimeOutOnDisconnectInSec { get; set; }

        // client PingMessage
        public int? KeepAliveIntervalInSec { get; set; }

        // waiting for client ping
        public int? ClientKeepAliveIntervalInSec { get; set; }

        public int? PongReplyTimeoutInSec { get; set; }

        public ConnectionCheckerType ConnectionCheckerType { get; set; }

        public int? BatchingCount { get; set; }
    }
}
