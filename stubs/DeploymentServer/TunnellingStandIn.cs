// Stand-in for the deployment server's side of tunnelling and for the device behind it: a tunnel
// start (StartTunnellingMsg stage 0) makes the stand-in itself open a TCP connection to the host
// the message names (a local TCP or HTTP server plays the device), answer stage 3, and relay the
// connection's tunnel data both ways until either side stops.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol.Tunnelling;

namespace DeploymentServer
{
    public class TunnellingStandInMsg : Dratavo.MobiControl.DataTypes.Messages.StartTunnellingMsg
    {
        public override void Process()
        {
            // Later stages are the answers a tunnel client receives; only a start is handled.
            if (Stage == 0)
                _ = StartAsync();
        }

        private async Task StartAsync()
        {
            var connection = Connection;
            var tunnel = new TunnelConnection(connection);
            var device = new TcpClient();
            try
            {
                int colon = Host.LastIndexOf(':');
                await device.ConnectAsync(Host.Substring(0, colon), int.Parse(Host.Substring(colon + 1)));
            }
            catch (Exception ex)
            {
                Log.Error("Tunnel {0} to {1} for device {2} failed: {3}", TunnelSessionId, Host, DeviceId, ex.Message);
                device.Dispose();
                Stage = -5;
                connection.Send(this);
                return;
            }

            Stage = 3;
            connection.Send(this);
            Log.Event("Tunnel {0} to {1} for device {2} is established.", TunnelSessionId, Host, DeviceId);

            var stream = device.GetStream();
            var fromDevice = Task.Run(async () =>
            {
                var buffer = new byte[8192];
                int count;
                while ((count = await stream.ReadAsync(buffer)) > 0)
                {
                    using var data = new TunnelMessage(count) { Type = TunnelMessage.MessageTypes.RemoteShellData, SessionId = TunnelSessionId };
                    data.Payload.Write(buffer, 0, count);
                    tunnel.Send(data);
                }
            });
            var toDevice = Task.Run(async () =>
            {
                while (true)
                {
                    using var message = await tunnel.WaitAsync(default);
                    if (message.MessageType == (int)TunnelMessage.MessageTypes.StopTunnelling)
                        return;
                    await message.Payload.CopyToAsync(stream);
                }
            });

            try
            {
                await Task.WhenAny(fromDevice, toDevice);
                if (connection.DataLink.IsConnected)
                    tunnel.Send(new TunnelMessage(0) { Type = TunnelMessage.MessageTypes.StopTunnelling, SessionId = TunnelSessionId });
            }
            catch (Exception ex)
            {
                Log.Debug("Tunnel {0} ended: {1}", TunnelSessionId, ex.Message);
            }
            finally
            {
                device.Dispose();
            }
        }
    }
}
