/*
 * Handles "FindHuntSessKeepAlive" by telling the data provider to keep the message's hunt session
 * alive and echoing the message back as an OK response on the connection.
 */
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindHuntKeepAliveCommandProcessor : IFindDeviceXdsCommandProcessor
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(FindHuntKeepAliveCommandProcessor));
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;

    public FindHuntKeepAliveCommandProcessor(IFindDeviceDataProvider findDeviceDataProvider)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
    }

    public string SupportedCommand => "FindHuntSessKeepAlive";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        _logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);
        // The keep-alive call comes first, so the OK goes out only after the data provider call
        // returns without throwing.
        _findDeviceDataProvider.SessionKeepAlive(message.SessionId);
        connection.SendOkResponse(message);

        return Task.CompletedTask;
    }
}
