/*
 * Handles "FindHuntLockSess" by asking the data provider to lock the message's hunt session. Only
 * a return value of exactly 1 counts as success. On success, the session is tied to the connection
 * in the hunt session manager, so closing that connection later unlocks it, and an OK response is
 * sent. Any other value, such as 0, yields an "error" response and leaves the manager unchanged.
 */
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindHuntLockSessionCommandProcessor : IFindDeviceXdsCommandProcessor
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(FindHuntLockSessionCommandProcessor));
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;
    private readonly IHuntSessionManager _huntSessionManager;

    public FindHuntLockSessionCommandProcessor(
        IFindDeviceDataProvider findDeviceDataProvider,
        IHuntSessionManager huntSessionManager)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
        _huntSessionManager = huntSessionManager;
    }

    public string SupportedCommand => "FindHuntLockSess";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        _logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);
        if (_findDeviceDataProvider.LockSession(message.SessionId) == 1)
        {
            // Recorded before replying, so the session is already held by this server by the time
            // the OK is sent.
            _huntSessionManager.AddSession(message.SessionId, connection);
            connection.SendOkResponse(message);
        }
        else
        {
            connection.SendResponse(message, "error");
        }

        return Task.CompletedTask;
    }
}
