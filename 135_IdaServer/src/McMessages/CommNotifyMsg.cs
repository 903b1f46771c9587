/*
 * Reacts to communication notifications. A socket disconnect hands its connection to the device
 * context manager's Cleanup; other notification types are ignored.
 */
using Ida.Server.Utils;
using static Dratavo.Comm.Protocol.CommNotifyMsg;

namespace Ida.Server.McMessages;

internal sealed class CommNotifyMsg : Dratavo.Comm.Protocol.CommNotifyMsg
{
    /// <summary>
    /// Resolved once from the container and shared by every message instance.
    /// </summary>
    private static readonly IDeviceContextManager _deviceContextManager = Container.GetService<IDeviceContextManager>();

    public override void Process()
    {
        switch (NotifyType)
        {
            case NotifyTypes.SocketDisconnected:
                
                _deviceContextManager.Cleanup(Connection);
                break;
        }
    }
}
