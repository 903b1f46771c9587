using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.PerfMetrics;

namespace Dratavo.MobiControl.DeploymentServer
{
    /// <summary>
    /// Represents a context of remote console.
    /// </summary>
    public sealed class ConsoleContext : ConnectionContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleContext"/> class.
        /// </summary>
        /// <param name="connection">An instance of <see cref="ICommConnection" />.</param>
        /// <param name="deviceId">Remote endpoint device id.</param>
        public ConsoleContext(ICommConnection connection, string deviceId) : base(connection)
        {
            // Contexts built without a type are remote control sessions and so decrement the
            // session counter on disconnect.
            DeviceId = deviceId;
            ConsoleContextType = ConsoleContextEnum.RemoteControl;
        }

        public ConsoleContext(ICommConnection connection, string deviceId, ConsoleContextEnum consoleContextType) : base(connection)
        {
            DeviceId = deviceId;
            ConsoleContextType = consoleContextType;
        }

        /// <summary>
        /// Gets the remote device id.
        /// </summary>
        public string DeviceId { get; }

        public ConsoleContextEnum ConsoleContextType { get; }

        /// <summary>
        /// Disconnects the communication connection.
        /// </summary>
        public override void Disconnect()
        {
            // Only remote control sessions lower the active-session counter; tunnel contexts leave
            // it alone.
            if (ConsoleContextType == ConsoleContextEnum.RemoteControl)
            {
                MetricsCore.DecrementCounter("ActiveRemoteControlSessions", "DeviceActivity", MUnit.Custom("Sessions"));
            }
            
            // The context is removed from the pool before the connection closes, so it cannot be
            // looked up while closing.
            Server.Instance.Consoles.Remove(Connection);
            base.Disconnect();
        }
            
        public enum ConsoleContextEnum
        {
            RemoteControl,
            Tunnel
        }
    }
}
