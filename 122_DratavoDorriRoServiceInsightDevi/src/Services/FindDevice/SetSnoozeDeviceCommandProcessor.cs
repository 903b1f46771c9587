using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

/// <summary>
///     This class encapsulates specific implementation of the XDS command processor which is focused on changing the
///     snooze_time attribute value of item in Locate DB.
/// </summary>
internal class SetSnoozeDeviceCommandProcessor(IFindDeviceDataProvider findDeviceDataProvider) : IFindDeviceXdsCommandProcessor
{
    private readonly ILog Logger = LogManager.GetLogger(typeof(SetSnoozeDeviceCommandProcessor));

    public string SupportedCommand => "SnoozeDevice";

    public Task Process(FindDeviceBaseMessage message, IConnection connection)
    {
        Logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);

        if (message is SnoozeDeviceRequest msg)
        {
            findDeviceDataProvider.SnoozeDevice(msg);
            connection.SendOkResponse(msg);
        }
        else
        {
            Logger.ErrorFormat("Unexpected message with type '{0}', represented as '{1}' ", message.Type, message.GetType().Name);
        }

        return Task.CompletedTask;
    }
}
