/*
 * Takes remote calls from a connected video agent and forwards each one to the connection manager,
 * along with the comm connection of the call being served. The constructor subscribes to the comm
 * server's closed event, so the manager learns of disconnects as they happen. SendContainerAsync
 * turns each container into a stream frame and awaits each forward before starting the next, so
 * frames arrive in enumeration order.
 */
using log4net;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.Framework.CommConnections.XvaServer.Comm;

public class XvaClientChannel : IXvaClientChannel
{
    private readonly IXvaConnectionManager xvaConnectionManager;
    private readonly ICommServer commServer;
    private static readonly ILog Logger = LogManager.GetLogger(typeof(XvaConnectionManager));

    public XvaClientChannel(IXvaConnectionManager xvaConnectionManager, ICommServer commServer)
    {
        this.xvaConnectionManager = xvaConnectionManager;
        this.commServer = commServer;
        //We need to listen to connection close event because we don't want to wait until the registration timeout to remove the connection.
        this.commServer.OnConnectionClosed += OnCommConnectionClosed!;
    }

    private void OnCommConnectionClosed(object sender, Dratavo.Comm.IConnection e)
    {
        xvaConnectionManager.ProcessClientDisconnection(e);
    }

    public  async Task<RegisterResponse> Register(XvaInstance xvaInstance, uint systemTick, string token, string deviceId)
    {
        ArgumentNullException.ThrowIfNull(xvaInstance);

        Logger.InfoFormat("Registering XVA {0}", xvaInstance.ComponentId);
        // The connection comes from the remote call being served, not from a parameter.
        ICommConnection connection = RemoteCallMsg.CurrentConnection!;
        // The manager's registration code is wrapped in a RegisterResponse for the caller.
        return new RegisterResponse(await xvaConnectionManager.Register(connection, xvaInstance, systemTick, token, deviceId));
    }

    public async Task SendContainerAsync(int streamId, IEnumerable<Mp4Container> containers)
    {
        // A null sequence throws, and an empty one forwards nothing.
        ArgumentNullException.ThrowIfNull(containers);
        ICommConnection connection = RemoteCallMsg.CurrentConnection!;

        foreach (var container in containers)
        {
            // The byte cast keeps only the low 8 bits of streamId. Any encoding other than Mp4 is
            // sent as H264.
            var streamFrame = new StreamFrameMessage
            {
                StreamId = (byte)streamId,
                Data = container.Data,
                Encoding = container.Encoding == VideoFrameEncoding.FrameEncoding_Mp4 ? FrameEncoding.FrameEncoding_Mp4 : FrameEncoding.FrameEncoding_H264,
                Id = (uint)container.ContainerId
            };
            await xvaConnectionManager.ProcessStreamFrame(connection, streamFrame);
        }
    }

    public async Task SendFrameAsync(StreamFrameMessage streamFrame)
    {
        // Forwards the frame unchanged, without the conversion that SendContainerAsync does.
        await xvaConnectionManager.ProcessStreamFrame(RemoteCallMsg.CurrentConnection!, streamFrame);
    }
}
