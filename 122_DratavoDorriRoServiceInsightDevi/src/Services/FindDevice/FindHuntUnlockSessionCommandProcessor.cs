/*
 * Handles "FindHuntUnlockSess" by unlocking the message's hunt session in the data provider,
 * removing it from the hunt session manager and echoing the message back as an OK response.
 */
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindHuntUnlockSessionCommandProcessor : IFindDeviceXdsCommandProcessor
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(FindHuntUnlockSessionCommandProcessor));
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;
    private readonly IHuntSessionManager _huntSessionManager;

    public FindHuntUnlockSessionCommandProcessor(
        IFindDeviceDataProvider findDeviceDataProvider,
        IHuntSessionManager huntSessionManager)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
        _huntSessionManager = huntSessionManager;
    }

    public string SupportedCommand => "FindHuntUnlockSess";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        _logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);
        _findDeviceDataProvider.UnlockSession(message.SessionId);
        // Removing it from the manager as well means a later close of the connection, handled by
        // FindDeviceService.UnlockHuntSession, no longer finds this session to unlock.
        _huntSessionManager.RemoveSession(message.SessionId);
        connection.SendOkResponse(message);

        return Task.CompletedTask;
    }
}
