/*
 * Handles "DeviceHuntStatus" by asking the data provider whether the requested hunt device is in a
 * hunt session and returning the result as IsHunted in a DeviceHuntStatusResponse. The reply
 * always goes on the connection, with no LANDANIX fallback. Messages of other types are logged as
 * errors.
 */
using System.Threading.Tasks;
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class GetDeviceHuntStatusCommandProcessor : IFindDeviceXdsCommandProcessor
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(GetDeviceHuntStatusCommandProcessor));
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;

    public GetDeviceHuntStatusCommandProcessor(IFindDeviceDataProvider findDeviceDataProvider)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
    }

    public string SupportedCommand => "DeviceHuntStatus";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        _logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);
        if (message is DeviceHuntStatusRequest request)
        {
            // The value from InHuntSession is placed into IsHunted unchanged.
            var sessionId = _findDeviceDataProvider.InHuntSession(request.HuntDeviceId);

            var response = new DeviceHuntStatusResponse
            {
                Type = request.Type,
                Mode = "resp",
                State = request.State,
                HuntDeviceId = request.HuntDeviceId,
                Status = "ok",
                IsHunted = sessionId
            };

            connection.SendOkResponse(response);
        }
        else
        {
            _logger.ErrorFormat("Unexpected message with type '{0}', represented as '{1}' ", message.Type, message.GetType().Name);
        }

        return Task.CompletedTask;
    }
}
