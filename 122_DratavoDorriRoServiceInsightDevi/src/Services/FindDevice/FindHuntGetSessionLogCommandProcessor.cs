/*
 * Handles "FindHuntGetSessInfo" by loading a hunt session's stored data and returning it as a
 * SessionInfoResponse. The reply goes back on the connection when there is one. For connectionless
 * messages, such as those passed by FindDeviceService.Process(string, bool), the reply is routed
 * through the LANDANIX client to the device recorded in the session data. Messages of any other
 * runtime type are logged as errors and get no reply.
 */
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindHuntGetSessionLogCommandProcessor : IFindDeviceXdsCommandProcessor
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(FindHuntGetSessionLogCommandProcessor));
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;
    private readonly IFindDeviceLandanixServiceClient _findDeviceLandanixServiceClient;

    public FindHuntGetSessionLogCommandProcessor(
        IFindDeviceDataProvider findDeviceDataProvider,
        IFindDeviceLandanixServiceClient findDeviceLandanixServiceClient)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
        _findDeviceLandanixServiceClient = findDeviceLandanixServiceClient;
    }

    public string SupportedCommand => "FindHuntGetSessInfo";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        _logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);

        if (message is GetSessionRequest getSessionRequest)
        {
            var data = _findDeviceDataProvider.GetSessionData(getSessionRequest.SessionId);

            // Echoes the request's Type and State, with Mode "resp" and Status "ok"; messages,
            // device and hunt device come from the stored session data.
            var response = new SessionInfoResponse
            {
                Type = message.Type,
                Mode = "resp",
                State = message.State,
                SessionId = getSessionRequest.SessionId,
                Messages = data.Messages,
                DeviceId = data.DeviceId,
                Status = "ok",
                HuntDeviceId = data.HuntDeviceId
            };

            if (connection == null)
            {
                // The target device comes from the session data, not from the request.
                _findDeviceLandanixServiceClient.SendMessageToDevice(response.DeviceId, response);
            }
            else
            {
                connection.SendOkResponse(response);
            }
        }
        else
        {
            _logger.ErrorFormat("Unexpected message with type '{0}', represented as '{1}' ", message.Type, message.GetType().Name);
        }

        return Task.CompletedTask;
    }
}
