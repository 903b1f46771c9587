/*
 * Each processor names the command it handles through SupportedCommand and processes a message
 * arriving on a connection asynchronously.
 */
using System.Threading.Tasks;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal interface IFindDeviceXdsCommandProcessor
{
    string SupportedCommand { get; }

    Task Process(FindDeviceBaseMessage message, IConnection connection);
}
