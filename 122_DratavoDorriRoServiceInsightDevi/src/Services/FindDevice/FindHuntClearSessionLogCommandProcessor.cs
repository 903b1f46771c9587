/*
 * Handles the "FindHuntClearSessLog" command by clearing the hunt status log for the message's
 * session id and echoing the original message back on the connection as an OK response.
 */
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindHuntClearSessionLogCommandProcessor : IFindDeviceXdsCommandProcessor
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(FindHuntClearSessionLogCommandProcessor));
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;

    public FindHuntClearSessionLogCommandProcessor(IFindDeviceDataProvider findDeviceDataProvider)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
    }

    public string SupportedCommand => "FindHuntClearSessLog";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        _logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);
        // The clear happens before the reply, so an exception from the data provider means no OK
        // response is sent.
        _findDeviceDataProvider.ClearHuntStatusLog(message.SessionId);
        connection.SendOkResponse(message);
        return Task.CompletedTask;
    }
}
