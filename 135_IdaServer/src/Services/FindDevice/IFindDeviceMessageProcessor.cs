/*
 * Contract for a processor, keyed by MessageType, that handles a find-device message arriving on a
 * given connection.
 */
using System.Threading.Tasks;
using Dratavo.Comm.Protocol;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice
{
    internal interface IFindDeviceMessageProcessor
    {
        string MessageType { get; }

        Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection);
    }
}
