/*
 * Handles the start-remote-control message as it passes between a console connection and a device
 * connection, with Stage telling the handler which hop it is on. On the first hop (Stage 0) it
 * builds the sender's permissions and rejects the sender if Remote is missing. A recording-service
 * request is attached to the device's existing session and stops there. Otherwise the non-legacy
 * path registers the console, links the two data links through WebRemoteControlHandler, bumps
 * Stage and forwards the message to the device; the stage-2 message is routed back to the console
 * found by the ConsoleConnection hash. Legacy messages go through ProcessLegacy, which gathers
 * four connections before linking them in pairs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.RemoteControl.Web;
using Dratavo.Comm.Protocol.RemoteControl.Web.Permission;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.MobiControl.PerfMetrics;

namespace Dratavo.MobiControl.DeploymentServer.Messages
{
    /// <summary>
    /// remote control device to hh.
    /// </summary>
    public class StartRemoteControlMsg : global::Dratavo.MobiControl.DataTypes.Messages.StartRemoteControlMsg
    {
        /// <summary>Process start remote control console message : startRC.</summary>
        public override void Process()
        {
            // Authorization is checked only on the first hop and runs before the legacy/modern
            // split, so both paths are guarded by it.
            if (Stage == 0)
            {
                // Rights start empty and are only added by the session lookup or a secure link, so
                // a message with neither reaches the check below without Remote and is rejected.
                var rcPermissions = Permissions.None;

                if (ContainsSessionId)
                {
                    rcPermissions = DeploymentServer.RemoteControl.WebRemoteControlHandler.GetRemoteControlPermissions(MobiControlSessionId, DeviceId, Token);

                    // The session id is cleared once used, so it no longer sits on this message
                    // object when it is later forwarded with Send(this).
                    MobiControlSessionId = null; //Dispose it here
                }

                // A secure link adds Remote and MetaReply on top of any session rights, so it
                // passes the check even without a session id.
                if (Connection.DataLink.IsSecure())
                {
                    rcPermissions |= Permissions.Remote | Permissions.MetaReply;
                }

                // Example: an insecure link with no session id leaves rcPermissions at None,
                // HasFlag(Remote) is false, and the exception is thrown before IsAuthenticated is
                // set.
                if (!rcPermissions.HasFlag(Permissions.Remote))
                {
                    throw new UnauthorizedAccessException("Trying to remote control device " + DeviceId + " from unauthorized connection.");
                }
                Connection.IsAuthenticated = true;

                // A recording service joins the device's existing session rather than starting
                // one, so it returns here and never reaches the stage switch, console registration
                // or session counters.
                if (IsRecordService)
                {
                    var devContext = Server.Instance.Devices.FindByDeviceId(DeviceId);
                    if (devContext == null)
                    {
                        Connection.Disconnect();
                        Log.Error($"{Connection.DataLink}: Trying to remote control device {DeviceId} that is not connected.");
                        return;
                    }

                    Log.Info($"{Connection.DataLink}: Adding recording service to RC session {DeviceId}");
                    WebRemoteControlHandler.SetRecorder(devContext.Connection.DataLink, Connection.DataLink, rcPermissions);
                    return;
                }
            }

            if (IsLegacy)
            {
                ProcessLegacy();
                return;
            }

            // Stages -2 and -1 report an already established session, 0 registers the sender as
            // console and forwards to the device, 2 routes the message back to the console; Stage
            // 1 or any other value disconnects the sender.
            switch (Stage)
            {
                case -2:
                case -1:
                {
                    var context = Server.Instance.Consoles.Find(ConsoleConnection);

                    if (context != null)
                    {
                        // Each step is null-conditional, so an unknown device or a missing link
                        // gives a null user name instead of throwing.
                        var deviceConnectedUser = Server.Instance.Devices.FindByDeviceId(DeviceId)?.Connection?.DataLink?.GetRemoteControlUserName();
                        // Web and tunnel consoles get the error through the handler; other
                        // consoles get this message back with UserName set.
                        if (IsWebRemoteControlConnection(context.Connection.DataLink))
                        {
                            WebRemoteControlHandler.SetWebRemoteControlError(context.Connection.DataLink, deviceConnectedUser);
                        }
                        else
                        {
                            UserName = deviceConnectedUser;
                            context.Connection.SendReply(this);
                        }
                    }
                    Log.Event("{0}: A remote control session is already established.", Connection);
                }
                    break;

                case 0:
                {
                    // reject connection if device not exists
                    var devContext = Server.Instance.Devices.FindByDeviceId(DeviceId);
                    if (devContext == null)
                    {
                        Connection.Disconnect();
                        Log.Error($"{Connection.DataLink}: Trying to remote control device {DeviceId} that is not connected.");
                        return;
                    }

                    // Both connection hashes travel in the message so the stage-2 hop can find the
                    // console again with Consoles.Find(ConsoleConnection).
                    DeviceConnection = devContext.Connection.GetHashCode();
                    ConsoleConnection = Connection.GetHashCode();
                    Connection.PulseEnabled = false;
                    Connection.DataLink.Name = $"RC-{DeviceId}";
                    Server.Instance.Consoles.Add(new ConsoleContext(Connection, DeviceId, ConsoleContext.ConsoleContextEnum.RemoteControl));


                    // When Link returns true, ForceRemoteControl is set on the message before it
                    // goes to the device.
                    if (WebRemoteControlHandler.Link(devContext.Connection.DataLink, Connection.DataLink, IsWebRemoteControlConnection(Connection.DataLink), false, false, false))
                    {
                        ForceRemoteControl = true;
                    }

                    MetricsCore.IncrementCounter("ActiveRemoteControlSessions", "DeviceActivity",
                        MUnit.Custom("Sessions"), false);
                    MetricsCore.IncrementCounter("TotalRemoteControlSessions", "DeviceActivity",
                        MUnit.Custom("Sessions"), true);
                    // Stage becomes 1 before forwarding; only 2 is handled as the returning hop,
                    // so a message still at 1 arriving here falls to default and disconnects.
                    Stage++;
                    SignMessage = true;
                    devContext.Connection.Send(this);
                    Log.Event("{0}: Start a remote control session to {1}.", Connection, devContext.Connection);
                }
                    break;

                case 2:
                {
                    var context = Server.Instance.Consoles.Find(ConsoleConnection);

                    // If the console is no longer registered, the message is dropped with only an
                    // error log.
                    if (context == null)
                    {
                        Log.Error("{0}: Unable to find remote control console connection.", Connection);
                        return;
                    }
                    // Here Connection is the device side and the console link comes second, the
                    // same order as at stage 0; the fourth argument is true only on this hop.
                    WebRemoteControlHandler.Link(Connection.DataLink, context.Connection.DataLink, IsWebRemoteControlConnection(context.Connection.DataLink), true, false, false);
                    if (IsWebRemoteControlConnection(context.Connection.DataLink))
                    {
                        WebRemoteControlHandler.SetWebRemoteControlResponse(Connection.DataLink, ExtractInitResponse());
                    }
                    else
                    {
                        // Non-web consoles receive the message as stage 3; web consoles instead
                        // get the extracted init response through the handler and no reply.
                        Stage++;
                        context.Connection.SendReply(this);
                    }
                }
                    break;

                default:
                    Log.Error("{0}: Unknown remote control stage {1}", Connection, Stage);
                    Connection.Disconnect();
                    break;
            }
        }

        private bool IsWebRemoteControlConnection(IConnection dataLink)
        {
            // Video streaming makes any link count as web; otherwise only tunnel-type links do.
            return IsVideoStreaming || dataLink.ConnectionType == ConnectionType.Tunnel;
        }

        [ExcludeFromCodeCoverage]
        private void ProcessLegacy()
        {
            // Each even stage (0, 2, 4, 6) registers the sender as a console, stores its hash in
            // Connections at the matching index and bumps Stage before replying or notifying.
            switch (Stage)
            {
                case -2:
                case -1:
                {
                    // Connections[1] holds the hash stored at stage 2.
                    var context = Server.Instance.Consoles.Find(Connections[1]);
                    if (context != null)
                    {
                        context.Connection.SendReply(this);
                    }
                    Log.Event("{0}: A remote control session is already established.", Connection);
                }
                    break;

                case 0:
                {
                    Server.Instance.Consoles.Add(new ConsoleContext(Connection, DeviceId, ConsoleContext.ConsoleContextEnum.RemoteControl));
                    Connection.PulseEnabled = false;
                    Connections[0] = Connection.GetHashCode();
                    Stage++;
                    Connection.SendReply(this);
                }
                    break;

                case 2:
                {
                    var devContext = Server.Instance.Devices.FindByDeviceId(DeviceId);
                    if (devContext == null)
                    {
                        Connection.Disconnect();
                        // The stage-0 console is disconnected too, through its stored hash, so no
                        // half-built session is left behind.
                        Server.Instance.Consoles.Disconnect(Connections[0]);
                        Log.Error($"{Connection.DataLink}: Trying to remote control device {DeviceId} that is not connected.");
                        return;
                    }
                    Server.Instance.Consoles.Add(new ConsoleContext(Connection, DeviceId, ConsoleContext.ConsoleContextEnum.RemoteControl));
                    Connection.PulseEnabled = false;
                    Connections[1] = Connection.GetHashCode();

                    Stage++;
                    devContext.Connection.SendNotify(this);
                }
                    break;

                case 4:
                {
                    Server.Instance.Consoles.Add(new ConsoleContext(Connection, DeviceId, ConsoleContext.ConsoleContextEnum.RemoteControl));
                    Connection.PulseEnabled = false;
                    Connections[2] = Connection.GetHashCode();

                    Stage++;
                    Connection.SendNotify(this);
                    break;
                }

                case 6:
                {
                    Server.Instance.Consoles.Add(new ConsoleContext(Connection, DeviceId, ConsoleContext.ConsoleContextEnum.RemoteControl));
                    Connection.PulseEnabled = false;
                    Connections[3] = Connection.GetHashCode();

                    var context = new ConsoleContext[4];
                    // All four consoles must still be registered; if any lookup fails, every
                    // stored connection is disconnected and nothing is linked.
                    for (var i = 0; i < context.Length; ++i)
                    {
                        context[i] = Server.Instance.Consoles.Find(Connections[i]);
                        if (context[i] == null)
                        {
                            foreach (var j in Connections)
                            {
                                Server.Instance.Consoles.Disconnect(j);
                            }
                            return;
                        }
                    }

                    // Connection 2 is paired with 0 and 3 with 1; the last argument is true only
                    // on this legacy path.
                    WebRemoteControlHandler.Link(context[2].Connection.DataLink, context[0].Connection.DataLink, false, false, false, true);
                    WebRemoteControlHandler.Link(context[3].Connection.DataLink, context[1].Connection.DataLink, false, false, false, true);
                    Log.Event("Start a legacy remote control session to device {0}.", DeviceId);
                    MetricsCore.IncrementCounter("ActiveRemoteControlSessions", "DeviceActivity",
                        MUnit.Custom("Sessions"), false);
                    MetricsCore.IncrementCounter("TotalRemoteControlSessions", "DeviceActivity",
                        MUnit.Custom("Sessions"), true);
                    Stage++;
                    context[1].Connection.SendReply(this);
                }
                    break;

                // Unknown legacy stages are ignored without logging or disconnecting.
                default:
                    break;
            }
        }
    }
}
