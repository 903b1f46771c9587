/*
 * Relays the start-tunnelling message between a console and a device. On the first hop it drops
 * connections with an SSL error unless remote and local addresses match, then registers the
 * console, links both data links under TunnelSessionId, bumps Stage and forwards to the device. At
 * stage 2 the console is found again from the device link and session id and receives the message
 * as stage 3; any other stage is logged and still forwarded when that console is found.
 */
using System.Net;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// remote control device to hh.
    /// </summary>
    public class StartTunnellingMsg : global::Dratavo.MobiControl.DataTypes.Messages.StartTunnellingMsg
    {
        /// <summary>Process start tunnelling console message : startT.</summary>
        public override void Process()
        {
            if (Stage == 0 &&
                            Connection.DataLink.SslError != SslCheckErrors.None)
            {
                    var endPoint = Connection.DataLink.RemoteEndPoint as IPEndPoint;
                    var localEndPoint = Connection.DataLink.LocalEndPoint as IPEndPoint;
                    if (endPoint != null && localEndPoint != null && endPoint.Address.Equals(localEndPoint.Address))
                    {
                        Log.Event("{0}: Trying to tunnel device {1} from unauthorized ({2}) local connection on {3}",
                                  Connection.DataLink, DeviceId, Connection.DataLink.SslError, endPoint);
                    }
                    else
                    {
                        Connection.Disconnect();
                        Log.Error("{0}: Trying to tunnel device {1} from unauthorized connection - {2}", Connection.DataLink, DeviceId, Connection.DataLink.SslError);
                        return;
                    }
            }

            // reject connection if device not exists
            var devContext = Server.Instance.Devices.FindByDeviceId(DeviceId);
            // The device lookup runs at every stage, so an unknown device disconnects the sender
            // on any hop.
            if (devContext == null)
            {
                Connection.Disconnect();
                Log.Error("{0}: Trying to tunnel deviec {1} that is not found.", Connection, DeviceId);
                return;
            }
            if (Stage == 0)
            {
                // A known device may have no live connection, and stage 0 needs one to link and
                // forward.
                if (devContext.Connection == null)
                {
                    Connection.Disconnect();
                    Log.Error("{0}: Trying to tunnel device {1} that is not connected.", Connection, DeviceId);
                    return;
                }
                Connection.PulseEnabled = false;
                Connection.DataLink.Name = $"TL-{DeviceId}";
                Server.Instance.Consoles.Add(new ConsoleContext(Connection, DeviceId, ConsoleContext.ConsoleContextEnum.Tunnel));
                // The link is keyed by TunnelSessionId, the same key FindConsole uses on later
                // hops.
                RemoteControlHandler.LinkTunnels(devContext.Connection.DataLink, Connection.DataLink, TunnelSessionId);
                Stage++;
                devContext.Connection.Send(this);
                Log.Event("{0}: Start a tunnelling session {1}/{2} to device {3}.", Connection, Host, TunnelSessionId, devContext.Connection);
            }
            else if (Stage == 2)
            {
                // find the console connection.
                var context = RemoteControlHandler.FindConsole(Connection.DataLink, TunnelSessionId);
                if (context != null)
                {
                    Stage++;
                    context.Send(this);
                    Log.Event("{0}: Tunnel session {1}/{2} to device {3} is established.", Connection, Host, TunnelSessionId, devContext.Connection);
                }
                else
                {
                    Log.Error("{0}: Tunnelling session id {1} not exists.", Connection, TunnelSessionId);
                }
            }
            else
            {
                Log.Error("{0}: Unexpected stage {1} for tunnelling device {2}.", Connection, Stage, DeviceId);
                // An unexpected stage is still forwarded to the console so it is not left waiting
                // silently.
                var context = RemoteControlHandler.FindConsole(Connection.DataLink, TunnelSessionId);
                if (context != null)
                {
                    context.Send(this);
                }
            }
        }
    }
}
