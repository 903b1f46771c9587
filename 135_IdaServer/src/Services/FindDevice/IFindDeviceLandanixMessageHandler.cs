using System.Threading.Tasks;
using Dratavo.Comm.Protocol;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice
{
    /// <summary>
    /// IsLandanixMessage lets a caller test a message before calling ProcessMessage.
    /// </summary>
    internal interface IFindDeviceLandanixMessageHandler
    {
        Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection);

        bool IsLandanixMessage(FindDeviceBaseMessage message);
    }
}
