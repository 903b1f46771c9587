/*
 * Handles "FindHuntGetSessLst" by listing hunt sessions for a config id and device and returning
 * them in a GetSessionResponse. The response is sent on the connection when present, or otherwise
 * through the LANDANIX client to the request's device id. Messages of other types are logged as
 * errors.
 */
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindHuntGetSessionsCommandProcessor : IFindDeviceXdsCommandProcessor
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(FindHuntGetSessionsCommandProcessor));
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;
    private readonly IFindDeviceLandanixServiceClient _findDeviceLandanixServiceClient;

    public FindHuntGetSessionsCommandProcessor(
        IFindDeviceDataProvider findDeviceDataProvider,
        IFindDeviceLandanixServiceClient findDeviceLandanixServiceClient)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
        _findDeviceLandanixServiceClient = findDeviceLandanixServiceClient;
    }

    public string SupportedCommand => "FindHuntGetSessLst";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        _logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);

        if (message is DeviceInfoRequest request)
        {
            // A DeviceId of "*" is passed to the data provider as null; for example, ConfigId 5
            // with DeviceId "*" calls GetSessions(5, null), while DeviceId "d1" calls
            // GetSessions(5, "d1").
            var sessions = _findDeviceDataProvider.GetSessions(request.ConfigId, request.DeviceId == "*" ? null : request.DeviceId);

            var response = new GetSessionResponse
            {
                Type = message.Type,
                DeviceId = request.DeviceId,
                Mode = "resp",
                State = message.State,
                Status = "ok",
                Sessions = sessions
            };
            if (connection == null)
            {
                // The response keeps DeviceId exactly as the request sent it, so a connectionless
                // "*" request is addressed to device id "*".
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
