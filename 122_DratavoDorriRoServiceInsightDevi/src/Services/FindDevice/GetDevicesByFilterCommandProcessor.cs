/*
 * Handles "GetDevicesByFilter": serializes the request's SelectedFilter to JSON and passes it to
 * the data provider along with OS id, MC id and offline flag. The JSON string returned is
 * deserialized into a list of DeviceHuntInfo and sent in a GetDeviceResponse. The reply goes on
 * the connection when there is one, otherwise through the LANDANIX client to the request's
 * DeviceId. Messages of other types only get an error log entry.
 */
using System.Text.Json;
using log4net;
using Dratavo.Comm;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class GetDevicesByFilterCommandProcessor : IFindDeviceXdsCommandProcessor
{
    private readonly ILog _logger = LogManager.GetLogger(typeof(GetDevicesByFilterCommandProcessor));
    private readonly IFindDeviceDataProvider _findDeviceDataProvider;
    private readonly IFindDeviceLandanixServiceClient _findDeviceLandanixServiceClient;

    public GetDevicesByFilterCommandProcessor(
        IFindDeviceDataProvider findDeviceDataProvider,
        IFindDeviceLandanixServiceClient findDeviceLandanixServiceClient)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
        _findDeviceLandanixServiceClient = findDeviceLandanixServiceClient;
    }

    public string SupportedCommand => "GetDevicesByFilter";

    public Task Process(FindDeviceBaseMessage message, IConnection? connection)
    {
        _logger.DebugFormat("{0}: Processing incoming {1} command.", connection, SupportedCommand);
        if (message is GetDeviceRequest request)
        {
            // Convert SelectedFilter to a JSON string
            var selectedFilterJson = JsonSerializer.Serialize<object>(request.SelectedFilter);

            // userId is always null here and a missing ShowOffline becomes 0. A JSON null from the
            // provider gives a null list, and malformed JSON throws, which leaves Process with no
            // reply sent.
            var deviceInfoList = JsonSerializer.Deserialize<List<DeviceHuntInfo>>(
                _findDeviceDataProvider.GetDevicesByFilter(
                    userId: null,
                    osId: request.OsId,
                    mcId: request.McId,
                    showOffline: request.ShowOffline ?? 0,
                    selectedFilter: selectedFilterJson), options: null);

            var response = new GetDeviceResponse
            {
                Type = request.Type,
                Mode = "resp",
                State = request.State,
                Status = "ok",
                DeviceInfoList = deviceInfoList
            };

            if (connection == null)
            {
                // Routed by the request's DeviceId, because the response carries no device id of
                // its own.
                _findDeviceLandanixServiceClient.SendMessageToDevice(request.DeviceId, response);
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
