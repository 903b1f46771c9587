/*
 * Handles hunt termination: any message whose runtime type is HuntMessage is passed, with its
 * connection, to the base class's TerminateHunt, and other types are logged as errors.
 * SupportedCommand is a settable property rather than a fixed string, so the key under which
 * FindDeviceService registers this processor is whatever value it holds when that dictionary is
 * built.
 */
using log4net;
using Microsoft.Extensions.Logging;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindHuntTerminateCommandProcessor : HuntBaseCommandProcessor, IFindDeviceXdsCommandProcessor
{
    public FindHuntTerminateCommandProcessor(
        IFindDeviceDataProvider findDeviceDataProvider,
        IHuntSessionManager huntSessionManager,
        IFindDeviceLandanixServiceClient findDeviceLandanixServiceClient)
        : base(LogManager.GetLogger(typeof(FindHuntTerminateCommandProcessor)), findDeviceDataProvider, huntSessionManager, findDeviceLandanixServiceClient)
    {
    }

    public string SupportedCommand { get; set; }

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        Logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);
        if (message is HuntMessage huntMessage)
        {
            TerminateHunt(huntMessage, connection);
        }
        else
        {
            Logger.ErrorFormat("Unexpected message with type '{0}', represented as '{1}' ", message.Type, message.GetType().Name);
        }

        return Task.CompletedTask;
    }
}
