/*
 * Cleans up after a connection drops: a remote-control console's disconnect lowers the active
 * session counter, and then the connection is removed from the device, console or manager registry
 * of the running server.
 */
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.PerfMetrics;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    public sealed class CommNotifyMsg : Comm.Protocol.CommNotifyMsg
    {
        #region Overrides

        #region Message Processing

        /// <summary>
        /// Processes received message.
        /// </summary>
        public override void Process()
        {
            // Acts only on disconnects while the server's protocol queue exists and is not
            // cancelled; a null anywhere in that chain fails the comparison with false.
            if (NotifyType == NotifyTypes.Disconnected && Server.Instance?.Protocol?.Queue?.Cancellation.IsCancellationRequested == false)
            {
                var consoleContext = Server.Instance.Consoles.Find(Connection);
                if (consoleContext != null)
                {
                    if (consoleContext.ConsoleContextType == ConsoleContext.ConsoleContextEnum.RemoteControl)
                    {
                        MetricsCore.DecrementCounter("ActiveRemoteControlSessions", "DeviceActivity", MUnit.Custom("Sessions"));
                    }
                }
                // Short-circuiting tries devices first, then consoles, and removes from managers
                // only when neither removal succeeds.
                if (!Server.Instance.Devices.Remove(Connection) && !Server.Instance.Consoles.Remove(Connection))
                {
                    Server.Instance.Managers.Remove(Connection);
                }
            }
        }

        #endregion

        #endregion
    }
}
