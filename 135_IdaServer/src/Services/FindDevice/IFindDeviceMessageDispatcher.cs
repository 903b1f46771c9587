/*
 * Contract for a dispatcher that names the message type it handles and sends device dispatch
 * requests.
 */
using System.Threading.Tasks;

namespace Ida.Server.Services.FindDevice
{
    internal interface IFindDeviceMessageDispatcher
    {
        string MessageType { get; }

        Task DispatchMessage(DeviceDispatchRequest request);
    }
}
